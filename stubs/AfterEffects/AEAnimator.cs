// Stand-in for the After Effects animation plugin: AEAnimator, the player that runs a clip's frames with time and holds its colour and sorting.
using System;
using UnityEngine;

/// <summary>
/// Plays one clip at a time for its AEController. Frames advance in Update by the frame's delta
/// time times the clip's and the controller's time scale (backwards when negative); EnterFrame fires
/// for every frame entered, LoopComplete each time a looping clip wraps, AnimationComplete when a
/// clip that does not loop ends, after which the controller starts its next queued clip.
/// </summary>
public class AEAnimator : MonoBehaviour
{
    const float TimeTolerance = 1e-4f;

    public Color color = Color.white;
    public Color tintColor = Color.clear;
    public int sortingOrder;
    public string sortingLayerName = "Default";

    public event Action<int> EnterFrame;
    public event Action<AEAnimator> AnimationComplete;
    public event Action LoopComplete;

    [NonSerialized] internal AEController owner;
    [NonSerialized] AEClip clip;
    [NonSerialized] AEClip placeholder;
    [NonSerialized] float time;
    [NonSerialized] int frame;
    [NonSerialized] bool playing;
    [NonSerialized] bool completed;
    [NonSerialized] bool startPending;
    [NonSerialized] int serial;

    /// <summary>The clip shown now; before any play, an unnamed empty clip.</summary>
    internal AEClip Clip { get { return clip ?? (placeholder ?? (placeholder = new AEClip("", false))); } }

    internal AEClip PlayingClip { get { return clip; } }

    /// <summary>True when there is no clip, or the clip has ended: a queued clip may start at once.</summary>
    internal bool Finished { get { return clip == null || completed; } }

    public int currentFrame { get { return frame; } }

    public bool isPlaying { get { return playing; } }

    /// <summary>Seconds into the current clip.</summary>
    public float currentTime { get { return Math.Max(0f, time); } }

    public AEAnimationData animationAsset { get { return Clip.animation; } }

    void Awake()
    {
        if (owner == null) owner = GetComponent<AEController>();
    }

    void Update()
    {
        bool unscaled = owner != null && owner.useUnscaledTime;
        Advance(unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
    }

    /// <summary>Resumes a stopped clip where it stood.</summary>
    public void Play()
    {
        if (clip != null && !completed) playing = true;
    }

    /// <summary>Pauses on the current frame.</summary>
    public void Stop() { playing = false; }

    public void GoToAndStop(int frameIndex)
    {
        serial++;
        AEAnimationData data = Clip.animation ?? new AEAnimationData();
        frame = Mathf.Clamp(frameIndex, 0, data.lastFrame);
        time = frame / data.Rate;
        playing = false;
        startPending = false;
        if (clip != null) completed = false;
    }

    public void SetColor(Color value) { color = value; }

    public void SetTintColor(Color value) { tintColor = value; }

    public void SetSortingOrder(int order) { sortingOrder = order; }

    public void SetSortingLayerName(string layerName) { sortingLayerName = layerName; }

    /// <summary>Starts a clip on a frame; its first EnterFrame comes with the next Update.</summary>
    internal void PlayClip(AEClip next, int startFrame)
    {
        serial++;
        if (next.animation == null) next.animation = new AEAnimationData();
        clip = next;
        frame = Mathf.Clamp(startFrame, 0, next.animation.lastFrame);
        time = frame / next.animation.Rate;
        playing = true;
        completed = false;
        startPending = true;
    }

    static int FrameAt(float seconds, float rate) { return (int)Math.Floor(seconds * rate + 1e-3); }

    bool Interrupted(int mine) { return serial != mine || !playing; }

    void Enter(int index) { EnterFrame?.Invoke(index); }

    /// <summary>Moves the clip on by dt seconds, firing the frame, loop and completion events on the way.</summary>
    internal void Advance(float dt)
    {
        if (!playing || clip == null) return;
        int mine = serial;
        AEAnimationData data = clip.animation;
        float rate = data.Rate;
        int last = data.lastFrame;
        float duration = (last + 1) / rate;
        float speed = clip.timeScale * (owner != null ? owner.timeScale : 1f);

        if (startPending)
        {
            startPending = false;
            Enter(frame);
            if (Interrupted(mine)) return;
        }
        if (speed == 0f || dt <= 0f) return;
        time += dt * speed;

        while (true)
        {
            if (speed > 0f)
            {
                bool ended = time >= duration - TimeTolerance;
                int target = ended ? last : Mathf.Clamp(FrameAt(time, rate), 0, last);
                for (int f = frame + 1; f <= target; f++)
                {
                    frame = f;
                    Enter(f);
                    if (Interrupted(mine)) return;
                }
                if (!ended) return;
                if (clip.loop)
                {
                    time = Math.Max(0f, time - duration);
                    LoopComplete?.Invoke();
                    if (Interrupted(mine)) return;
                    frame = 0;
                    Enter(0);
                    if (Interrupted(mine)) return;
                    continue;
                }
                frame = last;
                time = duration;
            }
            else
            {
                bool ended = time < -TimeTolerance;
                int target = ended ? 0 : Mathf.Clamp(FrameAt(time, rate), 0, last);
                for (int f = frame - 1; f >= target; f--)
                {
                    frame = f;
                    Enter(f);
                    if (Interrupted(mine)) return;
                }
                if (!ended) return;
                if (clip.loop)
                {
                    time = Math.Min(duration, time + duration);
                    LoopComplete?.Invoke();
                    if (Interrupted(mine)) return;
                    frame = last;
                    Enter(last);
                    if (Interrupted(mine)) return;
                    continue;
                }
                frame = 0;
                time = 0f;
            }
            Finish(mine);
            return;
        }
    }

    void Finish(int mine)
    {
        playing = false;
        completed = true;
        AnimationComplete?.Invoke(this);
        if (serial == mine && owner != null) owner.PlayNextQueued();
    }
}

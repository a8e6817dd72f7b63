// Stand-in for the After Effects animation plugin: AEController, which plays its clips by name on an AEAnimator, queues them and flips the object.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the clips of one animated object and plays them by name on its AEAnimator (the one on the
/// same object, or one added on first use). A name no clip has is made on first
/// use with the default length, so missing art is a blank placeholder.
/// </summary>
public class AEController : MonoBehaviour
{
    public List<AEClip> clips = new List<AEClip>();
    public float timeScale = 1f;
    public bool useUnscaledTime;

    [SerializeField] AEAnimator _animator;

    /// <summary>Fired when a different clip starts (by Play, PlayFromFrame or the queue).</summary>
    public event Action<AEController> AnimationChanged;

    [NonSerialized] readonly List<string> queue = new List<string>();
    [NonSerialized] readonly Dictionary<string, AEClip> madeClips = new Dictionary<string, AEClip>();

    public AEAnimator animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponent<AEAnimator>();
                if (_animator == null) _animator = gameObject.AddComponent<AEAnimator>();
            }
            if (_animator.owner != this) _animator.owner = this;
            return _animator;
        }
    }

    /// <summary>The clip playing or last played; before any play, an unnamed empty clip.</summary>
    public AEClip currentClip { get { return animator.Clip; } }

    /// <summary>Facing: the sign of the object's local x scale.</summary>
    public bool isFlipped
    {
        get { return transform.localScale.x < 0f; }
        set
        {
            Vector3 s = transform.localScale;
            s.x = Mathf.Abs(s.x) * (value ? -1f : 1f);
            transform.localScale = s;
        }
    }

    void Awake()
    {
        _ = animator;
    }

    /// <summary>Resumes the stopped clip where it stood.</summary>
    public void Play() { animator.Play(); }

    /// <summary>Starts the clip at frame 0. Unless forced, a clip already playing goes on undisturbed.</summary>
    public void Play(string clipName, bool force = false)
    {
        PlayFromFrame(clipName, 0, force);
    }

    /// <summary>Starts the clip at the frame. Unless forced, a clip already playing goes on undisturbed.</summary>
    public void PlayFromFrame(string clipName, int frame, bool force = false)
    {
        AEClip clip = GetClipByName(clipName);
        if (clip == null) return;
        AEAnimator a = animator;
        if (!force && a.PlayingClip == clip && a.isPlaying) return;
        Begin(clip, frame);
    }

    /// <summary>Plays the clip when the current one ends; at once when nothing is playing to an end.</summary>
    public void AddToQueue(string clipName)
    {
        if (animator.Finished)
        {
            AEClip clip = GetClipByName(clipName);
            if (clip != null) Begin(clip, 0);
            return;
        }
        queue.Add(clipName);
    }

    public void ClearQueue() { queue.Clear(); }

    /// <summary>Pauses the animator on its current frame.</summary>
    public void Stop() { animator.Stop(); }

    public AEClip GetClipByName(string clipName)
    {
        if (clipName == null) return null;
        if (clips != null)
            foreach (AEClip c in clips)
                if (c != null && c.name == clipName) return c;
        if (!madeClips.TryGetValue(clipName, out AEClip made))
        {
            made = AEClip.Placeholder(clipName);
            madeClips[clipName] = made;
        }
        return made;
    }

    /// <summary>Whether a prefab describes the clip (placeholders made on first use do not count).</summary>
    public bool ContainsClip(string clipName)
    {
        return clips != null && clips.Exists(c => c != null && c.name == clipName);
    }

    void Begin(AEClip clip, int frame)
    {
        AEAnimator a = animator;
        AEClip previous = a.PlayingClip;
        a.PlayClip(clip, frame);
        if (previous != clip) AnimationChanged?.Invoke(this);
    }

    /// <summary>Called by the animator after a clip ends: the next queued clip starts.</summary>
    internal void PlayNextQueued()
    {
        if (queue.Count == 0) return;
        string next = queue[0];
        queue.RemoveAt(0);
        AEClip clip = GetClipByName(next);
        if (clip != null) Begin(clip, 0);
    }
}

// Stand-in for the After Effects animation plugin: AEClip, a named clip of an animation, and AEAnimationData, its frames.
using System;

/// <summary>
/// A clip an AEController plays by name. A prefab lists its clips, e.g.
/// { "name": "Attack", "animation": { "frameCount": 40 } } or { "name": "Idle", "loop": true }.
/// </summary>
[Serializable]
public class AEClip
{
    public string name = "";
    public bool loop;
    /// <summary>Multiplies the controller's time scale while this clip plays.</summary>
    public float timeScale = 1f;
    public AEAnimationData animation = new AEAnimationData();

    public AEClip() { }

    internal AEClip(string name, bool loop)
    {
        this.name = name ?? "";
        this.loop = loop;
    }

    /// <summary>
    /// The clip made on first use of a name no prefab describes: the default length, looping when
    /// the name says so (a "loop" clip, or an idle that is not an intro, outro or switch).
    /// </summary>
    internal static AEClip Placeholder(string name)
    {
        string n = (name ?? "").ToLowerInvariant();
        bool loops = n.Contains("loop")
            || (n.Contains("idle") && !n.Contains("intro") && !n.Contains("outro") && !n.Contains("enable") && !n.Contains("disable"));
        return new AEClip(name, loops);
    }
}

/// <summary>The exported animation a clip shows: how many frames it has and at what rate.</summary>
[Serializable]
public class AEAnimationData
{
    public int frameCount = 30;
    public float frameRate = 30f;

    /// <summary>The index of the last frame; frames run 0 to lastFrame.</summary>
    public int lastFrame { get { return Math.Max(1, frameCount) - 1; } }

    /// <summary>Seconds the animation lasts at time scale 1.</summary>
    public float duration { get { return Math.Max(1, frameCount) / Rate; } }

    internal float Rate { get { return frameRate > 0f ? frameRate : 30f; } }
}

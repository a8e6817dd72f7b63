using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays clips on AudioSources of its own and keeps each one by id and group while it plays, so
/// callers can stop it, ask whether it still plays, or change the volume of a whole group. The
/// manager outlives scene loads; a source is dropped once its clip has finished.
/// </summary>
public class GFAudioManager : MonoBehaviour
{
    public const string SFX_GROUP = "SFX";
    public const string MUSIC_GROUP = "Music";

    private class PlayingClip
    {
        public AudioSource source;
        public string id;
        public string group;
        public float volume;
    }

    private static GFAudioManager _instance;

    private List<PlayingClip> playing = new List<PlayingClip>();
    private Dictionary<string, float> groupVolumes = new Dictionary<string, float>();
    private Dictionary<string, bool> groupMuted = new Dictionary<string, bool>();
    private Dictionary<string, AudioClip> loadedClips = new Dictionary<string, AudioClip>();
    private HashSet<PlayingClip> waitingForDelay = new HashSet<PlayingClip>();

    public static GFAudioManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject managerObject = new GameObject("GFAudioManager");
                DontDestroyOnLoad(managerObject);
                _instance = managerObject.AddComponent<GFAudioManager>();
            }
            return _instance;
        }
    }

    #region Playing

    /// <summary>
    /// Loads the clip at the Resources path and plays it. A clip without data plays as a blank
    /// clip of the default length, so it is still kept and reported while it runs. randomDelta
    /// varies the pitch by up to randomDelta tenths either way.
    /// </summary>
    public AudioSource PlayClipFromResources(string path, string group = SFX_GROUP, string id = "", float volume = 1f, bool loop = false, float delay = 0f, float randomDelta = 0f)
    {
        AudioClip clip;
        if (!loadedClips.TryGetValue(path, out clip))
        {
            clip = Resources.Load<AudioClip>(path);
            if (clip == null)
            {
                clip = new AudioClip();
                clip.name = path;
            }
            loadedClips[path] = clip;
        }

        AudioSource source = PlayClip(clip, id, volume, loop, delay, 128, group);
        if (randomDelta != 0f)
        {
            source.pitch = 1f + Random.Range(-randomDelta, randomDelta) / 10f;
        }
        return source;
    }

    /// <summary>
    /// priority is Unity's AudioSource priority; sources here are never dropped for it.
    /// </summary>
    public AudioSource PlayClip(AudioClip clip, string id, float volume, bool loop, float delay, int priority, string group)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        source.loop = loop;
        source.volume = volume * GetGroupVolume(group);
        source.mute = IsGroupMuted(group);

        PlayingClip entry = new PlayingClip();
        entry.source = source;
        entry.id = id;
        entry.group = group;
        entry.volume = volume;
        playing.Add(entry);

        if (delay > 0f)
        {
            waitingForDelay.Add(entry);
            StartCoroutine(PlayAfterDelay(entry, delay));
        }
        else
        {
            source.Play();
        }

        return source;
    }

    private IEnumerator PlayAfterDelay(PlayingClip entry, float delay)
    {
        yield return new WaitForSeconds(delay);
        waitingForDelay.Remove(entry);
        if (playing.Contains(entry))
        {
            entry.source.Play();
        }
    }

    #endregion

    #region By Id

    /// <summary>
    /// The source of the clip playing under this id, or null once it has finished or was stopped.
    /// </summary>
    public AudioSource GetAudioSourceById(string id)
    {
        PlayingClip entry = FindById(id);
        return entry != null ? entry.source : null;
    }

    public bool IsPlaying(string id)
    {
        PlayingClip entry = FindById(id);
        return entry != null && entry.source.isPlaying;
    }

    /// <summary>
    /// Stops every clip playing under this id.
    /// </summary>
    public void StopById(string id)
    {
        for (int i = playing.Count - 1; i >= 0; i--)
        {
            if (playing[i].id == id)
            {
                Drop(playing[i]);
            }
        }
    }

    private PlayingClip FindById(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        for (int i = 0; i < playing.Count; i++)
        {
            if (playing[i].id == id)
            {
                return playing[i];
            }
        }
        return null;
    }

    #endregion

    #region Groups

    /// <summary>
    /// Scales every clip of the group, those playing now and those started later.
    /// </summary>
    public void SetGroupVolume(string group, float volume)
    {
        groupVolumes[group] = volume;
        for (int i = 0; i < playing.Count; i++)
        {
            if (playing[i].group == group)
            {
                playing[i].source.volume = playing[i].volume * volume;
            }
        }
    }

    public void MuteGroup(string group, bool mute)
    {
        groupMuted[group] = mute;
        for (int i = 0; i < playing.Count; i++)
        {
            if (playing[i].group == group)
            {
                playing[i].source.mute = mute;
            }
        }
    }

    private float GetGroupVolume(string group)
    {
        float volume;
        return groupVolumes.TryGetValue(group, out volume) ? volume : 1f;
    }

    private bool IsGroupMuted(string group)
    {
        bool muted;
        return groupMuted.TryGetValue(group, out muted) && muted;
    }

    #endregion

    /// <summary>
    /// Drops the sources whose clip has run its length and no longer plays. A paused or stopped
    /// source is kept until then, and one still waiting for its delay is kept too.
    /// </summary>
    void Update()
    {
        for (int i = playing.Count - 1; i >= 0; i--)
        {
            PlayingClip entry = playing[i];
            if (entry.source == null)
            {
                playing.RemoveAt(i);
            }
            else if (!waitingForDelay.Contains(entry) && !entry.source.isPlaying && entry.source.time >= entry.source.clip.length)
            {
                Drop(entry);
            }
        }
    }

    private void Drop(PlayingClip entry)
    {
        playing.Remove(entry);
        waitingForDelay.Remove(entry);
        if (entry.source != null)
        {
            entry.source.Stop();
            Destroy(entry.source);
        }
    }
}

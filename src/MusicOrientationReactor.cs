using UnityEngine;

/// <summary>
/// Plays the stage music for the way the device is held: the action track in landscape, the
/// puzzle track in portrait. The hack track, during the boss's screen hack, overrides both until
/// StopHackMusic.
/// </summary>
public class MusicOrientationReactor : OrientationReactor
{
    public static MusicOrientationReactor instance;

    private const string MUSIC_ID = "music";

    /// <summary>Resources paths of the three tracks.</summary>
    public string actionMusic;
    public string puzzleMusic;
    public string hackMusic;

    private bool playingHackMusic;
    private string currentMusic;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        GFAudioManager.instance.StopById(MUSIC_ID);
    }

    public void PlayHackMusic()
    {
        playingHackMusic = true;
        PlayMusic(hackMusic);
    }

    public void StopHackMusic()
    {
        playingHackMusic = false;
        PlayMusic(MusicForOrientation(ScreenOrientationManager.instance.curOrientation));
    }

    protected override void HandleOrientationChanged(DeviceOrientation orientation, bool animate)
    {
        if (!playingHackMusic)
        {
            PlayMusic(MusicForOrientation(orientation));
        }
    }

    private string MusicForOrientation(DeviceOrientation orientation)
    {
        if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
        {
            return puzzleMusic;
        }
        return actionMusic;
    }

    /// <summary>
    /// The track playing already goes on; a turn within the same aspect does not restart it. A
    /// track left unset means silence.
    /// </summary>
    private void PlayMusic(string music)
    {
        if (music == currentMusic && GFAudioManager.instance.GetAudioSourceById(MUSIC_ID) != null)
        {
            return;
        }

        currentMusic = music;
        GFAudioManager.instance.StopById(MUSIC_ID);
        if (!string.IsNullOrEmpty(music))
        {
            GFAudioManager.instance.PlayClipFromResources(music, GFAudioManager.MUSIC_GROUP, MUSIC_ID, 1f, true);
        }
    }
}

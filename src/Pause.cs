using System;
using UnityEngine;

/// <summary>
/// Pauses the stage: time stops, the pause screen shows and listeners hear OnPause(true);
/// Resume undoes all three and restores the time scale that was running before.
/// </summary>
public class Pause : MonoBehaviour
{
    public static Pause instance;

    /// <summary>
    /// Fires with true on pause and false on resume.
    /// </summary>
    public event Action<bool> OnPause;

    private bool _isPaused;
    private float timeScaleBeforePause = 1f;

    public bool isPaused
    {
        get { return _isPaused; }
    }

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
    }

    /// <summary>
    /// The pause button's message. Pausing is refused once the stage is lost, so the pause screen
    /// never covers the game-over screen.
    /// </summary>
    public void OnClickPause()
    {
        if (_isPaused || GameController.instance.gameOver)
        {
            return;
        }

        _isPaused = true;
        // Kept so a pause during slow motion resumes in slow motion.
        timeScaleBeforePause = Time.timeScale;
        Time.timeScale = 0f;

        GameUI.instance.ShowPauseScreen(true);

        if (OnPause != null)
        {
            OnPause(true);
        }
    }

    public void Resume()
    {
        if (!_isPaused)
        {
            return;
        }

        _isPaused = false;
        Time.timeScale = timeScaleBeforePause;

        GameUI.instance.ShowPauseScreen(false);

        if (OnPause != null)
        {
            OnPause(false);
        }
    }
}

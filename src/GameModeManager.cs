using System;
using UnityEngine;

/// <summary>
/// Holds the current game mode, which follows the device: landscape plays Action mode, portrait
/// plays Puzzle mode. A turn within the same aspect (LandscapeLeft to LandscapeRight) keeps the
/// mode and raises nothing.
/// </summary>
public class GameModeManager : MonoBehaviour
{
    public static GameModeManager instance;

    #region Events

    /// <summary>
    /// Fires after gameMode has changed, so listeners reading gameMode see the new mode.
    /// </summary>
    public event Action<GameMode> GameModeChanged;

    #endregion

    private GameMode _gameMode;

    public GameMode gameMode
    {
        get { return _gameMode; }
    }

    #region Unity Functions

    /// <summary>
    /// The mode is read from the orientation manager here, before any Start, so the listeners that
    /// read gameMode in their own Start see the mode the device is held in.
    /// </summary>
    void Awake()
    {
        instance = this;

        _gameMode = GameModeForOrientation(ScreenOrientationManager.instance.curOrientation);
        ScreenOrientationManager.instance.OrientationChanged += HandleOrientationChanged;
    }

    void OnDestroy()
    {
        if (ScreenOrientationManager.instance != null)
        {
            ScreenOrientationManager.instance.OrientationChanged -= HandleOrientationChanged;
        }

        if (instance == this)
        {
            instance = null;
        }
    }

    #endregion

    private void HandleOrientationChanged(DeviceOrientation orientation)
    {
        GameMode newGameMode = GameModeForOrientation(orientation);

        if (newGameMode == _gameMode)
        {
            return;
        }

        _gameMode = newGameMode;

        if (GameModeChanged != null)
        {
            GameModeChanged(_gameMode);
        }
    }

    /// <summary>
    /// Portrait and upside-down portrait give Puzzle; everything else, the two landscapes and the
    /// flat or unknown readings the orientation manager falls back from, gives Action.
    /// </summary>
    private static GameMode GameModeForOrientation(DeviceOrientation orientation)
    {
        if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
        {
            return GameMode.Puzzle;
        }

        return GameMode.Action;
    }
}

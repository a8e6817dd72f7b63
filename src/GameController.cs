using System;
using UnityEngine;

/// <summary>
/// The stage's hub: the three heroines, the camera limits and zoom range, the game-over state, and
/// the super combo / super speed events. It also runs coroutines for objects that are not
/// MonoBehaviours or that must outlive their own object.
/// </summary>
public class GameController : MonoBehaviour
{
    public static GameController instance;

    #region Inspector Properties

    public PPGirl[] ppGirls;

    /// <summary>The object that carries the game camera; effects link to it to follow the view.</summary>
    public GameObject cameraHolder;
    /// <summary>The object of the HUD camera.</summary>
    public GameObject uiCamera;

    /// <summary>
    /// Action mode: the lowest (x) and highest (y) world y the camera view may show.
    /// </summary>
    public Vector2 cameraExtentsMinMax;
    /// <summary>
    /// Action mode: the lowest (x) and highest (y) world x the camera may centre on in
    /// LandscapeLeft; LandscapeRight uses the mirrored range.
    /// </summary>
    public Vector2 cameraExtentsVerticalMinMax;

    public float minZoom;
    public float maxZoom;

    #endregion

    #region Events

    /// <summary>Fires once, when gameOver turns true.</summary>
    public event Action GameOver;

    public event Action StartedSuperCombo;
    public event Action FinishedSuperCombo;
    public event Action StartedSuperSpeed;
    public event Action FinishedSuperSpeed;

    #endregion

    private bool _gameOver;

    /// <summary>
    /// True once the stage is lost. Whoever ends the stage sets it (the game-over screen does so
    /// as it opens); the first change to true raises GameOver, before anything else happens.
    /// </summary>
    public bool gameOver
    {
        get { return _gameOver; }
        set
        {
            bool wasGameOver = _gameOver;
            _gameOver = value;

            if (value && !wasGameOver && GameOver != null)
            {
                GameOver();
            }
        }
    }

    public GameGrid gameGrid
    {
        get { return GameGrid.instance; }
    }

    #region Unity Functions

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
    /// The stage is lost as soon as every heroine is down, unless it has already been won.
    /// </summary>
    void Update()
    {
        if (!gameOver && AllPPGirlsDown() && !SpawnerManager.instance.playedStageClear)
        {
            GameUI.instance.ShowGameOverItems(true);
        }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Null when every heroine is down.
    /// </summary>
    public PPGirl GetRandomLivingPPGirl()
    {
        int livingCount = 0;
        for (int i = 0; i < ppGirls.Length; i++)
        {
            if (!ppGirls[i].isDead)
            {
                livingCount++;
            }
        }

        if (livingCount == 0)
        {
            return null;
        }

        int pick = UnityEngine.Random.Range(0, livingCount);
        for (int i = 0; i < ppGirls.Length; i++)
        {
            if (!ppGirls[i].isDead)
            {
                if (pick == 0)
                {
                    return ppGirls[i];
                }
                pick--;
            }
        }

        return null;
    }

    public void StartedSuperComboEvent()
    {
        if (StartedSuperCombo != null)
        {
            StartedSuperCombo();
        }
    }

    public void FinishedSuperComboEvent()
    {
        if (FinishedSuperCombo != null)
        {
            FinishedSuperCombo();
        }
    }

    public void StartedSuperSpeedEvent()
    {
        if (StartedSuperSpeed != null)
        {
            StartedSuperSpeed();
        }
    }

    public void FinishedSuperSpeedEvent()
    {
        if (FinishedSuperSpeed != null)
        {
            FinishedSuperSpeed();
        }
    }

    #endregion

    #region Static Position Helpers

    /// <summary>
    /// Only positions on the game grid may be targeted, so enemies still walking in from off the
    /// stage are skipped.
    /// </summary>
    public static bool IsValidTargetingPosition(Vector3 position)
    {
        return instance.gameGrid.IsWorldPositionInBounds(position);
    }

    /// <summary>
    /// A swipe target off the grid is pulled onto its nearest point on the grid.
    /// </summary>
    public static Vector3 GetValidSwipePosition(Vector3 position)
    {
        return instance.gameGrid.ClampPositionInGrid(position);
    }

    /// <summary>
    /// Keeps a move from startPosition toward targetPosition on the grid without changing its
    /// direction: a target off the grid is pulled back along the line to the grid's edge. A start
    /// that is itself off the grid gets the nearest grid point to the target instead.
    /// </summary>
    public static Vector3 GetInBoundsPosition(Vector3 startPosition, Vector3 targetPosition)
    {
        GameGrid grid = instance.gameGrid;

        if (grid.IsWorldPositionInBounds(targetPosition))
        {
            return targetPosition;
        }

        if (!grid.IsWorldPositionInBounds(startPosition))
        {
            return grid.ClampPositionInGrid(targetPosition);
        }

        // Halves the step each pass; ten passes put the result within 1/1024 of the line's length
        // inside the edge.
        float inside = 0f;
        float outside = 1f;
        for (int i = 0; i < 10; i++)
        {
            float middle = (inside + outside) / 2f;
            if (grid.IsWorldPositionInBounds(Vector3.Lerp(startPosition, targetPosition, middle)))
            {
                inside = middle;
            }
            else
            {
                outside = middle;
            }
        }

        return Vector3.Lerp(startPosition, targetPosition, inside);
    }

    #endregion

    private bool AllPPGirlsDown()
    {
        if (ppGirls == null || ppGirls.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < ppGirls.Length; i++)
        {
            if (!ppGirls[i].isDead)
            {
                return false;
            }
        }

        return true;
    }
}

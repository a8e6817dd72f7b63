/*
 * Exposes one scene object's settings through a static reference that exists only between that
 * object's Awake and its destruction, so nothing should read it before Awake has run.
 */
using UnityEngine;

/// <summary>
/// The stage's tuning switches and numbers, set on the scene object and read by the behaviours
/// through instance.
/// </summary>
public class GameSettings : MonoBehaviour
{
    /// <summary>
    /// Null until a GameSettings wakes, and null again after it is destroyed; with several in a
    /// scene, the one that woke last is held.
    /// </summary>
    public static GameSettings instance;

    #region Action Mode Controls

    [Tooltip("Heroines attack without being selected")]
    public bool nonSelectionGameMode;
    public bool onlyBlossomMode;
    public bool swipeTestingMode;
    public bool joystickMode;
    public bool tapOnEnemyToAttack;
    public bool tapToDash_NoFloatMode;
    public bool tapToFloat_SwipeToDashMode;
    public bool manualAttackOn;
    public bool requireManualDeployToAutoAttack;
    public bool allowAttackPosCorrection;
    public bool slowMoAttackOnDash;
    public bool swipeDashCrit;
    public bool dashingDizzyTargetsEntersThrow;

    #endregion

    #region Super Combo

    [Tooltip("Combo count from which the super combo uses its second tier")]
    public int superComboThresholdTier2;
    [Tooltip("Combo count from which the super combo uses its third tier")]
    public int superComboThresholdTier3;

    #endregion

    #region Puzzle Mode

    [Tooltip("Seconds between the bumps of the objects hit by a thrown object")]
    public float bumpDelay;
    [Tooltip("Seconds between the bumps of the other objects a caught object knocks")]
    public float otherBumpDelay;
    [Tooltip("Bounces a diagonal throw may make off the grid's edges")]
    public int maxBounces;
    public bool bumpBeforeMatch;
    public bool beamCanDetonate;

    #endregion

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        // Clears the reference only when it still names this object, so destroying an older copy
        // leaves a newer one in place.
        if (instance == this)
        {
            instance = null;
        }
    }
}

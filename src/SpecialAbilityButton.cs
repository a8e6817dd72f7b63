/*
 * A button for one special-ability slot, bound to a character and to the game mode it serves.
 * SetUpForUse must run first. It records the ability, character and mode, hooks press and release,
 * picks icon and border sprites and captures the base scales. It then links the button to the
 * character's PPGirl, found by GameObject name, reparents it and applies layout and sprite scale.
 * After that, each game-mode change moves the button to its active slot with raised sorting
 * orders, or parks it at x 30 with fixed orders. Press and release tween the scale only in the
 * button's own mode. A flag tracks the mode-change subscription across Start, enable and disable.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class SpecialAbilityButton : MonoBehaviour
{
    public SpecialAbilityType specialAbility;
    public tk2dBaseSprite iconSprite;
    public tk2dBaseSprite overlaySprite;

    private tk2dBaseSprite borderSprite;
    private CharacterName characterEquippedTo;
    private GameMode targetGameMode;

    private string actionAbility;
    private string puzzleAbility;

    private tk2dSprite actionAbilitySprite;
    private tk2dSprite puzzleAbilitySprite;

    private tk2dUIItem uiButton;

    private Vector3 originalScale;
    private Vector3 buttonOnDownScale;
    private Vector3 inStorageScale;
    private Vector3 originalSpriteScale;
    private Vector3 inStorageSpriteScale;

    public SpecialAbilityCooldownOverlay cooldownOverlay;

    private Vector3 actionModeRotation = Vector3.zero;
    private Vector3 puzzleModeRotation = new Vector3(0, 180, 0);

    private bool registeredGameModeChange = false;

    public float delayBeforeGameModeChange = 0.5f;

    private Tweener scaleTween;
    
    #region standard methods

    IEnumerator Start()
    {
        // Start waits until the end of the first frame before subscribing; the flag stops a double
        // subscription when OnEnable has already subscribed.
        yield return new WaitForEndOfFrame();

        if (!registeredGameModeChange)
        {
            GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
            registeredGameModeChange = true;
        }

        // If SetUpForUse has not run yet, targetGameMode still holds its default value when this
        // layout is applied.
        HandleGameModeChanged(GameModeManager.instance.gameMode);
    }

    #endregion

    #region public methods

    public void SetUpForUse(CharacterName targetCharacter, SpecialAbilityType abilityType, GameMode gameModeThisIsFor, Transform parent)
    {
        specialAbility = abilityType;
        // The ability name is prefixed to the existing name, e.g. LaserEyes on an object named
        // Button gives LaserEyesButton; calling this again adds another prefix.
        this.gameObject.name = specialAbility.ToString() + this.gameObject.name;

        characterEquippedTo = targetCharacter;

        targetGameMode = gameModeThisIsFor;
        uiButton = GetComponent<tk2dUIItem>();
        // Handlers are added on every call, so calling SetUpForUse twice subscribes them twice.
        uiButton.OnDown += ButtonOnDown;
        uiButton.OnUp += ButtonOnUp;

        iconSprite.SetSprite(GetIconSpriteForSpecialAbility(abilityType));

        borderSprite = GetComponent<tk2dBaseSprite>();
        if (specialAbility == SpecialAbilityType.None)
        {
            // An empty slot gets a character-specific empty border and an icon dimmed to alpha
            // 0.21.
            borderSprite.SetSprite("gui_button-empty-" + targetCharacter.ToString().ToLower());
            iconSprite.color = new Color(1, 1, 1, 0.21f);
        }
        else
        {
            iconSprite.color = new Color(1, 1, 1, 1);
            if (gameModeThisIsFor == GameMode.Action)
            {
                borderSprite.SetSprite("gui_button-spice");
            }
            else
            {
                borderSprite.SetSprite("gui_button-sugar");
            }
        }
        originalScale = transform.localScale;
        // The pressed scale is 0.2 smaller on each axis, e.g. a base scale of 1 gives 0.8.
        buttonOnDownScale = originalScale - new Vector3(0.2f, 0.2f, 0.2f);

        originalSpriteScale = borderSprite.scale;
        inStorageSpriteScale = originalSpriteScale - new Vector3(0.5508f, 0.5508f, 0.5508f);

        if (specialAbility != SpecialAbilityType.None)
        {
            // The character is found by a GameObject whose name exactly matches the enum name and
            // which carries a PPGirl; empty slots skip this link.
            GameObject.Find(characterEquippedTo.ToString()).GetComponent<PPGirl>().ConnectSpecialAbilityButton(uiButton, targetGameMode);
        }
        // The world pose is kept on reparenting, but the layout call below then overwrites
        // localPosition and FixScale sets localScale to one.
        transform.SetParent(parent, true);

        HandleGameModeChanged(GameModeManager.instance.gameMode);

        FixScale();
    }


    void OnEnable()
    {
        if (GameModeManager.instance != null)
        {
            if (!registeredGameModeChange)
            {
                GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
                registeredGameModeChange = true;
            }
        }
    }

    void OnDisable()
    {
        if (GameModeManager.instance != null)
        {
            if (registeredGameModeChange)
            {
                GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
                registeredGameModeChange = false;
            }
        }
    }

    void HandleGameModeChanged(GameMode gameMode)
    {
        // In its own mode the button sits at x -22 for Puzzle or -11 for Action; otherwise it
        // moves to x 30.
        if (gameMode == targetGameMode)
        {
            // Orders are raised relative to their current values, while SetToOriginalSortingOrders
            // sets the fixed values 0, 0 and 1, so consecutive matching calls keep adding one
            // each.
            ShiftUpSortingOrder();
            transform.localPosition = new Vector3(gameMode == GameMode.Puzzle ? -22 : -11, 0, 0);
        }
        else
        {
            SetToOriginalSortingOrders();
            transform.localPosition = new Vector3(30, 0, 0);
        }
    }

    void ButtonOnDown()
    {
        if (specialAbility == SpecialAbilityType.None)
        {
            return;
        }
        if(GameModeManager.instance.gameMode == targetGameMode)
        {
            // Kill(false) stops the running scale tween without snapping it to its end, so a quick
            // press and release tweens on from the current scale.
            scaleTween.Kill(false);
            scaleTween = transform.DOScale(buttonOnDownScale, 0.1f);
        }
    }
    void ButtonOnUp()
    {
        if (specialAbility == SpecialAbilityType.None)
        {
            return;
        }
        if(GameModeManager.instance.gameMode == targetGameMode)
        {
            scaleTween.Kill(false);
            scaleTween = transform.DOScale(originalScale, 0.1f);
        }
    }

    //Used if this is plan on flipping sides.
    void FlipToSide(GameMode gameMode, float delay)
    {
        // A mode other than Action or Puzzle keeps the zero rotation.
        Vector3 targetRotation = Vector3.zero;
        if (gameMode == GameMode.Action)
        {
            targetRotation = actionModeRotation;
        }
        else if (gameMode == GameMode.Puzzle)
        {
            targetRotation = puzzleModeRotation;
        }

        // With no delay, the rotation tween starts at once; otherwise a coroutine waits first.
        if (delay > 0)
        {
            StartCoroutine(DelayBeforeFlipToSide(targetRotation, delay));
        }
        else
        {
            transform.DOLocalRotate(targetRotation, 1.0f).SetEase(Ease.InOutElastic);
        }
    }

    IEnumerator DelayBeforeFlipToSide(Vector3 targetRotation, float delay)
    {
        yield return new WaitForSeconds(delay);

        Tweener flipTween = transform.DOLocalRotate(targetRotation, 1.0f).SetEase(Ease.InOutElastic);
        float halfDuration = flipTween.Duration(true) / 2; //halves the duration, to act as a sort of... "fence" so that anything that relies on this point in time can have a chance of firing.

        yield return new WaitForSeconds(halfDuration);
    }

    public void FillCooldownOverlay(float percentFill, float lerpTime = 0.05f)
    {
        // Passes straight to the overlay, with a default lerp time of 0.05.
        cooldownOverlay.FillOverlay(percentFill, lerpTime);
    }

    void ShiftUpSortingOrder()
    {
        if (borderSprite != null)
        {
            borderSprite.SortingOrder++;
        }
        if (iconSprite != null)
        {
            iconSprite.SortingOrder++;
        }
        if (overlaySprite != null)
        {
            overlaySprite.SortingOrder++;
        }
    }

    void SetToOriginalSortingOrders()
    {
        if (borderSprite != null)
        {
            borderSprite.SortingOrder = 0;
        }
        if (iconSprite != null)
        {
            iconSprite.SortingOrder = 0;
        }
        if (overlaySprite != null)
        {
            overlaySprite.SortingOrder = 1;
        }
    }

    public void FixScale()
    {
        // The transform scale is reset to one, and size is then set on the sprites: Action buttons
        // use the smaller storage sprite scale and others the captured original. ButtonOnUp still
        // tweens back to the scale captured in SetUpForUse.
        transform.localScale = Vector3.one;
        if (targetGameMode == GameMode.Action)
        {
            borderSprite.scale = inStorageSpriteScale;
            iconSprite.scale = inStorageSpriteScale;
            overlaySprite.scale = inStorageSpriteScale;
        }
        else
        {
            borderSprite.scale = originalSpriteScale;
            iconSprite.scale = originalSpriteScale;
            overlaySprite.scale = originalSpriteScale;
        }
    }

    #endregion
    #region private methods

    private string GetIconSpriteForSpecialAbility(SpecialAbilityType abilityType)
    {
        switch (abilityType)
        {
            case SpecialAbilityType.LaserEyes:
                return "gui_button-icon-lasereyes";
            case SpecialAbilityType.SuperSpeed:
                return "gui_button-icon-superspeed";
            case SpecialAbilityType.SuperShield:
                return "gui_button-icon-shield";
            case SpecialAbilityType.SuperShieldSugar:
                return "gui_button-icon-shield";
            case SpecialAbilityType.GroupHug:
                return "gui_button-icon-grouphug";
            case SpecialAbilityType.GroupHugSugar:
                return "gui_button-icon-grouphug";
            case SpecialAbilityType.Organizer:
                return "gui_button-icon-organizer";
            case SpecialAbilityType.Attitude:
                return "gui_button-icon-attitude";
            case SpecialAbilityType.ChemicalX:
                return "gui_button-icon-chemicalx";
            case SpecialAbilityType.DeathBall:
                return "gui_button-icon-deathball";
            case SpecialAbilityType.Sing:
                return "gui_button-icon-sing";
            case SpecialAbilityType.UnicornHorn:
                return "gui_button-icon-unicorn";
            case SpecialAbilityType.Thunderclap:
                return "gui_button-icon-thunderclap";
            default:
                // Covers None and any type not listed. It depends on targetGameMode, which
                // SetUpForUse sets before choosing the icon, e.g. Action gives
                // gui_button-empty-icon-spice.
                return "gui_button-empty-icon-" + (targetGameMode == GameMode.Action ? "spice" : "sugar");

        }
    }

    #endregion
}

/*
 * Gives a character visual feedback when its Health reports damage: a tint flash on the tk2d
 * animator, plus a blink of the sprite holder for PPGirl characters. The flash and the blink each
 * run as one coroutine whose handle is kept in a field. Starting either one stops the previous
 * run, and the stop methods restore the normal look: no tint and a visible sprite holder. Other
 * code can request finite or infinite flashes and blinks, and can change the on-hit flash duration
 * and later restore it.
 */
using UnityEngine;
using System.Collections;

public class FlashOnHit : MonoBehaviour {
    protected Health health;
    protected AEControllerTk2d animationController;

    protected bool isFlashing = false;
    protected bool isBlinking = false;
    /// <summary>
    /// Handles to the running coroutines, kept so the stop methods can end exactly that run.
    /// </summary>
    protected IEnumerator flashingCoroutine;
    protected IEnumerator blinkingCoroutine;

    //When the character gets damaged.
    [SerializeField]
    [TooltipAttribute("The color the character will flash when damage is taken")]
    protected Color flashColor_OnHit = new Color(1, 1, 1, 190f / 255f);

    [TooltipAttribute("How long the character will be the tinted with the flash color before returning to normal")]
    [SerializeField]
    protected float flashOnTime_OnHit = 0.1f;

    /// <summary>
    /// Captured in Awake so ResetFlashOnTime can restore the inspector value after SetFlashOnTime
    /// has changed it.
    /// </summary>
    private float originalFlashOnTime;

    /// <summary>
    /// Used when a caller passes default(Color); that value is (0,0,0,0), so transparent black
    /// cannot be requested as a flash color.
    /// </summary>
    protected Color genericWhite = new Color(1, 1, 1, 190f / 255f);

    void Awake() {
        health = GetComponent<Health>();
        if (health != null) {
            health.onDamageTaken += OnDamageTakenFlash;
        }

        // Searched in children as well as on this object; the start methods do nothing while no
        // controller is found.
        animationController = GetComponentInChildren<AEControllerTk2d>();

        originalFlashOnTime = flashOnTime_OnHit;
    }

    void OnEnable() {
        // Coroutines stop when the object is disabled, so a flash cut off that way can leave the
        // tint on; clearing it at the end of the frame after re-enabling removes it.
        StartCoroutine(DelayedResetTint());
    }

    private IEnumerator DelayedResetTint() {
        yield return new WaitForEndOfFrame();
        ResetTint();
    }

    void OnDisable() {
    }

    public void SetFlashOnTime(float newFlashOnTime) {
        flashOnTime_OnHit = newFlashOnTime;
    }

    public void ResetFlashOnTime() {
        flashOnTime_OnHit = originalFlashOnTime;
    }

    void OnDamageTakenFlash(DamageInfo damageInfo) {
        StartFlash(numOfFlashes: 1, flashOnTime: flashOnTime_OnHit, flashColor: flashColor_OnHit);
        // Only objects that also have a PPGirl blink, five times by default (0.1 s visible, 0.1 s
        // hidden).
        if (GetComponent<PPGirl>() != null) {
            StartBlink(5);
        }
    }

    public void StartFlash(int numOfFlashes = 1, float flashOnTime = 0.1f, float flashOffTime = 0.1f, Color flashColor = default(Color)) {
        // StartCoroutine cannot run on an inactive object, so the request is skipped in that case.
        if (animationController != null && gameObject.activeInHierarchy) {
            StopFlash();
            flashingCoroutine = Flashing(numOfFlashes, flashOnTime, flashOffTime, flashColor);
            StartCoroutine(flashingCoroutine);
        }
    }

    public void StartFlashInfinite(float flashOnTime = 0.1f, float flashOffTime = 0.1f, Color flashColor = default(Color)) {
        if (animationController != null && gameObject.activeInHierarchy) {
            StopFlash();
            // The count of 0 is ignored because infiniteFlash skips the countdown; only StopFlash
            // ends this run.
            flashingCoroutine = Flashing(0, flashOnTime, flashOffTime, flashColor, infiniteFlash: true);
            StartCoroutine(flashingCoroutine);
        }
    }

    public void StopFlash() {
        if (flashingCoroutine != null) {
            StopCoroutine(flashingCoroutine);
            flashingCoroutine = null;
        }
        ResetTint();
    }

    private void ResetTint() {
        // Color.clear is what every path sets to return to the untinted look.
        animationController.animatorTk2d.SetTintColor(Color.clear);        
    }


    /// <summary>
    /// Each cycle is on-time, then off-time, then one extra frame. One flash at 0.1/0.1 therefore
    /// takes about 0.2 s. Because the count is checked only after a cycle, a count of 0 or less
    /// still gives one flash.
    /// </summary>
    private IEnumerator Flashing(int numOfFlashes = 1, float flashOnTime = 0.1f, float flashOffTime = 0.1f, Color flashColor = default(Color), bool infiniteFlash = false) {
        if (flashColor == default(Color)) {
            flashColor = genericWhite;
        }
        isFlashing = true;
        while (isFlashing) {
            animationController.animatorTk2d.SetTintColor(flashColor);
            yield return new WaitForSeconds(flashOnTime);
            animationController.animatorTk2d.SetTintColor(Color.clear);
            yield return new WaitForSeconds(flashOffTime);
            if (!infiniteFlash) {
                numOfFlashes--;
                if (numOfFlashes <= 0) {
                    isFlashing = false;
                }
            }
            yield return null;
        }

        // Clearing the handle after a normal finish means a later StopFlash only resets the tint.
        flashingCoroutine = null;
    }

    
    /// <summary>
    /// Start blinking
    /// </summary>
    /// <param name="numOfBlinks">Number of times to blink</param>
    /// <param name="blinkOnTime">blink visible for blinkOnTime</param>
    /// <param name="blinkOffTime">blink invisible for blinkOffTime</param>
    public void StartBlink(int numOfBlinks = 1, float blinkOnTime = 0.1f, float blinkOffTime = 0.1f) {
        if (animationController != null && gameObject.activeInHierarchy) {
            StopBlink();
            blinkingCoroutine = Blinking(numOfBlinks, blinkOnTime, blinkOffTime);
            StartCoroutine(blinkingCoroutine);
        }
    }

    /// <summary>
    /// The blink count is passed on but ignored, because infiniteBlink skips the countdown.
    /// </summary>
    public void StartBlinkInfinite(int numOfBlinks = 1, float blinkOnTime = 0.1f, float blinkOffTime = 0.1f) {
        if (animationController != null && gameObject.activeInHierarchy) {
            StopBlink();
            blinkingCoroutine = Blinking(numOfBlinks, blinkOnTime, blinkOffTime, infiniteBlink: true);
            StartCoroutine(blinkingCoroutine);
        }
    }

    private IEnumerator Blinking(int numOfBlinks = 1, float blinkOnTime = 0.1f, float blinkOffTime = 0.1f, bool infiniteBlink = false) {
        isBlinking = true;
        // The sprite holder must be a direct child named SpritesHolder under the animation
        // controller; if there is none, the blink logs a message and ends.
        Transform spriteHolderTransform = animationController.transform.FindChild("SpritesHolder");
        GameObject spriteHolder = spriteHolderTransform != null ? spriteHolderTransform.gameObject : null;
        if (spriteHolder == null) { 
            Debug.Log("This object's animation controller does not have a SpritesHolder: " + animationController.gameObject, animationController.gameObject);
            yield break;
        }       
        while (isBlinking) {
            spriteHolder.SetActive(true);
            yield return new WaitForSeconds(blinkOnTime);
            spriteHolder.SetActive(false);
            yield return new WaitForSeconds(blinkOffTime);
            if (!infiniteBlink) {
                numOfBlinks--;
                if (numOfBlinks <= 0) {
                    isBlinking = false;
                }
            }            
            yield return null;
        }
        // The handle is cleared before StopBlink so it does not call StopCoroutine on this running
        // coroutine; StopBlink then shows the sprite holder again, since the loop ends hidden.
        blinkingCoroutine = null;
        StopBlink();
    }

    public void StopBlink() {
        if (blinkingCoroutine != null) {
            StopCoroutine(blinkingCoroutine);
            blinkingCoroutine = null;
        }        

        Transform spriteHolderTransform = animationController.transform.FindChild("SpritesHolder");
        GameObject spriteHolder = spriteHolderTransform != null ? spriteHolderTransform.gameObject : null;
        if (spriteHolder == null) {
            Debug.Log("This object's animation controller does not have a SpritesHolder: " + animationController.gameObject, animationController.gameObject);
            return;
        }
        // Restores visibility even when a blink is stopped during its hidden phase.
        spriteHolder.SetActive(true);
    }

   
}

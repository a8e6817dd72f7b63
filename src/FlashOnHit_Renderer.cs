/*
 * Flashes a chosen Renderer by setting its material's _EmissionColor when Health reports damage.
 * It uses the same scheme as the sprite version: one tracked coroutine, a restart that stops the
 * previous run, and a stop that clears the color. Reading Renderer.material gives that renderer
 * its own material instance, so the flash does not alter the shared material. ResetTint and
 * Flashing are virtual so a subclass can change how the color is applied.
 */
using UnityEngine;
using System.Collections;

public class FlashOnHit_Renderer : MonoBehaviour

{
    [SerializeField] public Renderer flashTargetRenderer;

    protected Health health;
    protected bool isFlashing = false;
    protected IEnumerator flashingCoroutine;

    //When the character gets damaged.
    [SerializeField]
    [TooltipAttribute("The color the character will flash when damage is taken")]
    protected Color flashColor_OnHit = new Color(1, 1, 1, 190f / 255f);

    [TooltipAttribute("How long the character will be the tinted with the flash color before returning to normal")]
    [SerializeField]
    protected float flashOnTime_OnHit = 0.1f;

    /// <summary>
    /// Used when default(Color) is passed, because that value cannot be told apart from an explicit
    /// transparent black.
    /// </summary>
    protected Color genericWhite = new Color(1, 1, 1, 190f / 255f);

    void Awake() {
        health = GetComponent<Health>();
        if (health != null) {
            health.onDamageTaken += OnDamageTakenFlash;
        }
    }

    void OnDamageTakenFlash(DamageInfo damageInfo) {
        StartFlash(numOfFlashes: 1, flashOnTime: flashOnTime_OnHit, flashColor: flashColor_OnHit);
    }

    public void StartFlash(int numOfFlashes = 1, float flashOnTime = 0.1f, float flashOffTime = 0.1f, Color flashColor = default(Color)) {
        // The flash needs an assigned renderer and an active object to start.
        if (flashTargetRenderer != null && gameObject.activeInHierarchy) {
            StopFlash();
            flashingCoroutine = Flashing(numOfFlashes, flashOnTime, flashOffTime, flashColor);
            StartCoroutine(flashingCoroutine);
        }
    }

    public void StartFlashInfinite(float flashOnTime = 0.1f, float flashOffTime = 0.1f, Color flashColor = default(Color)) {
        if (flashTargetRenderer != null && gameObject.activeInHierarchy) {
            StopFlash();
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

    protected virtual void ResetTint() {
        // A clear emission color adds no glow, which is the normal look.
        flashTargetRenderer.material.SetColor("_EmissionColor", Color.clear);
    }


    /// <summary>
    /// Each cycle is emission on, then off, then one extra frame. A count of 0 or less still gives
    /// one flash, since the count is checked after the cycle.
    /// </summary>
    protected virtual IEnumerator Flashing(int numOfFlashes = 1, float flashOnTime = 0.1f, float flashOffTime = 0.1f, Color flashColor = default(Color), bool infiniteFlash = false) {
        if (flashColor == default(Color)) {
            flashColor = genericWhite;
        }
        isFlashing = true;
        while (isFlashing) {
            flashTargetRenderer.material.SetColor("_EmissionColor", flashColor);
            yield return new WaitForSeconds(flashOnTime);
            flashTargetRenderer.material.SetColor("_EmissionColor", Color.clear);
            yield return new WaitForSeconds(flashOffTime);
            if (!infiniteFlash) {
                numOfFlashes--;
                if (numOfFlashes <= 0) {
                    isFlashing = false;
                }
            }
            yield return null;
        }

        // Clearing the handle after a normal finish means a later StopFlash only resets the
        // emission.
        flashingCoroutine = null;
    }


   
}

/*
 * Shows a fill level by animating the y offset of a clipped sprite's clip rectangle. Start
 * collapses the rectangle to zero, and each FillOverlay call runs a coroutine that eases the
 * offset to its target over unscaled time.
 */
using System.Collections;
using UnityEngine;

public class SpecialAbilityCooldownOverlay : MonoBehaviour
{
    tk2dClippedSprite sprite;

    Rect zeroRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);

    float cooldownTime;

    float cooldownTimerSec;

    int cooldownTurns;

    int cooldownTimerTurns;

    bool cooldownStarted;

    IEnumerator cooldownSecCoroutine;

    void Awake()
    {
        sprite = GetComponent<tk2dClippedSprite>();
    }

    void Start()
    {
        sprite.ClipRect = zeroRect;
    }

    public void FillOverlay(float percentFill, float lerpSpeed = 0.05f)
    {
        // Unity cannot start a coroutine on an inactive object, so the request is dropped.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(LerpOverlayToValue(percentFill, lerpSpeed));
        }
    }

    IEnumerator LerpOverlayToValue(float percentFilled, float lerpSpeed = 0.05f)
    {
        float currentTime = 0.0f;
        float t = 0.0f;
        float startY = sprite.ClipRect.y;

        float lerpTime = 0;
        if (lerpSpeed > 0)
        {
            // Duration is distance over speed times frame time, e.g. 0.5/0.05*0.016 = 0.16 s.
            lerpTime = Mathf.Abs((percentFilled - startY)) / lerpSpeed * Time.deltaTime;
        }

        while (t < 1f)
        {
            currentTime += Time.unscaledDeltaTime;

            // Clamping lets t reach exactly 1 so the loop ends on the target.
            currentTime = currentTime > lerpTime ? lerpTime : currentTime;
            if (lerpTime > 0)
            {
                t = currentTime / lerpTime;
            }
            else
            {
                // Zero speed or zero distance jumps straight to the target in one frame.
                t = 1f;
            }
            sprite.ClipRect = new Rect(0.0f, Mathf.Lerp(startY, percentFilled, t), 1.0f, 1.0f);
            yield return null;
        }
    }
}

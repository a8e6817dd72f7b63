/*
 * Drives a pooled targeting reticle. TrackTarget snaps it onto a transform and runs intro tweens:
 * it shrinks from startingScale to targetScale, spins numOfRotations full turns and fades both
 * sprites up to targetAlpha. LateUpdate then keeps it on the target until EndTracking clears the
 * flag. ExitTarget fades, shrinks and spins it out, then returns it to the ObjectPool. A game mode
 * change kills every tween at once and pools it immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MojoFistBullseye : MonoBehaviour
{
    public Animator animator;
    public tk2dSprite sprite;
    public tk2dSprite spriteWhite;

    /// <summary>
    /// Blocks TrackTarget from restarting the intro while already tracking. OnEnable and
    /// EndTracking clear it.
    /// </summary>
    private bool isTrackingTarget;
    private Transform trackingTarget;

    public float moveSpeed = 100;
    public Vector3 startingScale = new Vector3(10,10,10);
    public Vector3 targetScale = new Vector3(1.75f, 1.75f, 1.75f);
    public float introDuration = 1f;
    public float exitDuration = 1f;

    public int numOfRotations = 5;

    public float targetAlpha = 0.8f;

    void OnEnable()
    {
        // Kept off so the flash animation cannot drive the sprites until FlashTarget turns it on.
        animator.enabled = false;
        isTrackingTarget = false;
        // Both sprites are hidden at the end of the enabling frame, on top of the hiding
        // TrackTarget does itself.
        StartCoroutine(DelayedOnEnable());
        // Paired with the unsubscribe in OnDisable. OnDisable checks the instance for null because
        // the manager may already be gone during teardown.
        GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
    }

    private IEnumerator DelayedOnEnable()
    {
        yield return new WaitForEndOfFrame();
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
        spriteWhite.color = new Color(spriteWhite.color.r, spriteWhite.color.g, spriteWhite.color.b, 0);
    }

    void OnDisable()
    {
        if(GameModeManager.instance != null)
        {
            GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
        }
    }

    private void HandleGameModeChanged(GameMode obj)
    {
        // Kill(this) stops the alpha tweens tagged with SetTarget(this). Kill(transform) stops the
        // scale and rotate shortcut tweens, which DOTween targets at the transform. Without these,
        // a pending ExitTarget completion could pool the object a second time.
        DOTween.Kill(this);
        DOTween.Kill(transform);
        ObjectPool.PoolObject(gameObject, false);
    }

    public void TrackTarget(Transform target)
    {
        if(!isTrackingTarget)
        {
            trackingTarget = target;
            isTrackingTarget = true;

            transform.position = target.transform.position;
            transform.localScale = startingScale;
            transform.localRotation = Quaternion.Euler(Vector3.zero);

            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
            spriteWhite.color = new Color(spriteWhite.color.r, spriteWhite.color.g, spriteWhite.color.b, 0);

            // With the defaults, the scale goes from 10 to 1.75 over 1 second, and OutBack
            // overshoots slightly before settling.
            transform.DOScale(targetScale, introDuration).SetEase(Ease.OutBack);
            // With the defaults this is 360 * 5 = 1800 degrees. FastBeyond360 keeps the full turns
            // instead of reducing them to 0. The completion callback then clears the accumulated
            // angle.
            transform.DOLocalRotate(new Vector3(0, 0, 360 * numOfRotations), introDuration, RotateMode.FastBeyond360).SetEase(Ease.OutBack).OnComplete(()=> 
            {
                transform.localRotation = Quaternion.Euler(Vector3.zero);
            });

            var tweenSprite = DOTween.ToAlpha(() => {
                return sprite.color;
            }, x => {
                sprite.color = x;
            }, targetAlpha, introDuration).SetEase(Ease.InSine);
            var tweenSpriteWhite = DOTween.ToAlpha(() => {
                return spriteWhite.color;
            }, x => {
                spriteWhite.color = x;
            }, targetAlpha, introDuration).SetEase(Ease.InSine);
            // Tagging with this lets HandleGameModeChanged kill these colour tweens, which
            // otherwise have no object target.
            tweenSprite.SetTarget(this);
            tweenSpriteWhite.SetTarget(this);
        }
    }

    public void FlashTarget()
    {
        animator.enabled = true;
        animator.Play("OrangeShell_Target_Anim", -1, 0f);
    }

    public void EndTracking()
    {
        isTrackingTarget = false;
    }

    /// <summary>
    /// Every tween waits delayBeforeExit seconds. By default the reticle is pooled 1 + 1 = 2
    /// seconds after the call.
    /// </summary>
    public void ExitTarget(float delayBeforeExit = 1)
    {
        var tweenSprite = DOTween.ToAlpha(() => {
            return sprite.color;
        }, x => {
            sprite.color = x;
        }, 0, exitDuration).SetDelay(delayBeforeExit);
        var tweenSpriteWhite = DOTween.ToAlpha(() => {
            return spriteWhite.color;
        }, x => {
            spriteWhite.color = x;
        }, 0, exitDuration).SetDelay(delayBeforeExit);

        tweenSprite.SetTarget(this);
        tweenSpriteWhite.SetTarget(this);
        
        // Pooling is tied only to the scale tween's completion. The rotate tween runs for the same
        // duration alongside it.
        transform.DOScale(Vector3.zero, exitDuration).SetEase(Ease.OutBack).SetDelay(delayBeforeExit).OnComplete(()=> 
        {
            ObjectPool.PoolObject(gameObject, false);
        });
        transform.DOLocalRotate(new Vector3(0, 0, 360 * numOfRotations), exitDuration, RotateMode.FastBeyond360).SetEase(Ease.Linear).OnComplete(()=> 
        {
            // SetDelay is chained after OnComplete but still delays the whole rotate tween.
            transform.localRotation = Quaternion.Euler(Vector3.zero);
        }).SetDelay(delayBeforeExit);
    }

    void LateUpdate()
    {
        // The null check also catches a destroyed target, because of Unity's overloaded null.
        // Running in LateUpdate follows the target after it has moved this frame.
        if(trackingTarget != null && isTrackingTarget)
        {
            transform.position = trackingTarget.transform.position;
        }
    }
}

/*
 * Drives a shield overlay whose own Health becomes the deflect target of an Actor's ReactToDamage.
 * SetTarget subscribes both the shield's death and the actor's death to DisableShield, and each
 * hit on the shield shakes its sprite. Disable unhooks everything, plays the outro clip, waits for
 * it to end and then destroys the shield.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MatchShield : MonoBehaviour
{
    public enum ShieldType
    {
        Normal,
        Mojo
    }
    public ShieldType shieldType = ShieldType.Normal;
    public Health health;
    public KeepSortingOrderAboveTarget keepSortingAbove;
    public Transform spriteHolder;
    private AEControllerTk2d animationController;
    private Actor target;
    private ReactToDamage targetReactToDamage;
    private Health targetHeatlh;
    private Tweener shakeTween;
    void Awake()
    {
        animationController = GetComponent<AEControllerTk2d>();
    }

    void OnEnable()
    {
        StartCoroutine(OnEnableDelayed());
    }

    IEnumerator OnEnableDelayed()
    {
        yield return new WaitForEndOfFrame();
        // Clip names join a prefix with the enum name, such as ShieldIntroMojo, so each ShieldType
        // needs matching Intro, Loop and Outro clips.
        animationController.PlayFromFrame("ShieldIntro" + shieldType.ToString(), 0, true);
        animationController.AddToQueue("ShieldLoop" + shieldType.ToString());
    }

    public void SetTarget(Actor target)
    {
        this.target = target;


        targetReactToDamage = target.GetComponent<ReactToDamage>();

        if (targetReactToDamage != null)
        {
            targetReactToDamage.SetDeflectTarget(health);
        }

        targetHeatlh = target.GetComponent<Health>();
        // The target must have a Health component.
        targetHeatlh.onDeath += DisableShield;

        health.onDeath += DisableShield;
        health.onDamageTaken += HandleonDamageTaken;

        keepSortingAbove.targetAnimator = target.animationController;

        if (target is MojoFist)
        {
            // A left MojoFist puts the shield at x 10 and a right one at x 2.5; both sit at y -7.3
            // with a scale of 0.8.
            transform.localPosition = new Vector3(((MojoFist)target).IsLeftHand ? 5 * 2f : 1.25f * 2f, -7.3f, 0);
            transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

        }

    }

    private void HandleonDamageTaken(DamageInfo damageInfo)
    {
        if (shakeTween != null)
        {
            shakeTween.Kill();
        }

        // Killing a shake leaves the scale mid-shake, so the scale is reset to one before the new
        // shake starts; this keeps repeated hits from drifting the scale.
        spriteHolder.localScale = Vector3.one;
        shakeTween = spriteHolder.DOShakeScale(0.3f, 0.5f, 100, 90);
    }
    public void DisableShield()
    {
        StartCoroutine(Disable());
    }

    IEnumerator Disable()
    {
        // Clears the deflect target only if it still points at this shield's Health, so a
        // different shield set later is left in place.
        if (targetReactToDamage != null && targetReactToDamage.DeflectTarget == health)
        {
            targetReactToDamage.RemoveDeflectTarget();
        }

        transform.parent = null;

        // These unsubscribes run before the first yield, so a later death of either side cannot
        // start a second Disable.
        health.onDeath -= DisableShield;
        health.onDamageTaken -= HandleonDamageTaken;

        targetHeatlh.onDeath -= DisableShield;

        if (shakeTween != null)
        {
            shakeTween.Kill();
        }

        spriteHolder.localScale = Vector3.one;
        animationController.PlayFromFrame("ShieldOutro" + shieldType.ToString(), 0, true);

        // Waits only while the outro is the clip playing; if another clip replaces it, the shield
        // is destroyed at once.
        while (animationController.animator.isPlaying && animationController.currentClip.name == "ShieldOutro" + shieldType.ToString())
        {
            yield return null;
        }

        Destroy(gameObject);
    }



}

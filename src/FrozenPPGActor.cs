/*
 * An actor that stands in for a frozen girl. When enabled it revives at full health, plays the
 * freeze sound, and plays intro and loop clips named after the target girl. Damage from an Actor
 * that is not a PPGirl, or with no attacker, also drains full health; the animation then steps
 * through frozen stages by remaining health and the body shakes. On death, the target girl's
 * FrozenEffect begins to be removed.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class FrozenPPGActor : Actor {
    public Vector3 shakeStrengthOnHit = new Vector3(0, 0, 40);
    private PPGirl targetPPG;
    private string ppgName;

    private Vector3 shakeStrength;
    private Tweener shakeTween;

    protected override void OnEnable() {
        base.OnEnable();

        health.Revive(health.MaxHealth);
        // Waiting until the end of the frame lets SetTargetPPG, if called in the same frame after
        // enabling, set ppgName before the clip names are built.
        StartCoroutine(DelayAnimation());

        health.onDamageTaken += HandleOnDamageTaken;
        health.onDeath += HandleonDeath;

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_freeze", GFAudioManager.SFX_GROUP);
    }

    private IEnumerator DelayAnimation() {
        yield return new WaitForEndOfFrame();
        animationController.Play("FreezeIntro" + ppgName);
        animationController.AddToQueue("FreezeLoop" + ppgName);
    }

    void OnDisable() {
        // Paired with the subscriptions in OnEnable so a pooled instance does not add handlers
        // again each time it is reused.
        health.onDamageTaken -= HandleOnDamageTaken;
        health.onDeath -= HandleonDeath;
    }

    public void SetTargetPPG(PPGirl ppg) {
        targetPPG = ppg;

        // Clip names are built from this name, for example FreezeIntro, FreezeLoop, FreezeLoop2
        // and FreezeLoop3 followed by it.
        ppgName = targetPPG.characterName.ToString();
    }

    public void Shake() {
        if (shakeTween != null) {
            shakeTween.Kill();
        }

        ResetAnimationControllerRotation();
        // Killing the old tween and resetting rotation first keeps shakes from stacking; each
        // shake lasts 0.2 s with 50 vibrations and 90 randomness.
        shakeTween = animationController.transform.DOShakeRotation(0.2f, shakeStrengthOnHit, 50, 90f).OnComplete(() => ResetAnimationControllerRotation());
    }

    void HandleOnDamageTaken(DamageInfo damageInfo) {

        // An attacker without an Actor component adds nothing; a non-PPGirl Actor, or a missing
        // attacker, takes away all remaining health.
        if (damageInfo.attacker != null) {
            Actor attacker = damageInfo.attacker.GetComponent<Actor>();
            if (attacker != null) {
                if (!(attacker is PPGirl)) {
                    health.TakeDamage(health.MaxHealth);
                }
            }
        } else {
            health.TakeDamage(health.MaxHealth);
        }



        // A ratio of 0.6 plays the stage-2 loop and 0.3 plays stage 3; above 0.81 the current loop
        // keeps playing.
        float healthRatio = health.CurrentHealth / health.MaxHealth;
        if (healthRatio <= 0.81f && healthRatio > 0.48f) {
            animationController.Play("FreezeLoop2" + ppgName);
        } else if (healthRatio <= 0.48f) {
            animationController.Play("FreezeLoop3" + ppgName);
        }


        Shake();
    }

    void HandleonDeath() {
        // This relies on the target girl still having a FrozenEffect.
        targetPPG.GetStatusEffect<FrozenEffect>().StartRemovingEffect();
    }
}

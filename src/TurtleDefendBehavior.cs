/*
 * Keeps an enemy hidden in its shell and invincible, then brings it out after a quiet spell.
 * EnterBehavior sets invincibility, greys the health bar and subscribes HandleOnDamageAvoided to
 * the ReactToDamageEnemy event. ExitBehavior undoes all three, so the subscription lasts only
 * while this state is active. Each avoided hit resets the timer that UpdateBehavior advances, so
 * the shell opens only after duration seconds pass with no avoided hit.
 */
using UnityEngine;

public class TurtleDefendBehavior : AIBehavior {

    public float duration = 5;

    private HealthBar healthBar;
    /// <summary>
    /// Seconds since entering or since the last avoided hit; with duration 5, a hit at 3s pushes
    /// the exit to 8s.
    /// </summary>
    private float timer;
    /// <summary>
    /// Makes the exit run once; a later avoided hit resets timer but leaves this true, so no second
    /// exit starts.
    /// </summary>
    private bool timerFinished;
    private ReactToDamageEnemy reactToDamage;

    Transform atkTarget;
    /// <summary>
    /// Time.time before which no new screen-flip bubble spawns; since it starts at 0, the first
    /// avoided hit can spawn one at once.
    /// </summary>
    private float screenFlipTimer;
    private float screenFlipCooldown = 7f;

    protected override void Start() {
        base.Start ();

        healthBar = actor.GetComponentInChildren<HealthBar>();
        reactToDamage = actor.GetComponent<ReactToDamageEnemy>();
    }

    protected override void EnterBehavior(params object[] parameters) {
        atkTarget = parameters[0] as Transform;

        actor.animationController.Play("HideIntro", true);
        actor.animationController.AddToQueue("HideIdle");
        actor.RemoveAllStatusEffects();

        actor.health.isInvincible = true;

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangeshell_hide", GFAudioManager.SFX_GROUP);

        reactToDamage.onDamageAvoided += HandleOnDamageAvoided;
        timer = 0;
        timerFinished = false;

        healthBar.SetBarColor(new Color(.7f, .7f, .7f));
    }

    protected override void ExitBehavior() {
        actor.health.isInvincible = false;
        reactToDamage.onDamageAvoided -= HandleOnDamageAvoided;

        healthBar.SetBarColor(Color.red);
    }

    void HandleOnDamageAvoided(DamageInfo damageInfo) {
        timer = 0;

        if(damageInfo.attacker != null) {
            atkTarget = damageInfo.attacker.transform;
        }

        // These three damage types break the defense and pass the DamageInfo to the Hurt state
        // instead of deflecting.
        if(damageInfo.damageType == DamageType.Laser || damageInfo.damageType == DamageType.Smashdown || damageInfo.damageType == DamageType.SuperCombo) {
            actor.stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, damageInfo);
        }
        else if(actor.animationController.currentClip.name != "HideIntro" && actor.animationController.currentClip.name != "HideOutro") {
            actor.animationController.PlayFromFrame("HideHit", 0, true);
            actor.animationController.AddToQueue("HideIdle");

            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangeshell_shelldeflect", GFAudioManager.SFX_GROUP);
        }

        if(Time.time > screenFlipTimer && Tutorial.instance.currentStep != Tutorial.Step.part_3_1) {
            GameObject obj = ObjectPool.GetObjectFromResource("Prefabs/GUI/ScreenFlipBubble",Vector3.zero);
            obj.transform.parent = actor.transform;
            obj.transform.localRotation = Quaternion.Euler(0, 0, 0);
            obj.transform.localPosition = new Vector3(12, 39, 0);

            // With the 7 second cooldown, a hit at 10s spawns a bubble, and further hits spawn
            // none until after 17s.
            screenFlipTimer = Time.time + screenFlipCooldown;

            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_flipbubble", GFAudioManager.SFX_GROUP);
        }
    }

    protected override void UpdateBehavior() {
        timer += Time.deltaTime;

        if(timer >= duration && !timerFinished) {
            timerFinished = true;

            // We are defending from the PowerPuff Girl Leader - just attack here
            if (atkTarget != null && atkTarget.GetComponent<PPGirl>() != null)
            {
                actor.stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, atkTarget);
            }
            else
            {
                actor.animationController.Play("HideOutro", true);
                // Idle is reached by Invoke after the outro clip's length, not by watching the
                // animation.
                Invoke("OutroAnimationComplete", actor.animationController.currentClip.animation.duration);
            }
        }
    }

    void OutroAnimationComplete() {
        actor.animationController.Play("Idle", true);
        actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
    }

    protected override void LateUpdateBehavior() {
        // do nothing!
    }
}

/*
 * Runs a timed ChemicalX attack state for a PPGirl. On entry it locks state changes, plays the
 * activation clip and sounds, and subscribes to animation-complete and swipe events. When
 * activation ends, a looping attack clip fires a bullet on frames 4 and 15. While firing, a
 * released tap floats the actor to the tapped point, and a swipe dashes it instead. A timer at 75%
 * of attackDuration swaps to an ending clip and starts the last 25%, after which the actor returns
 * to Idle; ExitBehavior stops the timer and removes every subscription.
 */
using UnityEngine;

public class ChemicalXAttackBehavior : AIBehavior {

#region Inspector Variables

public ProjectileInfo projectileInfo;
public Transform bulletSpawnPos1;
public Transform bulletSpawnPos2;

public float attackDuration = 15f;
public float floatSpeed = 495f;

public float dashSpeed = 1500f;

#endregion

#region Private Variables

private bool firing;
private PPGirl ppGirl;
private Timer attackTimer;
private bool mouseButtonUp;
private bool swipeOccurred;

/// <summary>
/// Name of the clip HandleEnterFrame fires on; it changes to the ending clip in WarnEndAttack.
/// </summary>
private string currentAttackLoop = "chemXAttackLoop";
private string[] sfxClips = new string[]{
    "sfx_char_zip1",
    "sfx_char_zip2",
    "sfx_char_zip3",
    "sfx_char_zip4",
    "sfx_char_zip5",
    "sfx_char_zip6",
    "sfx_char_zip7"
};
private string[] sfxAttackClips = new string[]{
    "sfx_char_chemicalx_attack1",
    "sfx_char_chemicalx_attack2",
    "sfx_char_chemicalx_attack3"
};

#endregion


#region Behavior Functions

protected override void Start() {
    base.Start();
    ppGirl = (PPGirl)actor;
}

protected override void EnterBehavior(params object[] parameters) {
    firing = false;
    actor.StopPhysicsMove();
    actor.stateMachine.SetAbleToChangeState(false);

    actor.animationController.Play("chemXActivate", true);

    string aListToPlay = "sfx_vo_" + ppGirl.characterName.ToString().ToLower() + "_chemicalx" + Random.Range(1, 3);
    GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + aListToPlay, GFAudioManager.SFX_GROUP, string.Empty, 1f);
    GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_chemicalx_activate", GFAudioManager.SFX_GROUP, string.Empty, 1f);

    actor.animationController.animator.AnimationComplete += HandleAnimationComplete;
    SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;

    // With the default 15s this fires WarnEndAttack after 11.25s, leaving 3.75s for the ending
    // phase.
    attackTimer = TimerManager.StartTimer(attackDuration * 0.75f, WarnEndAttack);
}

/// <summary>
/// Runs once: it unsubscribes itself so later clip completions do not restart the loop, then
/// enables firing and per-frame bullet spawning.
/// </summary>
private void HandleAnimationComplete(AEAnimator obj) {
    actor.animationController.animator.AnimationComplete -= HandleAnimationComplete;
    actor.animationController.animator.EnterFrame += HandleEnterFrame;
    firing = true;
    currentAttackLoop = "chemXAttackLoop";
    actor.animationController.Play(currentAttackLoop, true);
}

private void HandleEnterFrame(int currentFrame) {
    // Only frames of the current attack clip spawn bullets, so frames of fly_side during a dash
    // never fire.
    if (actor.animationController.currentClip.name == currentAttackLoop) {
        if (currentFrame == 4 || currentFrame == 15) {
            GameObject chemXBullet = ObjectPool.GetObjectFromResource("Prefabs/GameObjects/ChemicalXBullet", Vector3.zero, true);
            chemXBullet.transform.position = actor.animationController.animator.currentFrame == 4 ? bulletSpawnPos1.position : bulletSpawnPos2.position;

            // The vertical direction flips in LandscapeLeft, so facing 1 gives y = -1 there and y
            // = 1 otherwise.
            int directionMultiplier = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;
            // The shared projectileInfo field is rewritten before each spawn, so each bullet uses
            // the facing at its spawn time.
            projectileInfo.direction.y = actor.FacingDirection * directionMultiplier;
            projectileInfo.damageType = DamageType.ChemicalXProjectile;
            chemXBullet.GetComponent<ChemicalXProjectile>().InitializeProjectile(projectileInfo, ppGirl.characterName);

            CameraShake.instance.SetPositionIntensity(3f, 3f, 3f, 0.7f, Vector3.zero);
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + sfxAttackClips[Random.Range(0, sfxAttackClips.Length)], GFAudioManager.SFX_GROUP, string.Empty, 1f);
        }
    }
}

protected override void UpdateBehavior() {
    // Only records the release; the move is decided in LateUpdate, after any swipe event of the
    // same frame has set swipeOccurred.
    if (firing && InputHelper.GetButtonUp(0, false)) {
        mouseButtonUp = true;
    }
}

protected override void LateUpdateBehavior() {
    if (firing) {
        // A release that ended a swipe is ignored here, so a swipe never also triggers a float
        // move to the tap point.
        if (mouseButtonUp && swipeOccurred == false && ppGirl.isSelected()) {
            Vector3 mousePos = InputHelper.instance.ScreenToWorldPoint(InputHelper.GetPosition(0));
            mousePos = GameController.GetInBoundsPosition(transform.position, mousePos);
            ppGirl.FacePosition(mousePos);
            actor.StartMoveTo(mousePos, floatSpeed, MoveComplete);
        }
        // Both flags are cleared every firing frame, so input from one frame never carries into
        // the next.
        mouseButtonUp = false;
        swipeOccurred = false;
    }
}

private void HandleSwipeOccurred(SwipeResult swipeResult) {
    if (ppGirl.isSelected() == false || firing == false) {
        return;
    }

    swipeOccurred = true;

    // Dash target is the position plus quickDashDistance times the swipe direction times
    // magnitude/magnitudeFactor, clamped in bounds. For example, distance 2, magnitude 100 and
    // factor 50 give 4 units along the direction.
    Vector3 swipePos = GameController.GetInBoundsPosition(transform.position, ppGirl.transform.position + ppGirl.ppGirlController.quickDashDistance * (swipeResult.worldDirection * (swipeResult.magnitude / ppGirl.ppGirlController.magnitudeFactor)));
    ppGirl.FacePosition(swipePos);
    ppGirl.animationController.Play("fly_side", true);

    GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + sfxClips[Random.Range(0, sfxClips.Length)], GFAudioManager.SFX_GROUP, string.Empty, 1f);
    actor.StartMoveTo(swipePos, dashSpeed, MoveComplete);
}

private void MoveComplete(bool hitStageCollider) {
    // Restores currentAttackLoop after a dash or float, which is the ending clip once
    // WarnEndAttack has run.
    actor.animationController.Play(currentAttackLoop, true);
}

private void WarnEndAttack() {
    // Reusing attackTimer lets ExitBehavior stop whichever phase timer is active.
    attackTimer = TimerManager.StartTimer(attackDuration * 0.25f, EndAttack);
    currentAttackLoop = "chemXAttackEnding";
    actor.animationController.Play(currentAttackLoop, true);
}

private void EndAttack() {
    GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_chemicalx_deactivate", GFAudioManager.SFX_GROUP, string.Empty, 1f);

    // State changes must be unlocked before SwitchToBehavior, or the switch to Idle would be
    // refused by the lock set on entry.
    actor.stateMachine.SetAbleToChangeState(true);
    actor.animationController.Play("idle_action", true);
    actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
}

protected override void ExitBehavior() {
    TimerManager.StopTimer(attackTimer);
    actor.stateMachine.SetAbleToChangeState(true);
    actor.animationController.animator.AnimationComplete -= HandleAnimationComplete;
    SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
    actor.animationController.animator.EnterFrame -= HandleEnterFrame;
}

#endregion
}

/*
 * Puzzle-mode super speed ability: if off cooldown it locks the girl's state changes, plays a
 * transition, dims the screen, gives every other girl the auxiliary speed effect and starts the
 * cooldown. When the transition animation completes she gets SuperSpeed herself, the lock is
 * lifted and she returns to idle.
 */
using UnityEngine;

using DG.Tweening;

public class SuperSpeedSpecialAttack : StateSpecialAbility
{
    private PPGirl ppGirl;

    public SuperSpeedSpecialAttack(PPGirl ppGirl)
    {
        this.ppGirl = ppGirl;
    }

    public override void Enter(params object[] args)
    {
        base.Enter();

        if (!onCooldown)
        {
            // Locked until TransitionAnimationComplete, so nothing interrupts the transition.
            ppGirl.puzzleStateMachine.AbleToChangeState = false;

            //set the button we share activation with
            button = (SpecialAbilityButton)args[0];

            ppGirl.animationController.Play("transition", true);
            ppGirl.animationController.animator.AnimationComplete += TransitionAnimationComplete;

            BlackOverlay.instance.Fade(0.6f, 1.77f, DG.Tweening.Ease.InOutCubic);

            for (int i = 0; i < GameController.instance.ppGirls.Length; i++)
            {
                if (GameController.instance.ppGirls[i] != ppGirl)
                {
                    GameController.instance.ppGirls[i].AddStatusEffect(StatusEffectType.SuperSpeedAux);
                }
            }

            cooldownTurns = Player.instance.GetAdjustedCooldownTurnsForPPGirlAbility(ppGirl.characterName, SpecialAbilityType.SuperSpeed);
            StartCooldown();
        }
        else
        {
            ppGirl.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
    }

    private void TransitionAnimationComplete(AEAnimator obj)
    {
        // Unsubscribes first so the handler runs once per activation.
        ppGirl.animationController.animator.AnimationComplete -= TransitionAnimationComplete;

        ppGirl.AddStatusEffect(StatusEffectType.SuperSpeed);
        ppGirl.puzzleStateMachine.AbleToChangeState = true;
        ppGirl.animationController.Play("idle_puzzle");

        ChangeState(PPGirlAIStateNames.IDLE);
    }

    public override void Exit()
    {
        // Also unsubscribes here in case the state is left before the animation completes;
        // removing a handler that is not attached does nothing.
        ppGirl.animationController.animator.AnimationComplete -= TransitionAnimationComplete;
    }

    public override void Update()
    {
    }

    public override void LateUpdate()
    {
    }
}

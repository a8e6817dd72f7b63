/*
 * Gates the ChemicalX ability: while on cooldown it drops straight to Idle; otherwise it starts a
 * cooldown adjusted for this character and hands off to ChemicalXAttack.
 */
using UnityEngine;

public class ChemicalXSpecialAbility : AIBehaviorSpecialAbility {

protected override void EnterBehavior(params object[] parameters) {
    if (IsOnCooldown) {
        parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
        return;
    }

    // parameters[0] must be a SpecialAbilityButton, or the cast throws.
    abilityButton = (SpecialAbilityButton)parameters[0];
    CooldownDuration = Player.instance.GetAdjustedCooldownTimeForPPGirlAbility(((PPGirl)actor).characterName, SpecialAbilityType.ChemicalX);
    StartCooldown();

    parentStateMachine.SwitchToBehavior(AIBehaviorType.ChemicalXAttack);
}

protected override void ExitBehavior() { }

protected override void UpdateBehavior() { }

protected override void LateUpdateBehavior() { }
}

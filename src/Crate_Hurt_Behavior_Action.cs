/*
 * A crate hurt behavior whose hooks do nothing apart from the base Start.
 */
using UnityEngine;

public class Crate_Hurt_Behavior_Action : AIBehavior {

    protected override void Start() {
        base.Start();
    }

    protected override void EnterBehavior(params object[] parameters) {
    }

    protected override void ExitBehavior() {

    }

    protected override void UpdateBehavior() {

    }

    protected override void LateUpdateBehavior() {

    }
}

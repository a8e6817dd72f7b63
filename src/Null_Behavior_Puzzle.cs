/// <summary>
/// A state with no behaviour: entering, updating and exiting it change nothing.
/// </summary>
public class Null_Behavior_Puzzle : State {

    public Null_Behavior_Puzzle() {
    }

    public override void Enter(params object[] args) {
    }

    public override void Update() {
    }

    public override void LateUpdate() {
    }

    public override void Exit() {
    }
}

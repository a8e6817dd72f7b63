/// <summary>
/// Idle behavior for the white enemy that only picks an idle animation by game mode: the ghost
/// animation in Action, the plain one in Puzzle, and none in any other mode.
/// </summary>
public class IdleBehaviorWhiteEnemy : AIBehavior
{
	public string idleAnimAction = "IdleGhost";

	public string idleAnimPuzzle = "Idle";

	protected override void EnterBehavior(params object[] parameters)
	{
		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			actor.animationController.Play(idleAnimAction);
		}
		else if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			actor.animationController.Play(idleAnimPuzzle);
		}
	}

	protected override void UpdateBehavior()
	{
	}

	protected override void LateUpdateBehavior()
	{
	}

	protected override void ExitBehavior()
	{
	}
}

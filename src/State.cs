/// <summary>
/// One state of a StateMachine (the puzzle-mode machine of every actor). Subclasses are built
/// with the actor they drive, entered with arbitrary arguments, ticked while active, and move on
/// with ChangeState, which asks the machine they were added to.
/// </summary>
public abstract class State
{
	/// <summary>
	/// Set by StateMachine.AddState.
	/// </summary>
	public StateMachine parentStateMachine;

	public abstract void Enter(params object[] args);

	public abstract void Exit();

	public abstract void Update();

	public abstract void LateUpdate();

	/// <summary>
	/// Leaves this state for the named one in the same machine.
	/// </summary>
	protected void ChangeState(string stateName, params object[] args)
	{
		parentStateMachine.ChangeState(stateName, args);
	}
}

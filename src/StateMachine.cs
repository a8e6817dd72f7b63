using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A machine of named States; one is active at a time. Actors build one for Puzzle mode and tick
/// it from their own Update and LateUpdate.
/// </summary>
public class StateMachine
{
	private Dictionary<string, State> states = new Dictionary<string, State>();

	private State _activeState;
	private string _activeStateName;

	/// <summary>
	/// While false, ChangeState is refused; abilities clear it to keep their state until they end.
	/// </summary>
	public bool AbleToChangeState = true;

	public State activeState { get { return _activeState; } }

	public string activeStateName { get { return _activeStateName; } }

	/// <summary>
	/// Adding a name twice replaces the earlier state. The first state added becomes the active one
	/// (without being entered), so activeStateName is never null once a state exists.
	/// </summary>
	public void AddState(string stateName, State state)
	{
		state.parentStateMachine = this;
		states[stateName] = state;

		if (_activeState == null)
		{
			_activeState = state;
			_activeStateName = stateName;
		}
	}

	public void RemoveState(string stateName)
	{
		states.Remove(stateName);
	}

	/// <summary>
	/// Null when no state has that name.
	/// </summary>
	public State GetState(string stateName)
	{
		State state;
		states.TryGetValue(stateName, out state);
		return state;
	}

	/// <summary>
	/// Exits the active state and enters the named one with the given arguments; changing to the
	/// active state exits and enters it again. The new state is made active before its Enter runs,
	/// so a ChangeState from inside Enter wins.
	/// </summary>
	public void ChangeState(string stateName, params object[] args)
	{
		if (!AbleToChangeState)
		{
			return;
		}

		State nextState;
		if (!states.TryGetValue(stateName, out nextState))
		{
			Debug.LogError("State machine has no state named " + stateName);
			return;
		}

		if (_activeState != null)
		{
			_activeState.Exit();
		}

		_activeState = nextState;
		_activeStateName = stateName;

		nextState.Enter(args);
	}

	public void Update()
	{
		if (_activeState != null)
		{
			_activeState.Update();
		}
	}

	public void LateUpdate()
	{
		if (_activeState != null)
		{
			_activeState.LateUpdate();
		}
	}
}

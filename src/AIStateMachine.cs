using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Action-mode brain of an actor: holds the AIBehavior components found on its behavior
/// object and runs one at a time. A switch asks the running behavior whether the new one is a
/// valid transition, disables it and enables the new one with the given parameters. After
/// DisableAllBehavior the last behavior stays current but inactive, so CurrentBehavior is never
/// null once a behavior has run.
/// </summary>
public class AIStateMachine
{
	private List<AIBehavior> behaviors = new List<AIBehavior>();

	private AIBehavior defaultBehavior;
	private AIBehavior currentBehavior;
	private AIBehavior previousBehavior;

	/// <summary>
	/// The actor the behaviors belong to; every switch is written to its behavior timeline.
	/// </summary>
	private Actor owner;

	/// <summary>
	/// While false every switch is refused (frozen, latched, dying or mid-ability actors).
	/// </summary>
	private bool ableToChangeState = true;

	public AIStateMachine(AIBehavior defaultBehavior)
	{
		this.defaultBehavior = defaultBehavior;
		currentBehavior = defaultBehavior;
	}

	#region Properties

	public AIBehavior CurrentBehavior
	{
		get { return currentBehavior; }
	}

	/// <summary>
	/// The current behavior only while it runs; null after it was disabled.
	/// </summary>
	public AIBehavior CurrentActiveBehavior
	{
		get
		{
			if (currentBehavior != null && currentBehavior.isActive)
			{
				return currentBehavior;
			}
			return null;
		}
	}

	/// <summary>
	/// None before any behavior exists.
	/// </summary>
	public AIBehaviorType CurrentBehaviorType
	{
		get
		{
			if (currentBehavior == null)
			{
				return AIBehaviorType.None;
			}
			return currentBehavior.BehaviorType;
		}
	}

	/// <summary>
	/// The behavior that was current before the last switch; None before the first switch.
	/// </summary>
	public AIBehaviorType PreviousBehaviorType
	{
		get
		{
			if (previousBehavior == null)
			{
				return AIBehaviorType.None;
			}
			return previousBehavior.BehaviorType;
		}
	}

	#endregion

	#region Public Functions

	/// <summary>
	/// Takes every AIBehavior component on the given object into this machine.
	/// </summary>
	public void AddBehaviors(GameObject behaviorObject)
	{
		owner = behaviorObject.GetComponentInParent<Actor>();

		foreach (AIBehavior behavior in behaviorObject.GetComponents<AIBehavior>())
		{
			if (!behaviors.Contains(behavior))
			{
				behaviors.Add(behavior);
				behavior.parentStateMachine = this;
			}
		}
	}

	/// <summary>
	/// First behavior of the given type, or null if the actor has none.
	/// </summary>
	public AIBehavior GetBehavior(AIBehaviorType behaviorType)
	{
		foreach (AIBehavior behavior in behaviors)
		{
			if (behavior.BehaviorType == behaviorType)
			{
				return behavior;
			}
		}
		return null;
	}

	public T GetBehavior<T>() where T : AIBehavior
	{
		foreach (AIBehavior behavior in behaviors)
		{
			if (behavior is T)
			{
				return (T)behavior;
			}
		}
		return null;
	}

	public void SetAbleToChangeState(bool ableToChange)
	{
		ableToChangeState = ableToChange;
	}

	/// <summary>
	/// Switches to the behavior of the given type. initializeBehavior restarts the behavior when it
	/// is already the running one; otherwise asking for the running behavior changes nothing.
	/// Returns whether the switch happened.
	/// </summary>
	public bool SwitchToBehavior(AIBehaviorType behaviorType, bool initializeBehavior = false, params object[] parameters)
	{
		return SwitchToBehavior(GetBehavior(behaviorType), initializeBehavior, parameters);
	}

	private bool SwitchToBehavior(AIBehavior newBehavior, bool initializeBehavior, params object[] parameters)
	{
		if (!ableToChangeState || newBehavior == null)
		{
			return false;
		}

		if (currentBehavior != null && currentBehavior.isActive)
		{
			if (newBehavior == currentBehavior && !initializeBehavior)
			{
				return false;
			}

			// Only a running behavior limits where it may go.
			if (!currentBehavior.CanSwitchToBehavior(newBehavior))
			{
				return false;
			}
		}

		if (currentBehavior != null)
		{
			currentBehavior.DisableBehavior();
		}

		previousBehavior = currentBehavior;
		currentBehavior = newBehavior;

		if (owner != null)
		{
			owner.AddToActionBehaviorsTimeline(new KeyValuePair<AIBehavior, float>(newBehavior, Time.time));
		}

		newBehavior.EnableBehavior(parameters);
		return true;
	}

	public bool SwitchToDefaultBehavior()
	{
		return SwitchToBehavior(defaultBehavior, true);
	}

	/// <summary>
	/// Stops every behavior; the current one is kept, inactive.
	/// </summary>
	public void DisableAllBehavior()
	{
		foreach (AIBehavior behavior in behaviors)
		{
			behavior.DisableBehavior();
		}
	}

	#endregion
}

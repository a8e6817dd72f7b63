using UnityEngine;

/// <summary>
/// A heroine down in Action mode: she lies fainted, out of reach of taps, until Revive brings her
/// back to her idle.
/// </summary>
public class Faint_Behavior : AIBehavior
{
	protected override void EnterBehavior(params object[] parameters)
	{
		// Turning the collider off stops taps from selecting her while fainted; Revive turns it
		// back on.
		actor.GetComponent<Collider2D>().enabled = false;
	}

	protected override void ExitBehavior()
	{
	}

	protected override void UpdateBehavior()
	{
	}

	protected override void LateUpdateBehavior()
	{
	}
}

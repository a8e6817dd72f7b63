/*
 * Puts the character into a fainted state: plays the faint animation, flashes it and disables its
 * collider. Revive reverses this and returns the state machine to idle.
 */
using UnityEngine;

public class Faint_Behavior_Puzzle : State
{
	private PPGirl ppGirl;
	private Health health;
	private Collider2D inputColliderToDisable;

	public Faint_Behavior_Puzzle ( PPGirl ppGirl)
	{
		this.ppGirl = ppGirl;
		this.health = ppGirl.GetComponent<Health> ();
		inputColliderToDisable = ppGirl.GetComponent<Collider2D> ();
	}

	public override void Enter( params System.Object[] args )
	{
		ppGirl.animationController.Play ("faint", true);

		// flash on hit
		ppGirl.GetComponent<FlashOnHit>().StartFlash(1, 0.1f, 0.1f, default(Color));

		inputColliderToDisable.enabled = false;
	}

	public override void Exit()
	{
		// intentionally empty
	}

	public override void Update()
	{
		// intentionally empty
	}
	
	public override void LateUpdate()
	{
		// intentionally empty
	}

	/// <summary>
	/// Revives with 1 health, then heals a third of MaxHealth unless a positive amount is passed;
	/// e.g. MaxHealth 9 with no argument heals 3.
	/// </summary>
	public void Revive(float healthToRestore = 0)
	{
		health.Revive (1);
		float percentOfHealthToHeal = health.MaxHealth / 3f;

		if (healthToRestore > 0) {
			percentOfHealthToHeal = healthToRestore;
		}

		health.Heal (percentOfHealthToHeal);

		// Turns the collider back on, since Enter disabled it.
		inputColliderToDisable.enabled = true;
		ppGirl.animationController.Play( "idle_puzzle" );
		ppGirl.puzzleStateMachine.ChangeState (PPGirlAIStateNames.IDLE);
	}
}

/*
 * Plays a random hit animation, then returns to idle once that animation is no longer playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class Hurt_Behavior_Puzzle : State
{
	private PPGirl _ppGirl;
	private List<string> hitAnimations;

	public Hurt_Behavior_Puzzle ( PPGirl ppGirl, params string[] hitAnims )
	{
		_ppGirl = ppGirl;
		hitAnimations = new List<string>(hitAnims);
	}

	public override void Enter( params System.Object[] args )
	{
		if (hitAnimations.Count > 0) {
			// The integer Random.Range picks an index from 0 to Count minus 1.
			_ppGirl.animationController.Play (hitAnimations[Random.Range (0, hitAnimations.Count)]);
		}
	}

	public override void Update()
	{
		// With no hit animations, Contains is false on the first Update, so the state goes
		// straight back to idle.
		if (!hitAnimations.Contains (_ppGirl.animationController.currentClip.name) || !_ppGirl.animationController.animator.isPlaying) {
			_ppGirl.animationController.Play( "idle_puzzle" );
			ChangeState(PPGirlAIStateNames.IDLE);
		}
	}
	
	public override void LateUpdate()
	{
		// intentionally empty
	}

	public override void Exit()
	{
		// intentionally empty
	}
}

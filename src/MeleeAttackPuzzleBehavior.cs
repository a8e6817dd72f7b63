/*
 * Runs one melee attack for an enemy in puzzle mode: Enter starts the Attack clip, and Update
 * polls its frame, dealing damage at frame 25 and returning to IDLE once the clip's last frame is
 * reached.
 */
using System;
using UnityEngine;


public class MeleeAttackPuzzleBehavior : State
{
	private EnemyActor actor;
	private GameGridObject gridObject;

	/// <summary>
	/// A range of 1 covers a 3x3 block of cells centred on the actor, its own cell included.
	/// </summary>
	int tileAttackRange = 1;
	float damage = 1;

	bool waitingToAttack;
	bool waitingToFinishAttack;

	int turnsBeforeAttack = 1;

	public MeleeAttackPuzzleBehavior(EnemyActor actor)
	{
		this.actor = actor;
		this.gridObject = actor.GetComponent<GameGridObject>();
	}

	public override void Enter( params object[] args )
	{
		if (actor != null)
		{
			actor.animationController.Play("Attack");	
		}

		waitingToAttack = true;
	}

	public override void Update()
	{
		// The two flags make the hit land once, and the second branch runs only after the hit.
		if (waitingToAttack && actor.animationController.animator.currentFrame >= 25)
		{
			Attack();
			waitingToAttack = false;
			waitingToFinishAttack = true;
		}
        else if (waitingToFinishAttack && actor.animationController.animator.currentFrame >= actor.animationController.GetClipByName("Attack").animation.lastFrame)
		{
			actor.FinishedAllActions();
			actor.animationController.Play("Idle");
			ChangeState(PPGirlAIStateNames.IDLE);
		}

	}

	void Attack()
	{
		Vector2 center = GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);
		for (int i = (int)center.x - tileAttackRange; i <= (int)center.x + tileAttackRange; i++)
		{
			for (int j = (int)center.y - tileAttackRange; j <= (int)center.y + tileAttackRange; j++)
			{
				// Only objects tagged Player that have a ReactToDamage component take the damage.
				GameGridObject squareInRange = GameGrid.instance.GetObjectAtGridPosition(new Point(i, j));
				if (squareInRange != null)
				{
					if (squareInRange.tag == "Player")
					{
						ReactToDamage reactToDamage = squareInRange.GetComponent<ReactToDamage>();
						if (reactToDamage != null)
						{
							reactToDamage.React(new DamageInfo(damage));
						}
					}
				}
			}
		}
		// Random.Range with ints excludes the upper bound, so the clip suffix is 1 to 4.
		GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_npc_purple_bite" + UnityEngine.Random.Range (1, 5), GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
	}


	public override void Exit()
	{
		waitingToAttack = false;
		actor.FinishedAllActions ();
	}

	public override void LateUpdate()
	{
	}
}

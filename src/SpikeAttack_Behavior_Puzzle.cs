/*
 * Makes an actor strike the adjacent cell in a Point direction passed in args[0]. Enter plays
 * Attack with IdlePuzzle queued after it, listens for animation frames and starts a timer as long
 * as the Attack clip that switches to IDLE. On frame 4 the handler looks up the object next to the
 * actor, filters it by tag and state, and applies damage. Exit removes the frame handler and stops
 * the timer.
 */
using UnityEngine;

public class SpikeAttack_Behavior_Puzzle : State 
{
	private Actor actor;
	private DamageInfo damageInfo;

	private Timer finishAttackTimer;

	/// <summary>
	/// Which one is used depends on the target: ppgSpikeDamage for Player, enemySpikeDamage for
	/// everything else.
	/// </summary>
	private float ppgSpikeDamage, enemySpikeDamage;

	private Point attackDirection;

	public SpikeAttack_Behavior_Puzzle(Actor actor, float ppgSpikeDamage, float enemySpikeDamage)
	{
		this.actor = actor;
		damageInfo = new DamageInfo();
		damageInfo.attacker = actor.gameObject;
		this.ppgSpikeDamage = ppgSpikeDamage;
		this.enemySpikeDamage = enemySpikeDamage;
		attackDirection = new Point();
	}

	public override void Enter(params object[] args)
	{
		attackDirection = (Point)args[0];
		actor.animationController.Play("Attack", true);
		actor.animationController.AddToQueue("IdlePuzzle");
		actor.animationController.animator.EnterFrame += HandleAttackEnterFrame;

		// The timer lasts exactly as long as the Attack clip, so IDLE follows the attack even
		// though the frame handler does not end the state.
		finishAttackTimer = TimerManager.StartTimer(actor.animationController.GetClipByName("Attack").animation.duration, () => {
			ChangeState(PPGirlAIStateNames.IDLE);
		});

	}

	private void HandleAttackEnterFrame (int currentFrame)
	{
		// Only frame 4 itself triggers the hit. The handler unsubscribes so the hit happens once.
		if(currentFrame == 4)
		{
			actor.animationController.animator.EnterFrame -= HandleAttackEnterFrame;


			// The cell is worked out from the actor's current world position, not from stored grid
			// data.
			Point gridPosition = GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);
			GameGridObject attackedObj = GameGrid.instance.GetObjectAtGridPosition(gridPosition + attackDirection);

			if(attackedObj != null)
			{
				// && binds tighter than ||, so this reads: Player, or Enemy not in the SPAWN
				// state, or Attackable.
				if(attackedObj.tag == "Player" || (attackedObj.tag == "Enemy" && attackedObj.GetComponent<EnemyActor>().puzzleStateMachine.activeStateName!=PPGirlAIStateNames.SPAWN || attackedObj.tag == "Attackable"))
				{
					// The actor never hits itself, even if it somehow finds itself in the
					// looked-up cell.
					if(attackedObj.gameObject != actor.gameObject)
					{
						GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_black_attack", GFAudioManager.SFX_GROUP);

						damageInfo.damage = attackedObj.tag == "Player"? ppgSpikeDamage: enemySpikeDamage;

						if(attackedObj.tag == "Enemy")
						{
							EnemyActor enemyActor = attackedObj.GetComponent<EnemyActor>();
							if(enemyActor != null)
							{
								// Black enemies return here after the attack sound has played, so
								// they hear the strike but take no damage.
								if(enemyActor is EnemyBlackActor)
								{
									return;
								}
							}
						}

						// ReactToDamage is preferred. Health only takes the damage directly when
						// that component is missing.
						ReactToDamage reactToDamage = attackedObj.GetComponent<ReactToDamage>();
						
						if(reactToDamage != null)
						{
							reactToDamage.React(damageInfo);
						}
						else
						{
							Health h = attackedObj.GetComponent<Health>();
							if(h != null)
							{
								h.TakeDamage(damageInfo);
							}
						}
					}
				}
			}
		}
	}

	public override void Exit()
	{
		// Unsubscribes in case the state is left before frame 4 is reached.
		actor.animationController.animator.EnterFrame -= HandleAttackEnterFrame;

		TimerManager.StopTimer(finishAttackTimer, false);
	}

	#region implemented abstract members of State

	public override void Update ()
	{
	}

	public override void LateUpdate ()
	{
	}

	#endregion
}

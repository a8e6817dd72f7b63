/*
 * Plays a hit reaction for a PPGirl and, once it ends, picks the next behavior. If she was idle or
 * attacking and the attacker is a living, active enemy with an active TargetRange child, she
 * charges that enemy; otherwise she returns to Idle. The wait runs in a coroutine that
 * ExitBehavior cancels, so leaving the state early skips the follow-up switch.
 */
using UnityEngine;
using System.Collections;

public class Hurt_BehaviorPPG : AIBehavior 
{
	////////////////////////////////////////////////////////////////////////
	// 	MEMBER VARS
	////////////////////////////////////////////////////////////////////////	
	public string[] hitAnimations;
	
	private PPGirl _ppGirl;
	
	////////////////////////////////////////////////////////////////////////
	// 	FUNCTIONS
	////////////////////////////////////////////////////////////////////////	
	//	INHERITED Functions
	protected override void Start()
	{
		base.Start();
		
		_ppGirl = (PPGirl)actor;
	}
	protected override void EnterBehavior(params object[] parameters)
	{
		// Picks a random clip; an empty array, or an empty or null entry, falls back to a fixed
		// 0.75 second wait.
		string hitClip = hitAnimations.Length > 0 ? hitAnimations[Random.Range(0, hitAnimations.Length)] : string.Empty;
		
		if(!string.IsNullOrEmpty(hitClip))
		{
			actor.animationController.Play(hitClip);

			// parameters[0] must be a DamageInfo, and the wait matches the chosen clip's length.
			StartCoroutine(HurtDelay(actor.animationController.GetClipByName(hitClip).animation.duration, (DamageInfo)parameters[0]));
		}
		else
		{
			StartCoroutine(HurtDelay(0.75f, (DamageInfo)parameters[0]));
		}
	}
	
	private IEnumerator HurtDelay(float delay, DamageInfo damageInfo)
	{
		yield return new WaitForSeconds(delay);
		
		if(damageInfo.attacker != null)
		{
			//	Check for behaviors we want to switch to after hitting the Hurt_Behavior
			if(_ppGirl.stateMachine.PreviousBehaviorType == AIBehaviorType.Idle || _ppGirl.stateMachine.PreviousBehaviorType == AIBehaviorType.Attack)
			{
				EnemyActor enemyActor = damageInfo.attacker.GetComponent<EnemyActor>();
				
				if(enemyActor != null && !enemyActor.isDead && enemyActor.gameObject.activeInHierarchy)
				{
					foreach(Transform child in enemyActor.transform)
					{
						if(child.tag.Equals("TargetRange") && child.gameObject.activeInHierarchy)
						{
							_ppGirl.stateMachine.DisableAllBehavior();
							
							object[] parms = new object[]{enemyActor.transform, string.Empty, true};
							
							// Velocity is cleared before the charge starts so leftover motion does
							// not carry into it.
							_ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
							_ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Charge, true, parms);
							yield break;
						}
					}
				}
			}
		}
		
		// NOTE: Hack to make sure idle_action correctly plays after player hit.
		_ppGirl.animationController.AddToQueue("idle_action");
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}
	protected override void ExitBehavior()
	{
		StopAllCoroutines();
	}	
	protected override void UpdateBehavior()
	{
	}
	protected override void LateUpdateBehavior()
	{
	}
}

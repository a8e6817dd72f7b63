/*
 * Moves a PPGirl next to an enemy and uppercuts it. EnterBehavior takes an EnemyActor, then
 * MoveSequence steps the girl each frame toward a point 50 units above or below the enemy, on the
 * girl's side. On arrival AttackSequence plays the uppercut, sends a zero-damage hit, waits one
 * second and switches to Attack on the same target, or to Idle if the target is gone.
 */
using UnityEngine;
using System.Collections;

public class Counter_Behavior : AIBehavior
{
	PPGirl _ppGirl;
	Transform targetTransform;
	bool isFlying;

	protected override void Start()
	{
		base.Start();
		_ppGirl = (PPGirl)actor;
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		Debug.Log("Count Enter");

		targetTransform = ((EnemyActor)parameters[0]).transform;
	
		

		// The fly animation is played only if the target is at least ten frames of movement away.
		// For example, moveSpeed 300 at 1/60 s frames gives 50 units.
		var tenFramesDistance = _ppGirl.ppGirlController.moveSpeed * Time.deltaTime*10f;
		if (Vector3.Distance (_ppGirl.transform.position , targetTransform.position)>=tenFramesDistance) {
			_ppGirl.animationController.Play("fly_side");
			Debug.Log("Playing flying animation");
			isFlying = true;
		}

		StartCoroutine(MoveSequence());
	}

	protected override void ExitBehavior()
	{
		Debug.Log("Count Exit");

		targetTransform = null; 
		isFlying = false;
	}

	IEnumerator MoveSequence()
	{
		while(true)
		{
			var targetPosition = targetTransform.position;
		
			// If the target is level with or above the girl, she aims 50 below it; otherwise 50
			// above, so she stops on her own side.
			if (targetPosition.y >= _ppGirl.transform.position.y)
			{
				targetPosition.y -= 50;
			}
			else
			{
				targetPosition.y += 50;
			}
		
			var direction = (targetPosition - _ppGirl.transform.position).normalized;
			var distance = _ppGirl.ppGirlController.moveSpeed * Time.deltaTime;

			_ppGirl.FacePosition(targetPosition);

			// If this frame's step would reach or pass the goal, she snaps to it and turns toward
			// the enemy itself, not the offset point.
			if (distance >= Vector3.Distance(_ppGirl.transform.position , targetPosition))
			{
				_ppGirl.transform.position = targetPosition;
				
				_ppGirl.FacePosition(targetTransform.position);
				
				if(isFlying)
				{
					_ppGirl.animationController.Play("stop_action");
				}
				break;
			}
			
			_ppGirl.transform.position += direction * distance;
			
			yield return null;
		}
		
		Debug.Log("Counter Move FINISHED");
		StartCoroutine(AttackSequence());
	}
	
	IEnumerator AttackSequence()
	{
		_ppGirl.animationController.Play("uppercut");
		
		var enemyHealth = targetTransform.GetComponent<Health>();
		if (enemyHealth != null)
		{
			enemyHealth.TakeDamage(new DamageInfo(0, _ppGirl.gameObject, DamageType.None));
		}
		
		yield return new WaitForSeconds(1.0f);

		// ExitBehavior sets targetTransform to null, and Unity's null check is also true for a
		// destroyed object. Either case during the one-second wait sends the girl to Idle instead
		// of Attack.
		if (targetTransform != null)
		{
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, targetTransform);
		}
		else
		{
			_ppGirl.animationController.Play("idle_action");
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}
	}
	
	#region update and lateupdate

	protected override void UpdateBehavior()
	{
	}

	protected override void LateUpdateBehavior()
	{
	}
	#endregion
}

using UnityEngine;

/// <summary>
/// The pursue behavior makes the ppg character chase after the enemy. Think catchup. 
/// This behavior is a little trickier since we can't rely on collision path detection
/// since we add collisions to most objects. Pursue only moves the pp-girl forward when 
/// a user's finger is on the screen. The ppgirl will move slower when not chasing an 
/// enemy.
/// </summary>
public class Chasing_Behavior : AIBehavior {

	#region MEMBERS
	PPGirl _ppGirl;

	Transform _target;
	
	float minDistance = 0.5f;
	#endregion
	
	/////////////////////////////// INITIALIZATION ///////////////////////////////
	protected override void Start()
	{
		base.Start();
		
		_ppGirl = actor as PPGirl;
	}
	
	protected override void EnterBehavior(params object[] parameters)
	{
		// parameters[0] is the target; a null target sends the girl to idle on the next update.
		_target = parameters[0] as Transform;
	}
	
	/////////////////////////////// UPDATE  ///////////////////////////////

	protected override void UpdateBehavior() {
		
		if (_target == null || !_target.gameObject.activeInHierarchy) //put this behavior to idle
		{
			_ppGirl.animationController.Play( "idle_action" );

			parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );
			return ;	
		}
		
		Actor targetActor = _target.GetComponent<Actor>();
		if( targetActor != null)
		{
			// make sure the target is not moving, as long as it is make the pp girl charge towards the target
			if (targetActor.stateMachine.CurrentBehaviorType == AIBehaviorType.MoveToTarget || targetActor.stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
				return ;	
		}
		
		Vector3 targetPos = _ppGirl.transform.position; 
		
		// set target to same x as end position
		targetPos.x = _target.position.x ;
		
		
		// Vertical-only direction, as in Charge_Behavior, placing the girl 50 units above or below
		// the target.
		Vector3 dir = (targetPos - _target.position).normalized;


		Vector3 position = _target.position + _ppGirl.ppGirlController.CorrectTargetDirection(_target, dir) * 50;

		_ppGirl.FacePosition( position );
		
		
		dir = (position - _ppGirl.transform.position).normalized;
        float dist = _ppGirl.ppGirlController.moveSpeed * Time.deltaTime;
		
		// Snaps to the goal when this frame's step would overshoot, e.g. speed 200 at 0.02s gives
		// a 4-unit step.
		if (Vector3.Distance(_ppGirl.transform.position, position) <= dist)
		{
			_ppGirl.transform.position = position;
		}
		else
		{		
			_ppGirl.transform.position += dir * dist;
		}



        // Only non-selected girls attack automatically on arrival; the selected girl just keeps
        // position.
        if (Vector3.Distance(_ppGirl.transform.position, position) <= minDistance && !_ppGirl.isSelected()) 
        {
			EnemyActor enemyActor = _target.gameObject.GetComponent<EnemyActor>();
			if (enemyActor != null && enemyActor.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn) {
				parentStateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, _target);
			}
			else {
				parentStateMachine.SwitchToBehavior( AIBehaviorType.Attack, true, _target );
			}
        }
	}
	
	protected override void LateUpdateBehavior() { }
	
	protected override void ExitBehavior() {
		_target = null;
	}
}

using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Charge moves the ppg one body length towards an enemy. The charge uses raycheck to 
/// make sure nothing is in the way. This uses PhysicsMove, which uses rigid body forces
/// and can be used to move the object across the board in the air too. Once the dash is
/// done the dash invokes the EnterState concept immedietly. This allows us to keep all
/// the states encapsulted in one behavior (Charge)
/// </summary>
/// 
public class Charge_Behavior : AIBehavior {
	
	#region MEMBERS
	PPGirl _ppGirl;

	Transform _target;
	EnemyActor _targetEnemyActor;
	bool _attackStarted;
	
	bool chargeAttack;
	public bool throwAttack;


	Vector3 targetPosition;
	
	bool isAutoChargeAttack;
	bool isSwipeCharge;			// a flag to skip the super combo update - we don't want to double check these when swiping
	
	string[] sfxClips = new string[] {"sfx_char_zip1", "sfx_char_zip2", "sfx_char_zip3", "sfx_char_zip4", "sfx_char_zip5", "sfx_char_zip6", "sfx_char_zip7"};
	
	GameObject counterFX = null;
	bool exitedToAttackState;
	
	Collider2D[] hits = new Collider2D[4];		//When doing overlap test, we need to more colliders than there can actually be to meet our test...

	#endregion
	
	/////////////////////////////// INITIALIZATION ///////////////////////////////
	
	protected override void Start()
	{
		base.Start();
		
		_ppGirl = actor as PPGirl;
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		chargeAttack = false;
		throwAttack = false;
		exitedToAttackState = false;

		// parameters[0] must be a non-null Transform; _target is dereferenced below without a
		// check.
		_target = parameters[0] as Transform;
		_targetEnemyActor = (_target != null) ? _target.GetComponent<EnemyActor>() : null;

		// Stop distance from the target: 50 normally, 65 for giants, 40 for a throw attack.
		float distFromTarget = 50;

		var enemy = _target.GetComponent<GiantEnemyActor>();
		if (enemy != null) {
			distFromTarget = 65;
		}

		_ppGirl.dashTrailObj.SetActive(true);

		// Optional parameters: [1] attack kind string, [2] auto-charge flag, [3] swipe flag;
		// missing ones default to false.
		if (parameters.Length > 1) {
			if ((string)parameters[1] == "chargeAttack") {
				chargeAttack = true;
			}
			else if ((string)parameters[1] == "throwAttack") {
				
				distFromTarget = 40;
				throwAttack = true;

				counterFX = ObjectPool.GetObjectFromResource("Prefabs/FX/CounterFX", Vector3.zero, true);
				
				// Parented briefly only to place the effect 25.5 units above the target in its
				// local space, then detached so it does not follow the target.
				counterFX.transform.parent = _target;
				counterFX.transform.localPosition = new Vector3(0, 25.5f, 0);
				counterFX.transform.localRotation = Quaternion.Euler(0, 0, 0);
				counterFX.transform.parent = null;
			}
		}
		
		_ppGirl.PreviousChargeWasAutoCharge = isAutoChargeAttack = false;

		if (parameters.Length > 2) {
			_ppGirl.PreviousChargeWasAutoCharge = isAutoChargeAttack = (bool)parameters[2];
		}
		
		isSwipeCharge = false;
		if (parameters.Length > 3) {
			isSwipeCharge = (bool)parameters[3];
		}

		// make ppg ignore collisions with other ppgirls		
		_ppGirl.IgnoreAllOtherPPGirls( true );
		
		Vector3 targetPos = _ppGirl.transform.position; 
		
		// set target to same x as end position
		targetPos.x = _target.position.x ;
		
		
		// Both points share x, so dir is purely vertical: the girl ends above or below the target
		// on her own side.
		Vector3 dir = (targetPos - _target.position).normalized;
	
	
		// head towards target
		Vector3 eventualTargetPos = dir * distFromTarget; 
		eventualTargetPos = _ppGirl.ppGirlController.CorrectTargetDirection( _target, eventualTargetPos ); 
		

		// prevent the ppg from charging through invisible walls
		float screenDetectingDistance = enemy == null ? 35 : 45;
		
		// A girl that is not selected is pushed to the side away from the other non-selected girl,
		// e.g. 35 units left if the other is to her right.
		if( !_ppGirl.isSelected() )
			eventualTargetPos.x = screenDetectingDistance * ( _ppGirl.ppGirlController.OtherNonSelectedGirlPos().x > _ppGirl.transform.position.x ? -1 : 1 );
		
		Action<bool> callback = ReachedTarget;

		targetPosition = _target.position + eventualTargetPos;
				
		// A super combo takes over the charge only for the selected girl on a non-white enemy and
		// never for auto charges.
		if (actor.HasStatusEffect(StatusEffectType.SuperComboAttack) 
		    	&& _ppGirl.isSelected()
		   		&& _target != null
		   		&& _targetEnemyActor != null
				&& !isAutoChargeAttack
				&& _targetEnemyActor.enemyType != EnemyType.White)
		{
			_ppGirl.FacePosition(_target.position);				
			actor.GetStatusEffect<SuperComboAttackEffect>().ChargeStarted(_target, targetPosition, _ppGirl.ppGirlController.moveSpeed);	
		}
	
		// play zip anim if it's going to be far
		if (Vector3.Distance(_ppGirl.transform.position, targetPosition) > 30)
		{
			_ppGirl.animationController.Play("fly_side", true);
			
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + sfxClips[UnityEngine.Random.Range(0,sfxClips.Length)], GFAudioManager.SFX_GROUP, string.Empty, 1);
		}
		
		
		_ppGirl.FacePosition(_target.position);
		StartCoroutine(StartMoveTo(targetPosition, callback));
		
		enterTime = Time.time;
	}
	
	/////////////////////////////// UPDATE ///////////////////////////////

	IEnumerator StartMoveTo(Vector3 targetPosition, Action<bool> callback)
	{
		// Auto charges abort before moving if the target stands on active spikes or electricity,
		// so the girl does not dash into a hazard.
		if (_target != null && isAutoChargeAttack) {
			Vector3 targetPos = _target.position;

			//Clear the hits array
			for (int i = 0;i < hits.Length;i++)
			{
				hits[i] = null;
			}

			CircleCollider2D circleCollider = _target.GetComponent<CircleCollider2D>();
			if (circleCollider != null) { 
				Physics2D.OverlapAreaNonAlloc(circleCollider.bounds.min, circleCollider.bounds.max, hits, LayerMask.GetMask("Default"));

				for (int i = 0;i < hits.Length;i++)
				{
					if (hits[i] != null && hits[i].gameObject.tag == "TileEffector")
					{
						var spikeTile = hits[i].gameObject.GetComponent<SpikeTile>();
						if (spikeTile != null && spikeTile.SpikesActive && !_ppGirl.isDead)
						{	
							_ppGirl.animationController.AddToQueue("idle_action");
							parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);

							yield break;
						}
					}
				}
			}


			if (_targetEnemyActor != null && _targetEnemyActor.touchingElectricity && !_ppGirl.isDead) {
				_ppGirl.animationController.AddToQueue("idle_action");
				parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);

				yield break;
			}
		}
		
		//If we're auto attacking while an enemy is spawning, the PPG will dash first and associate itself to the pp girl even if the enemy vanishes in a puff of smoke - the first frame is used to store the physics info into the ppgirl
		//so that the push backs work - WITHOUT this first frame the pushback events will try to run into a null reference issue...
		yield return new WaitForEndOfFrame();							// wait one frame to make sure all Distributed force perisits in fixed update (Physics2D.IgnoreLayerCollision causes one cycle to be skipped)
		
		if( transform.parent.gameObject.GetComponent<PhysicsMove>() == null )
			transform.parent.gameObject.AddComponent<PhysicsMove>();

#region Pathfinding
		bool usePathing = false;
		bool makeTrigger = false;
		bool useAcceleration = true;
		Vector2 direction = new Vector2(targetPosition.x - transform.position.x, targetPosition.y - transform.position.y);
		direction = direction.normalized;

		Vector3 clampedPosition = GameGrid.instance.ClampPositionInGrid(targetPosition);
	
		RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, Vector3.Distance(transform.position, clampedPosition), LayerMask.GetMask("StageCollider"));
		var startingOutsideGrid = !GameGrid.instance.IsWorldPositionInBounds(transform.position);

		// A stage collider between here and the clamped destination switches to pathing as a
		// trigger without acceleration; starting outside the grid skips this.
		if (hit.collider != null && !startingOutsideGrid) {
			//We're likely going through an exclusion zone if we;'re here
			usePathing = true;
			makeTrigger = true;
			useAcceleration = !usePathing;
		}
#endregion

		transform.parent.gameObject.GetComponent<PhysicsMove>().MoveToPosition(targetPosition, _ppGirl.ppGirlController.moveSpeed, callback, usePathing, makeTrigger, false, useAcceleration, false);
		
		_ppGirl.CreateTempCircleColliderAtPos( targetPosition );
	}
	
	/// <summary>
	/// Callback from PhysicsMove; hitStageCollider is true when the dash ended on a wall.
	/// </summary>
	void ReachedTarget(bool hitStageCollider)
	{
		_ppGirl.StopPhysicsMove();
		
		if (actor.HasStatusEffect(StatusEffectType.SuperComboAttack) && _ppGirl.isSelected() && hitStageCollider)		// cancel on wall hit if we've got a super
		{
			actor.GetStatusEffect<SuperComboAttackEffect>().ChargeCancelled();
			_ppGirl.animationController.Play("stop_action");
			
			
			_ppGirl.animationController.AddToQueue("idle_action");	

			parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );	
			
			// Each exit path re-enables collisions with the other girls, which were ignored on
			// entry.
			_ppGirl.StartCoroutine("DelayRenableOtherPPGirlCollisions");

			return;		
		}

		// bounce super combo off wall
		else if (actor.HasStatusEffect(StatusEffectType.SuperComboAttack) 
		         	&& !actor.GetStatusEffect<SuperComboAttackEffect>().isChargeFinished
		        		&& _ppGirl.isSelected()
		         			&& !hitStageCollider 
		            			&& !isAutoChargeAttack)
		{
						
			if (_target != null && _targetEnemyActor != null)
			{
				ExitToSuperComboAttack();
			}
			else
			{
				{
					if (_target != null)
					{
						exitedToAttackState = true;
						
						// Target without an EnemyActor falls back to a normal attack.
						parentStateMachine.SwitchToBehavior( AIBehaviorType.Attack, true, _target, null, 0, isAutoChargeAttack, isSwipeCharge);
						return;
					}
					
				}
				
				actor.GetStatusEffect<SuperComboAttackEffect>().ChargeCancelled();
				_ppGirl.animationController.Play("stop_action");
				_ppGirl.animationController.AddToQueue("idle_action");
				parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );
				
				_ppGirl.StartCoroutine("DelayRenableOtherPPGirlCollisions");
				
				return;
			}
		}

		else if (_target != null && !actor.HasStatusEffect(StatusEffectType.SuperComboAttack))
		{
			_ppGirl.FacePosition(_target.position);
			// default attack
			if (_target.GetComponent<Actor>().stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn
				&& _target.gameObject.activeInHierarchy)
			{
				//Pick a type of target, however, these are not to be carried over into the ThrowAttack behavior if the hit target changes
				if (GameSettings.instance.dashingDizzyTargetsEntersThrow) {
					if (_ppGirl.isSelected() && _target.GetComponent<Actor>().stateMachine.CurrentBehaviorType == AIBehaviorType.Dizzy) {
						throwAttack = true;
					}
				}
				
				if (!throwAttack)
				{
					exitedToAttackState = true;

					parentStateMachine.SwitchToBehavior( AIBehaviorType.Attack, true, _target, null, 0, isAutoChargeAttack, isSwipeCharge);
					return;
				}
				else
				{					
					// check if another PP is or has activated a super ability
					// also check if state is super combo
					if (!hitStageCollider)
					{
						bool superComboIsActive = false;
						for (int i = 0; i < GameController.instance.ppGirls.Length ; i++ ) 
						{
							if (GameController.instance.ppGirls[i].HasStatusEffect(StatusEffectType.SuperComboAttack))
							{
								if (GameController.instance.ppGirls[i].GetStatusEffect<SuperComboAttackEffect>().InSuperComboMode || GameController.instance.ppGirls[i].stateMachine.CurrentBehaviorType == AIBehaviorType.SuperComboAttack )
								{
									superComboIsActive = true;
								}
							}
						}
						
						// auto attack instead
						if (superComboIsActive)
						{	
							exitedToAttackState = false;

							parentStateMachine.SwitchToBehavior( AIBehaviorType.Attack, true, _target, null, 0, isAutoChargeAttack, isSwipeCharge);
							return;
						}
						else
						{
														
							exitedToAttackState = true;

							parentStateMachine.SwitchToBehavior( AIBehaviorType.ThrowAttack, true, _target, counterFX);
							return;
						}
					}
				}
			}
		}
		
		// Reached when no handoff returned; a pending super combo still gets control before the
		// idle fallback.
		if (actor.HasStatusEffect(StatusEffectType.SuperComboAttack))
		{
			ExitToSuperComboAttack();
			return;
		}
		
		_ppGirl.animationController.Play("stop_action", true);
		
		
		_ppGirl.animationController.AddToQueue("idle_action");	
		parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );	
		
		_ppGirl.StartCoroutine("DelayRenableOtherPPGirlCollisions");
	}
	
	void ExitToSuperComboAttack()
	{
		// Guard so the handoff runs once even if Update and ReachedTarget both call it.
		if (parentStateMachine.CurrentBehaviorType != AIBehaviorType.SuperComboAttack)
		{
			// if it's a spawning enemy, finish spawning to correct behavior if still spawning
			if (_target != null && _targetEnemyActor != null && _targetEnemyActor.stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
			{
				((SpawnBehavior)_targetEnemyActor.stateMachine.GetBehavior(AIBehaviorType.Spawn)).FinishSpawning();
			}
			
			
			
			exitedToAttackState = true;
			
			actor.GetStatusEffect<SuperComboAttackEffect>().ChargeFinished();			// pass control to SuperCombo if we arrived at a position because we've got an active super
			parentStateMachine.SwitchToBehavior( AIBehaviorType.SuperComboAttack, true, _target, targetPosition );
		}		
	}

	/////////////////////////////// UPDATE ///////////////////////////////

	protected override void UpdateBehavior() {

		//If the PPGirl moved directly into an enemy being countered, exit out of the charge immediately
		//Since we can start a counter right after entering, this may need to be done at the latest point (start of update)
		if (!throwAttack && 
			_targetEnemyActor != null && 
			_targetEnemyActor.BeingCountered) {

			if (actor.HasStatusEffect(StatusEffectType.SuperComboAttack))
			{
				actor.GetStatusEffect<SuperComboAttackEffect>().ChargeCancelled();		
			}

			Debug.Log("_targetEnemyActor.BeingCountered " + _targetEnemyActor.BeingCountered);
			_ppGirl.animationController.Play("idle_action", true);

			parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );
			return;
		}
		
		//if sp, check player position and target position. If within 25, go to sp behavior. Will give a little lead for moving targets.
		if ( _ppGirl.HasStatusEffect(StatusEffectType.SuperComboAttack) && !isAutoChargeAttack
		    && _ppGirl.GetStatusEffect<SuperComboAttackEffect>().InSuperComboMode && !_ppGirl.GetStatusEffect<SuperComboAttackEffect>().isChargeFinished
		    && Vector3.Distance(targetPosition, actor.transform.position) < 25 
		    && _targetEnemyActor != null
		    && _targetEnemyActor.enemyType != EnemyType.White
			&& !_targetEnemyActor.isDead)
		{
			ExitToSuperComboAttack();
		}
	}
	
	protected override void LateUpdateBehavior() { }
	
	protected override void ExitBehavior() {
		// Stops StartMoveTo so a pending move cannot begin after leaving.
		StopAllCoroutines();
		
		if (throwAttack && _targetEnemyActor != null) {
			_targetEnemyActor.BeingCountered = false;
		}

		_target = null;
		_attackStarted = false;
		
		_ppGirl.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero; //in case it stops mid dash
		

		_ppGirl.StartCoroutine("DelayRenableOtherPPGirlCollisions");
		
		
		// counterFX is pooled here only when no attack state took it over; passing it on makes
		// that state its owner.
		if (exitedToAttackState == false && counterFX != null) {
			ObjectPool.PoolObject(counterFX);
		}

		counterFX = null;
	}
}

/*
 * Moves a PPGirl to a destination as a dash, a slower float, or a jello death dash that damages
 * what it passes. EnterBehavior reads the destination and mode, picks speed and animation, turns
 * off collisions with the other girls, and starts a coroutine that hands the move to a PhysicsMove
 * on the parent. On arrival, ReachedTarget raises OnReachedTarget and returns to Idle. During a
 * death dash, UpdateBehavior deals damage each frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Moving_Behavior : AIBehavior 
{
	////////////////////////////////////////////////////////////////////////
	// 	MEMBER VARS
	////////////////////////////////////////////////////////////////////////
	public DamageInfo jelloDeathDashDamageInfo;
	public float floatSpeed = 495f;
	public float jelloDeathDashMoveSpeed = 2000f;
	public float jelloDeathDashDamageRadius = 30f;
	
	private PPGirl _ppGirl;
	private Vector3 _destination;
	private Vector3 _direction;
	private bool floatMoving;
	private bool deathDash;
	private float moveSpeed;
	
	/// <summary>
	/// Colliders already damaged in the current death dash.
	/// </summary>
	private List<Collider2D> previousHits = new List<Collider2D>();
	private string[] sfxClips = {"sfx_char_zip1", "sfx_char_zip2", "sfx_char_zip3", "sfx_char_zip4", "sfx_char_zip5", "sfx_char_zip6","sfx_char_zip7"};

	public event System.Action OnReachedTarget;

	////////////////////////////////////////////////////////////////////////
	// 	FUNCTIONS
	////////////////////////////////////////////////////////////////////////	
	//	INHERITED Functions
	protected override void Start()
	{
		base.Start();
		
		_ppGirl = actor as PPGirl;
	}	
	protected override void EnterBehavior(params object[] parameters)
	{
		//	_destination = first parameter
		_destination = (Vector3)parameters[0];
		_direction = (_destination - _ppGirl.transform.position).normalized;
		moveSpeed = _ppGirl.ppGirlController.moveSpeed;
		
		_ppGirl.dashTrailObj.SetActive(true);

		//	float check
		floatMoving = false;
		
		// parameters[1], if present, must be a string; "float" selects the floating move.
		if(parameters.Length > 1 && (string)parameters[1] == "float")
		{
			floatMoving = true;
		}
		
		//	jelloDeathDash check
		deathDash = false;
		
		if(parameters.Length > 2)
		{
			// parameters[2], if present, must be a bool that turns on the death dash.
			deathDash = (bool)parameters[2];
		}
		
		if(moveSpeed > 0)
		{
			_ppGirl.FacePosition(_destination);
			
			if(_ppGirl.animationController != null)
			{
				if(!floatMoving)
				{
					_ppGirl.animationController.Play("fly_side", true);
					
					GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + sfxClips[UnityEngine.Random.Range(0, sfxClips.Length)], GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
					
					if(deathDash)
					{
						// Cleared per dash; hits are recorded in this list when dealing damage.
						previousHits.Clear();
						
						moveSpeed = jelloDeathDashMoveSpeed;
					}
				}
				else
				{
					_ppGirl.animationController.Play("float_intro", true);
					_ppGirl.animationController.AddToQueue("float");
					
					// Float speed scales with the controller's MoveSpeedScale; for example, 495 at
					// scale 2 gives 990. A death dash instead ignores the controller and uses
					// jelloDeathDashMoveSpeed.
					moveSpeed = floatSpeed * _ppGirl.ppGirlController.MoveSpeedScale;
					
					_ppGirl.dashTrailObj.SetActive(false);
				}
			}
		}
		else
		{
			// A zero or negative controller speed means no move: stop, queue idle and switch to
			// Idle.
			_ppGirl.animationController.Play("stop_action");
			_ppGirl.animationController.AddToQueue("idle_action");	
			
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}
		
		// Collisions with the other girls stay off until ExitBehavior starts their re-enable on
		// the PPGirl.
		_ppGirl.IgnoreAllOtherPPGirls(true);
		
		StartCoroutine(StartMoveTo(_destination));
		
		enterTime = Time.time;
	}

	private IEnumerator StartMoveTo(Vector3 targetPosition)
	{
		yield return new WaitForEndOfFrame();
		
		// A PhysicsMove is added to the parent on first use and reused afterwards.
		if(transform.parent.transform.gameObject.GetComponent<PhysicsMove>() == null)
		{
			transform.parent.transform.gameObject.AddComponent<PhysicsMove>();
		}

		bool usePathing = false;
		bool makeTrigger = false;
		bool useAcceleration = true;

		Vector2 direction = new Vector2(targetPosition.x - transform.position.x, targetPosition.y - transform.position.y);
		direction = direction.normalized;
		
		Vector3 clampedPosition = GameGrid.instance.ClampPositionInGrid(targetPosition);

		// Casts toward the target clamped into the grid, against the StageCollider layer only.
		RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, Vector3.Distance(transform.position, clampedPosition), LayerMask.GetMask(new string[] {"StageCollider"}));

		bool startingOutsideGrid = !GameGrid.instance.IsWorldPositionInBounds(transform.position);

		// If a stage collider blocks that line and the girl starts inside the grid, the move uses
		// pathing as a trigger and without acceleration; otherwise it goes straight with
		// acceleration.
		if(hit.collider != null && !startingOutsideGrid)
		{
			usePathing = true;
			makeTrigger = true;
			useAcceleration = !usePathing;
		}

		transform.parent.transform.gameObject.GetComponent<PhysicsMove>().MoveToPosition(targetPosition, moveSpeed, ReachedTarget, usePathing, makeTrigger, false, useAcceleration);

		_ppGirl.CreateTempCircleColliderAtPos(targetPosition);
	}
	protected override void UpdateBehavior()
	{
		//	jelloDeathDash
		if(!floatMoving && deathDash)
		{
			// Checked every frame, but each target inside the radius is damaged only once per
			// dash.
			Collider2D[] hitSomeEnemies = Physics2D.OverlapCircleAll(_ppGirl.transform.position, jelloDeathDashDamageRadius, LayerMask.GetMask(new string[] {"Enemy", "Attackable"}));

			for(int i = 0; i < hitSomeEnemies.Length; i++)
			{
				if(hitSomeEnemies[i] != null && !previousHits.Contains(hitSomeEnemies[i]))
				{
					previousHits.Add(hitSomeEnemies[i]);
					// A ReactToDamage on the collider itself takes priority; Health is used only
					// when there is none.
					ReactToDamage reactScript = hitSomeEnemies[i].GetComponent<ReactToDamage>();
	
					if(reactScript != null)
					{
						reactScript.React(jelloDeathDashDamageInfo);
					}
					else
					{
						Health healthScript = hitSomeEnemies[i].GetComponent<Health>();
						
						if(healthScript != null)
						{
							healthScript.TakeDamage(jelloDeathDashDamageInfo);
						}
					}
				}
			}
		}
	}

	private void ReachedTarget(bool hitStageCollider)
	{
		if(OnReachedTarget != null)
		{
			OnReachedTarget();
		}
		
		_ppGirl.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		
		_ppGirl.StopPhysicsMove();
		
		// Float moves end with float_outro and dashes with stop_action; both then queue
		// idle_action.
		if(floatMoving)
		{
			_ppGirl.animationController.Play("float_outro", true);
		}
		else
		{
			_ppGirl.animationController.Play("stop_action", true);
		}

		_ppGirl.animationController.AddToQueue("idle_action");	
		
		//	Return to the Idle Behavior
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}
	protected override void LateUpdateBehavior()
	{
	}
	protected override void ExitBehavior()
	{	
		// Cancels StartMoveTo if it has not yet handed the move to PhysicsMove.
		StopAllCoroutines();
		
		// The trail is shown again because a float move hides it.
		_ppGirl.dashTrailObj.SetActive(true);
		
		_ppGirl.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

		// Started on the PPGirl so this behavior's StopAllCoroutines cannot cancel it.
		_ppGirl.StartCoroutine("DelayRenableOtherPPGirlCollisions");
	}
	
	////////////////////////////////////////////////////////////////////////
	// 	ACCESSOR Functions
	////////////////////////////////////////////////////////////////////////
	public bool IsFloatMoving
	{
		get { return floatMoving; }
	}
}

/*
 * Performs a charge attack. After an intro clip and an alert wait, the boss runs 770 units down
 * offscreen and holds there. It then reappears at y 770 above a random living hero's column and
 * runs back to row 0, repeating this stampedeTimes times. Once stampeding is set, UpdateBehavior
 * damages player colliders near the boss every frame. On the final run, the EndStampede callback
 * restores the colliders and starts a Timer that UpdateBehavior advances until it switches to
 * Idle. ExitBehavior restores the same objects, drops the timer, and stops coroutines and
 * movement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MojoStampedeAttackBehavior : AIBehavior {

	public Collider2D actorMainCollider;
	public GameObject targetRangeObj;
	public float damage = 1f;
	public float alertDuration = 3f;
	public float walkMoveSpeed = 100f;
	public float stampedeMoveSpeed = 500f;
	public int stampedeTimes = 3;
	public float offscreenHoldTime = 1f;

	private Vector3 startPosition;
	private CircleCollider2D collider2d;
	/// <summary>
	/// A fixed buffer, so at most six player colliders are handled per check.
	/// </summary>
	private Collider2D[] playerHits = new Collider2D[6];
	private bool stampeding;
	private MojoMechActor mojo;
	/// <summary>
	/// Built directly rather than through TimerManager, so it advances only in UpdateBehavior.
	/// </summary>
	private Timer stampedeEndTimer;  

	protected override void Start() {
		base.Start();
		mojo = (MojoMechActor) actor;
		collider2d = actor.GetComponent<CircleCollider2D>();
	}

	protected override void EnterBehavior(params object[] parameters) {
		// The int Random.Range(1,5) picks column 1 to 4.
		Point startColumn = new Point(Random.Range(1,5), 0);
		startPosition = GameGrid.instance.grid.GridToWorldPosition(startColumn);
		stampeding = false;

		actor.animationController.Play(mojo.GetMojoIdleAnimation());
		
		StartCoroutine(StampedeSequence());
	}

	private IEnumerator StampedeSequence() {
		actor.animationController.Play("StampedeIntro", true);
		actor.animationController.AddToQueue("StampedeIntroLoop");

		// Waits until the queued loop clip has replaced the intro clip.
		while(actor.animationController.currentClip.name == "StampedeIntro") {
			yield return null;
		}

		string voSfx = Random.value < 0.5f ? "Audio/Sound/sfx_vo_mojo_dash" : ("Audio/Sound/sfx_vo_mojo_mock" + Random.Range(1,5));
		mojo.PlayVoiceOverSfx(voSfx);

		// These stay off from here until EndStampede or ExitBehavior turns them back on.
		targetRangeObj.SetActive(false);
		actorMainCollider.enabled = false;
		mojo.counterColliderObject.SetActive(false);

		yield return new WaitForSeconds(alertDuration);

		int timesStampeded = 0;
		while(timesStampeded < stampedeTimes) {
			timesStampeded++;

			//OFFSCREEN
			actor.animationController.Play("StampedeLoop", true);
			Vector3 offScreenPos = transform.position + new Vector3(0, -770, 0);
			actor.StartMoveTo(offScreenPos, stampedeMoveSpeed, delegate(bool hitStageCollider) {
				actor.animationController.Play("IdlePuzzle");
			}, false, true, false, true, false, ignoreStageColliders:true);

			StartCoroutine(RunShake());
			stampeding = true;
			// Waits until the boss is within 20 units of the offscreen point. Once set, stampeding
			// stays true until the next entry, so hits are checked every frame, even during the
			// offscreen hold.
			while(actor.transform.position.y > offScreenPos.y + 20f) {
				//Wait till we get offsrceen
				yield return null;
			}
			actor.animationController.Play("IdleAction");
			yield return new WaitForSeconds(offscreenHoldTime);

			//Run back onscreen again and then set new teleport position after
			actor.animationController.Play("StampedeLoop", true);
			PPGirl ppgirl = GameController.instance.GetRandomLivingPPGirl();
			Point randomPPGColumn = Point.zero;
			// With no living hero the column stays 0. The row is forced to 0, so every run ends on
			// the top row.
			if(ppgirl != null) {
				randomPPGColumn = GameGrid.instance.grid.WorldToGridPosition(ppgirl.transform.position);
			}
			randomPPGColumn.y = 0;
			startPosition = GameGrid.instance.grid.GridToWorldPosition(randomPPGColumn);

			// Teleports the boss 770 units up at the chosen column, with z set to 0.
			actor.transform.position = new Vector3(startPosition.x, 770, 0f);

			bool moveToNextStampede = false;
			System.Action<bool> moveCallback = null;
			// Only the last run ends in EndStampede and the outro. Earlier runs only set
			// moveToNextStampede.
			if(timesStampeded >= stampedeTimes) {
				//last run
				moveCallback = EndStampede;
				StartCoroutine(StampedeOutroDelay(startPosition));
			} else {
				moveCallback = delegate(bool hitStagecollider) {
					moveToNextStampede = true;
				};
			}

			actor.StartMoveTo(startPosition, stampedeMoveSpeed, moveCallback, false, true, false, true, false, ignoreStageColliders:true);

			StartCoroutine(RunShake());

			// On the last run timesStampeded equals stampedeTimes, so the coroutine ends here
			// without waiting and EndStampede finishes the attack.
			while(!moveToNextStampede && timesStampeded < stampedeTimes) {
				yield return null;
			}
		}
	}

	private void EndStampede(bool hitStageCollider) {
		targetRangeObj.SetActive(true);
		actorMainCollider.enabled = true;
		mojo.counterColliderObject.SetActive(true);

		// Switches to Idle 0.683 s after the final run arrives.
		this.stampedeEndTimer = new Timer(0.683f, delegate() { 
			this.parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}, false);
	}

	private IEnumerator RunShake() {
		while(actor.animationController.currentClip.name.Equals("StampedeLoop")) {
			// Shakes the camera on frames 3 and 11 of each StampedeLoop cycle, and stops once
			// another clip plays.
			if(actor.animationController.animator.currentFrame == 3 || actor.animationController.animator.currentFrame == 11) {
				CameraShake.instance.SetPositionIntensity(15, 15, 0);
			}
			yield return null;
		}
	}

	private IEnumerator StampedeOutroDelay(Vector3 runDestination) {
		//Delay outro behavior
		float stopDistance = (5.5f * 40f) * (stampedeMoveSpeed/500);
		while(Vector3.Distance(actor.transform.position, runDestination) > stopDistance) {
			yield return null;
		}

		actor.animationController.Play("StampedeOutro", true);
		actor.animationController.AddToQueue("IdleAction");
	}

	private void CheckCollision() {
	   // Cleared first, because the non-allocating overlap writes only the hits it finds and would
	   // otherwise leave stale entries.
	   for(int i = 0; i < playerHits.Length; i++) {
			playerHits[i] = null;
		}
		
		// Pads the boss's circle radius by 10 and tests only the Player layer.
		Physics2D.OverlapCircleNonAlloc(collider2d.bounds.center, collider2d.radius + 10f, playerHits, LayerMask.GetMask("Player"));
		
		foreach(Collider2D col in playerHits) {
			if(col != null) {
				ReactToDamage r = col.GetComponent<ReactToDamage>();
				if(r != null) {
					// Damage is applied on every frame a collider overlaps, not once per run.
					r.React(new DamageInfo(damage, actor.gameObject));
				}
			}
		}
	}

	protected override void UpdateBehavior() {
		if(stampeding) {
			CheckCollision();
		}

		if(stampedeEndTimer != null) {
			stampedeEndTimer.UpdateTimer(Time.deltaTime);
		}
	}

	protected override void ExitBehavior() {
		targetRangeObj.SetActive(true);
		actorMainCollider.enabled = true;
		mojo.counterColliderObject.SetActive(true);
		stampedeEndTimer = null;

		StopAllCoroutines();

		// Halts any unfinished run, so an interrupted stampede leaves the boss where it stands.
		actor.StopPhysicsMove();
	}

	protected override void LateUpdateBehavior() {
		
	}
}

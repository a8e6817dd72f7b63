/*
 * Runs the boss's puzzle-mode jump attack as a chain of stages recorded in
 * bbActor.jumpAttackStage. The boss readies itself, leaps off screen and spends two enemy turns in
 * the air. It then slams onto a shadow placed near a random living PPGirl, damages and knocks back
 * whatever shares its tiles, and returns to idle. Enter reads the recorded stage so an attack can
 * resume partway through. PuzzleModeController.AddNonIdleState and RemoveNonIdleState bracket each
 * animated step. The wait in the air is counted through TurnController.onEnemyTurn, and Update
 * drives both timers and the slam.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;


public class BigBuddyJumpAttackBehavior_Puzzle : State {

	private BigBuddyActor bbActor;
	private DamageInfo slamDamageInfo;
	private GameObject shadowObj;
	private GameGridObject shadowGridObj;
	/// <summary>
	/// Set on the second enemy turn in the air; Update then slams as soon as every enemy has
	/// finished its actions, and clears the flag so the slam runs once.
	/// </summary>
	private bool waitingForEnemyFinishToSlam;
	/// <summary>
	/// Times the anticipation before Jump; it is ticked only by Update, so it advances only while
	/// this state is running.
	/// </summary>
	private Timer continueTimer;
	/// <summary>
	/// Created at the stomp with the longest knockback duration; when it fires, the state changes
	/// to IDLE.
	/// </summary>
	private Timer exitTimer;
	/// <summary>
	/// Enemy turns seen since reaching the top: the first places the shadow, the second arms the
	/// slam, and later ones do nothing.
	/// </summary>
	private int turnCounterInAir = 0;

	// DESIGNER VARIABLES
	private float alertDuration = 1f;
	/// <summary>
	/// Damage the slam deals to Enemy-tagged actors and to untagged objects with Health;
	/// Player-tagged actors take the 1 set in the constructor.
	/// </summary>
	private float damageToEnemies = 40f;
	/// <summary>
	/// Used with SetSpeedBased, so it is world units per second, not a duration: a 1000-unit climb
	/// takes about 0.67 seconds.
	/// </summary>
	private float jumpSpeed = 1500f;
	/// <summary>
	/// Divisor applied to the actor's scale to get the shadow's target size: 1 gives full size, 4
	/// gives a quarter.
	/// </summary>
	private float shadowScaleStage = 4f;
	// DESIGNER VARIABLES

	public BigBuddyJumpAttackBehavior_Puzzle(Actor actor) {
		// The cast throws if the actor passed in is not a BigBuddyActor.
		bbActor = (BigBuddyActor)actor;
		continueTimer = new Timer(0f, null, false);
		// Default slam damage, which Player-tagged targets receive; DealAreaDamage swaps in
		// damageToEnemies for other targets and restores this value after each hit.
		slamDamageInfo.damage = 1f;
	}

	/// <summary>
	/// Resumes from whatever stage the actor already holds, so entering mid-attack skips the
	/// finished steps. For FallingDown and Outro nothing is started, and nothing in this state
	/// moves it on.
	/// </summary>
	public override void Enter(params object[] args) {
		PuzzleModeController.AddNonIdleState(this);
		turnCounterInAir = 0;
		shadowScaleStage = 4f;
		switch (bbActor.jumpAttackStage) {
			case BigBuddyActor.JumpAttackStage.None:
				StartAttack();
				break;
			case BigBuddyActor.JumpAttackStage.ReadyingJump:
				Jump();
				break;
			case BigBuddyActor.JumpAttackStage.JumpingUp:
				JumpUpTransitionFromAction();
				break;
			case BigBuddyActor.JumpAttackStage.HoldingAtTop:
				StartHoldingAtTop();
				break;
			case BigBuddyActor.JumpAttackStage.FallingDown:
				break;
			case BigBuddyActor.JumpAttackStage.Outro:
				break;
		}
	}

	// step 1: start attack
	private void StartAttack() {
		bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.ReadyingJump;
		bbActor.animationController.Play("JumpIntroPuzzle", true);
		bbActor.animationController.AddToQueue("JumpIntroLoopPuzzle");
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_bigbuddyboss_jumpanticipation", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		// After alertDuration seconds of the anticipation loop, the timer calls Jump.
		continueTimer.RestartTimer(alertDuration, Jump);
	}

	// step 2: jump
	private void Jump() {
		bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.JumpingUp;
		bbActor.animationController.Play("JumpOutroPuzzle", true);
		// The rise is keyed to the animation: HandleJumpEnterFrame starts it once frame 5 is
		// reached.
		bbActor.animationController.animator.EnterFrame += HandleJumpEnterFrame;
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_bigbuddyboss_jump", GFAudioManager.SFX_GROUP, string.Empty, 1f);
	}

	private void HandleJumpEnterFrame(int currentFrame) {
		// Uses >= rather than == so a skipped frame still triggers the rise; the handler
		// unsubscribes first so it runs only once.
		if (currentFrame >= 5) {
			bbActor.animationController.animator.EnterFrame -= HandleJumpEnterFrame;
			Vector3 jumpPosition = bbActor.transform.position;
			// The off-screen height is +1000 in Portrait and -1000 in every other orientation.
			int mult = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ? 1 : -1;
			jumpPosition.y = 1000 * mult;
			bbActor.transform.DOMove(jumpPosition, jumpSpeed).SetSpeedBased().SetEase(Ease.Linear).ForceInit();
			// Leaving the grid frees the boss's tiles while it is airborne.
			bbActor.RemoveSelfFromGrid();
			StartHoldingAtTop();
		}
	}

	// step 3: start holding at top/create shadow
	private void StartHoldingAtTop() {
		// Clearing the non-idle mark lets turns proceed while the boss waits in the air, and each
		// enemy turn is then counted.
		PuzzleModeController.RemoveNonIdleState(this);
		TurnController.instance.onEnemyTurn += HandleOnEnemyTurnInAir;
		bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.HoldingAtTop;
	}

	private void HandleOnEnemyTurnInAir() {
		turnCounterInAir++;
		// The shadow appears on the first enemy turn after reaching the top, and the slam is armed
		// on the second.
		if (turnCounterInAir == 1) {
			CreateShadow();
		} else if (turnCounterInAir == 2) {
			waitingForEnemyFinishToSlam = true;
		}
	}

	// step 4: create shadow
	private void CreateShadow() {
		// The state is non-idle only while the shadow grows in over 0.5 seconds; the tween's
		// OnComplete clears the mark.
		PuzzleModeController.AddNonIdleState(this);
		shadowScaleStage = 1f;
		shadowObj = ObjectPool.GetObjectFromResource("Prefabs/FX/BigBuddyShadow", Vector3.zero);
		shadowObj.transform.localScale = Vector3.zero;
		shadowObj.transform.DOScale(bbActor.animationController.transform.localScale / shadowScaleStage, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
			PuzzleModeController.RemoveNonIdleState(this);
		});
		// Temporary shadow position determining below
		shadowGridObj = shadowObj.GetComponent<GameGridObject>();

		List<Transform> ppgirlTransforms = new List<Transform>();
		// Only living PPGirls that are active in the hierarchy are candidates for the shadow's
		// target tile.
		foreach (PPGirl ppgirl in GameController.instance.ppGirls) {
			if (!ppgirl.isDead && ppgirl.gameObject.activeInHierarchy) {
				ppgirlTransforms.Add(ppgirl.transform);
			}
		}

		// Random.Range with int arguments excludes the upper bound, so each candidate is equally
		// likely.
		Transform ppgirlTransform = ppgirlTransforms[Random.Range(0, ppgirlTransforms.Count)];
		Point[] surroundingAround = new Point[] {
			GridDirection.upLeft,
			GridDirection.left,
			GridDirection.up,
			GridDirection.right,
			GridDirection.downRight,
			GridDirection.down
		};
		
		// The shadow covers a 2x2 block anchored at this tile. If the block does not fit, each
		// neighbour offset is tried in order and the first that fits is kept.
		shadowGridObj.gridPosition = GameGrid.instance.grid.WorldToGridPosition(ppgirlTransform.position);
		if (!IsShadowObjInBounds()) {
			for (int i = 0; i < surroundingAround.Length; i++) {
				shadowGridObj.gridPosition += surroundingAround[i];
				if (IsShadowObjInBounds()) {
					break;
				}
				// Undoes the failed offset so every try starts from the girl's tile instead of
				// piling offsets up.
				shadowGridObj.gridPosition -= surroundingAround[i];
			}

			if (!IsShadowObjInBounds()) {
				// Last resort when no tried position fits; this tile itself is not checked.
				shadowGridObj.gridPosition = new Point(2, 5);
			}
		}

		// World position of the tile, plus the grid object's offset scaled by the grid's offset
		// multiplier.
		shadowObj.transform.position = GameGrid.instance.grid.GridToWorldPosition(shadowGridObj.gridPosition) + 
				new Vector3(shadowGridObj.positionOffset.x * GameGrid.instance.offsetMultiplier.x, shadowGridObj.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
	}

	/// <summary>
	/// Checks the four tiles the shadow covers: the anchor plus right, down and down-right in
	/// Portrait, or the anchor plus left, up and up-left in PortraitUpsideDown. Any other
	/// orientation, or a missing shadow, counts as out of bounds, which sends CreateShadow to its
	/// fallback tile.
	/// </summary>
	private bool IsShadowObjInBounds() {
		if (shadowObj == null || shadowGridObj == null) {
			return false;
		}

		if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait) {
			if (GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition) &&
				GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition + GridDirection.right) &&
				GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition + GridDirection.downRight) &&
				GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition + GridDirection.down)) {
				return true;
			}
		} else if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) {
			if (GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition) &&
				GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition + GridDirection.left) &&
				GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition + GridDirection.upLeft) &&
				GameGrid.instance.IsGridPositionInBounds(shadowGridObj.gridPosition + GridDirection.up)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Lowers the divisor by one with a floor of 1. From 4, successive calls grow the shadow to a
	/// third, a half, then the full actor scale, each step taking 0.5 seconds under a non-idle
	/// mark.
	/// </summary>
	private void GrowShadow() {
		if (shadowObj == null) {
			return;
		}
		PuzzleModeController.AddNonIdleState(this);
		shadowScaleStage--;
		shadowScaleStage = Mathf.Max(1f, shadowScaleStage);
		shadowObj.transform.DOScale(bbActor.animationController.transform.localScale / shadowScaleStage, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
			PuzzleModeController.RemoveNonIdleState(this);
		});
	}

	// step 5: stomp down
	private void SlamDown() {
		// The state stays non-idle until the stomp lands; unsubscribing here stops later enemy
		// turns from reaching the in-air handler.
		PuzzleModeController.AddNonIdleState(this);
		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurnInAir;
		bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.FallingDown;
		// Shows the stomp's first frame, and Stop holds it during the fall; Play in OnComplete
		// resumes the animation on landing.
		bbActor.animationController.PlayFromFrame("StompPuzzle", 1, true);
		bbActor.animationController.Stop();
		int mult = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ? 1 : -1;
		// The boss starts directly above the shadow at the off-screen height, then falls at
		// jumpSpeed to one tile height below the shadow's position in Portrait, or above it
		// otherwise.
		bbActor.transform.position = shadowObj.transform.position + new Vector3(0f, 1000 * mult, 0f);
		bbActor.transform.DOMove(shadowObj.transform.position + new Vector3(0f, -GameGrid.instance.tileSize.y * mult, 0f), jumpSpeed).
			SetSpeedBased().SetEase(Ease.Linear).OnComplete(() => {
				// A slam cut short by Exit still lands, but without the stomp.
				if (bbActor.jumpAttackStage != BigBuddyActor.JumpAttackStage.FallingDown) {
					return;
				}
				bbActor.animationController.Play();
				bbActor.animationController.AddToQueue("IdlePuzzle");
				bbActor.animationController.animator.EnterFrame += HandleStompEnterFrame;
			});
	}

	// step 6: check final enemy states
	private void HandleStompEnterFrame(int currentFrame) {
		// At frame 6 of the stomp the boss rejoins the grid, the shadow is pooled, and everything
		// on the boss's tiles is damaged and knocked back.
		if (currentFrame >= 6) {
			bbActor.AddSelfToGrid();
			bbActor.animationController.animator.EnterFrame -= HandleStompEnterFrame;
			ObjectPool.PoolObject(shadowObj);
			GameGridObject[] hitTargets = DealAreaDamage();
			float exitDuration = OrganizeHitTargets(hitTargets);
			// Random.Range(1, 5) picks one of four stomp clips, numbered 1 to 4.
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_bigbuddyboss_stomp_" + Random.Range(1, 5), GFAudioManager.SFX_GROUP, string.Empty, 1f);
			CameraShake.instance.SetPositionIntensity(15f, 15f, 15f, 0.95f, new Vector3(0f, 0f, -5f));
			bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.Outro;
			// An empty hit list gives 0 seconds, so the change to IDLE comes on the next Update.
			exitTimer = new Timer(exitDuration, () => {
				ChangeState(PPGirlAIStateNames.IDLE);
			});
		}
	}

	/// <summary>
	/// Damages everything sharing a tile with the boss's own grid objects, and returns the objects
	/// that have to be moved off those tiles.
	/// </summary>
	private GameGridObject[] DealAreaDamage() {
		List<GameGridObject> hitTargets = new List<GameGridObject>();
		List<GameGridObject> selfObjects = new List<GameGridObject>(bbActor.childGameGridObjs);
		Point[] extraAreas = new Point[] {
			GridDirection.right,
			GridDirection.down,
			GridDirection.downRight
		};
		selfObjects.Add(bbActor.GameGridObject);
		for (int i = 0; i < selfObjects.Count; i++) {
			GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(selfObjects[i].gridPosition);
			// Iterates from the end so that, if reacting to damage removes an object from this
			// tile's list, the entries not yet visited keep their indices.
			for (int j = tileData.gridObjects.Count - 1; j >= 0; j--) {
				GameGridObject gridObject = tileData.gridObjects[j];
				if (gridObject != null && !selfObjects.Contains(gridObject)) {
					if (gridObject.tag == "Player" || gridObject.tag == "Enemy") { // for compatible destroying/bomb exploding logic
						Actor actor = gridObject.GetComponent<Actor>();
						ReactToDamage damageReactor = gridObject.GetComponent<ReactToDamage>();
						if (damageReactor != null && actor != null) {
							// Enemy-tagged actors take damageToEnemies and Player-tagged ones keep
							// the default 1; the saved value is restored after React.
							float prevDamage = slamDamageInfo.damage;
							if (gridObject.tag == "Enemy") {
								slamDamageInfo.damage = damageToEnemies;
							}
							Debug.Log("Dealt damage: " + slamDamageInfo.damage);
							damageReactor.React(slamDamageInfo);
							slamDamageInfo.damage = prevDamage;
							// Survivors are knocked back, and a PPGirl is moved even when the hit
							// leaves her with no health. Player- or Enemy-tagged objects lacking
							// Actor or ReactToDamage are neither damaged nor returned.
							if (actor.health.CurrentHealth > 0f || actor is PPGirl) {
								hitTargets.Add(gridObject);
							}
						}
					} else {
						Health health = gridObject.GetComponent<Health>();
						if (health != null) {
							float prevDamage = slamDamageInfo.damage;
							slamDamageInfo.damage = damageToEnemies;
							health.TakeDamage(slamDamageInfo);
							slamDamageInfo.damage = prevDamage;
							if (health.CurrentHealth > 0f) {
								hitTargets.Add(gridObject);
							}
						} else {
							// Objects without Health take no damage but are still returned as hit.
							hitTargets.Add(gridObject);
						}
					}
				}
			}
		}
		return hitTargets.ToArray();
	}

	/// <summary>
	/// Re-adds each hit actor at the grid position SpiralSearch finds from its previous position,
	/// then tweens it home at 500 units per second; non-actor targets are left as they are. Returns
	/// the longest tween: knockbacks of 0.3 and 0.8 seconds give 0.8.
	/// </summary>
	private float OrganizeHitTargets(GameGridObject[] hitTargets) {
		float duration = 0f;
		foreach (GameGridObject gridObject in hitTargets) {
			Actor actor = gridObject.GetComponent<Actor>();
			if (actor != null) {
				GameGrid.instance.RemoveFromGrid(gridObject);
				Point gridPos = PuzzleModeController.instance.SpiralSearch(gridObject.prevGridPosition.x, gridObject.prevGridPosition.y, 11, 17);
				GameGrid.instance.AddToGrid(gridObject, gridPos, false, false);
				// ForceInit initializes the speed-based tween now, so the Duration read below
				// reflects its real length.
				Tweener tween = gridObject.transform.DOMove(gridObject.homePosition, 500f).SetSpeedBased().SetEase(Ease.OutQuad).ForceInit();
				if (actor is Bomb) {
					Bomb bomb = (Bomb)actor;
					tween.OnComplete(() => {
						// A knocked-back bomb is switched to DETONATE only once its tween
						// finishes.
						bomb.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
					});
				}
				if (tween.Duration(true) > duration) {
					duration = tween.Duration(true);
				}
			}
		}
		return duration;
	}

	// in case jump attack needs to interrupt current process
	private void JumpUpTransitionFromAction() {
		// Used when the recorded stage is already JumpingUp. It skips the rise animation, frees
		// the grid tiles, sets z to -1500 and goes straight to holding at the top.
		bbActor.RemoveSelfFromGrid();
		bbActor.transformReactor.ForceOrientationChange(ScreenOrientationManager.instance.curOrientation);
		bbActor.transform.position = new Vector3(bbActor.transform.position.x, bbActor.transform.position.y, -1500f);
		StartHoldingAtTop();
	}

	/// <summary>
	/// Both timers advance only here, so the anticipation delay and the exit delay depend on this
	/// state receiving Update calls.
	/// </summary>
	public override void Update() {
		if (continueTimer != null) {
			continueTimer.UpdateTimer(Time.deltaTime);
		}
		if (exitTimer != null) {
			exitTimer.UpdateTimer(Time.deltaTime);
		}
		// The slam is held until EnemyAIManager reports that all enemies have finished their
		// actions.
		if (waitingForEnemyFinishToSlam && EnemyAIManager.instance.AllEnemiesFinishedActions()) {
			waitingForEnemyFinishToSlam = false;
			SlamDown();
		}
	}

	/// <summary>
	/// Undoes every subscription any stage may have made and clears the non-idle mark. It also
	/// resets the stage to None so the next Enter starts a fresh attack; the shadow is pooled only
	/// if it is still active.
	/// </summary>
	public override void Exit() {
		PuzzleModeController.RemoveNonIdleState(this);
		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurnInAir;
		bbActor.animationController.animator.EnterFrame -= HandleJumpEnterFrame;
		bbActor.animationController.animator.EnterFrame -= HandleStompEnterFrame;
		bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.None;
		bbActor.SetTargetingColliderActive(true);
		bbActor.SetCounterColliderActive(true);
		if (shadowObj != null && shadowObj.activeInHierarchy) {
			ObjectPool.PoolObject(shadowObj);
		}
	}

	public override void LateUpdate() {
	}
}

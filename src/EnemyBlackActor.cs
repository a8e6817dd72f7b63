/*
 * A puzzle-and-action enemy that scatters collectibles as it takes damage. OnEnable resets the
 * damage counters and, one frame later, splits max health evenly across the items in itemTypeList.
 * DamageTaken then drops one random item for each full share of damage, and once the total passes
 * damageToCancelRun it forces the Hurt behaviour. A game-mode switch is handled by a coroutine
 * that restarts on each switch and plays a transition animation before BehaviorModeTransition
 * runs. Two overlap helpers pass nearby PPGirl components to callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class EnemyBlackActor : EnemyActor {
	public PPGirl runAwayPPG {get;set;}
	public int itemsToDropAtOnce = 1;
	public float damageToCancelRun = 20f;
	/// <summary>
	/// Set by DamageTaken once accumulated damage exceeds damageToCancelRun; it is the flag that
	/// lets a hit switch this actor to Hurt.
	/// </summary>
	public bool tooMuchDamageTaken {get;set;}
	public List<CollectibleType> itemTypeList = new List<CollectibleType>();
	/// <summary>
	/// Damage needed per item drop, where 0 turns damage-driven drops off. It is computed once per
	/// enable, so items removed or added later do not change it.
	/// </summary>
	private int itemDropDamageInterval;
	private float damageTaken;
	/// <summary>
	/// Damage already turned into drops. DamageTaken moves it forward in whole intervals, so
	/// leftover damage carries over to the next hit.
	/// </summary>
	private float damageTakenRecord;

	[HideInInspector]
	public bool showItemList_Editor;
	public float spikeAttackDamageToPPGs = 1.0f;
	public float spikeAttackDamageToEnemies = 1000.0f;

	/// <summary>
	/// Result buffer shared by both overlap queries; its length caps each query at three colliders.
	/// </summary>
	private Collider2D[] playerHits = new Collider2D[3];

	protected override void Awake()
	// --------------------------------------------------------------------------------
	{
		base.Awake();

		// The three states are removed before being added again so that this actor's own
		// behaviours are the ones registered under those names.
		puzzleStateMachine.RemoveState(PPGirlAIStateNames.SPAWN);
		puzzleStateMachine.RemoveState(PPGirlAIStateNames.SPAWN_IN);
		puzzleStateMachine.RemoveState(PPGirlAIStateNames.IDLE);
		puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN, 	new Spawn_Behavior_Puzzle(this, "SpawnIntro", "SpawnLoop", "SpawnOutro", "IdlePuzzle"));
		puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN_IN, new SpawnIn_Behavior_Puzzle(this, "SpawnOutro", "IdlePuzzle"));
		// The spike damage values are read here at Awake; changing the fields afterwards does not
		// reach the already built behaviour.
		puzzleStateMachine.AddState(PPGirlAIStateNames.ATTACKING, 	new SpikeAttack_Behavior_Puzzle(this, spikeAttackDamageToPPGs, spikeAttackDamageToEnemies)); //Replace the super state with the new version
		puzzleStateMachine.AddState(PPGirlAIStateNames.IDLE, 	new BlackEnemyIdle_Behavior_Puzzle(this));
	}

	protected override void OnEnable() 
	// --------------------------------------------------------------------------------
	{
		base.OnEnable();

		// Both counters restart at zero so drop intervals are measured from this enable only.
		damageTaken = 0.0f;
		damageTakenRecord = 0.0f;
		animationController.isFlipped = false;

		StartCoroutine(SetUpItemDrops() );
	}

	IEnumerator SetUpItemDrops() 
	// --------------------------------------------------------------
	{
		// Wait a frame since this is set when enabling the object.
		yield return new WaitForEndOfFrame();

		// The cast applies to MaxHealth before the integer division. For example, 100 health and 3
		// items gives 33; with fewer health points than items the result is 0, and no drops happen
		// on damage.
		if (itemTypeList.Count > 0) { itemDropDamageInterval = (int)health.MaxHealth / itemTypeList.Count; }
		else 						{ itemDropDamageInterval = 0; }
	}

	public override void AlertEnemy() 
	// --------------------------------------------------------------------------------
	{ 

	}

	public override bool CanBeCountered() { return false; }

	protected override void DamageTaken(DamageInfo damageInfo)
	// --------------------------------------------------------------------------------
	{
		damageTaken += damageInfo.damage;
		
		// The comparison is strict, so with the default of 20 a total of exactly 20 does not yet
		// trip the flag.
		if (damageTaken > damageToCancelRun) { tooMuchDamageTaken = true; }

		if (itemDropDamageInterval > 0) {
			// The loop can drop several items from one hit. With an interval of 33 and a single
			// 70-damage hit, the record moves to 33 and then 66, two items drop, and 4 damage
			// carries over.
			while (damageTaken - damageTakenRecord >= itemDropDamageInterval) {
				damageTakenRecord += itemDropDamageInterval;
				DropItem();
			}
		}

		CancelChosenToAct();

		// CanBeCountered always returns false here, so Hurt depends only on the flag and on not
		// being Dizzy or Thrown.
		if (stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy 
		 && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown
		 && tooMuchDamageTaken && !CanBeCountered()) {
			// The hurt behavior cancels any pending mode transition so it is not overridden.
			StopCoroutine("DelayedGameModeChanged");
			StopPhysicsMove();
			stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, damageInfo);
		}
	}

	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	// --------------------------------------------------------------------------------
	{
		// Returns a default Point; this actor supplies no move target in puzzle mode.
		return new Point();
	}

	protected override void HandleGameModeChanged( GameMode newGameMode )
	// --------------------------------------------------------------------------------
	{
		// Starting and stopping by name go together, because Unity's string form of StopCoroutine
		// only stops coroutines that were started by name. Each new mode change therefore replaces
		// one still waiting.
		StopCoroutine("DelayedGameModeChanged");

		if (gameObject.activeInHierarchy) {
			StartCoroutine("DelayedGameModeChanged", newGameMode);
		}
	}

	IEnumerator DelayedGameModeChanged(GameMode newGameMode)
	// --------------------------------------------------------------------------------
	{
		yield return new WaitForEndOfFrame();

		// && binds tighter than ||, so this reads as: in fusion, or (exiting the stage in Action
		// mode with an active behaviour).
		if (InFusionProcess || stateMachine.CurrentBehaviorType ==	AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive) {
			CancelChosenToAct();
			yield break;
		}

		// Both state machines are cleared before the transition animation, so no behaviour runs
		// while it plays.
		stateMachine.DisableAllBehavior();
		puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
		StopPhysicsMove();

		string transitionAnim = (newGameMode == GameMode.Action) ? "TransitionToAction" : "TransitionToPuzzle";
		string idleAnim 	  = (newGameMode == GameMode.Action) ? "IdleAction" : "IdlePuzzle";
		if (!isDead) {
			animationController.PlayFromFrame(transitionAnim, 0, true);
			animationController.AddToQueue(idleAnim);
		}

		// The flip bonus is triggered only when entering Action mode.
		if (newGameMode == GameMode.Action) { TriggerFlipBonus(); }

		// Wait for animation to end.
		float timer = 0.0f;
		// The wait is timed by frame delta against the clip's length. The clip is looked up even
		// when isDead skipped playing it.
		while (timer < animationController.GetClipByName(transitionAnim).animation.duration) { //Keep track of the duration instead coroutine
			timer += Time.deltaTime;
			yield return null;
		}

		// Puzzle states entered during the wait, such as matches, alerts, throws or bumps, keep
		// control; otherwise the mode transition runs.
		if (!_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH) 
		&& !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH_BEAM) 
		&& !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.CHECK_MATCH) 
		&& !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.ALERT) 
		&& !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN) 
		&& !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN_LOOP) 
		&& !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.BUMP)) {
			BehaviorModeTransition();
		}
	}

	/// <summary>Checks the nearby area around the enemy for a PPG if one is found callback function</summary>
	public void CheckForNearbyPPG(float detectionRange, System.Action<PPGirl> onFoundPPG = null) //Called inside and outside the behaviour
	// -------------------------------------------------------------------------------
	{
		// OverlapCircleNonAlloc leaves unused slots untouched, so they are cleared to stop
		// colliders from an earlier call being reported again.
		for(int i=0;i<playerHits.Length;i++) {
			playerHits[i] = null;
		}
		
		Physics2D.OverlapCircleNonAlloc(
			transform.position, detectionRange, playerHits, LayerMask.GetMask("Player")
		);

		// Cycle through all the Players found to see if they can be connected to
		foreach (Collider2D col in playerHits) {
			if (col != null) {
				PPGirl ppgOn = col.GetComponent<PPGirl>();
				if (ppgOn != null) {
					if (onFoundPPG != null) {
						// The callback runs once per matching collider, so one PPGirl with several
						// colliders in range is reported several times.
						onFoundPPG(ppgOn);
					}
				}
			}
		}
	}

	/// <summary>Checks the nearby area around the enemy for a PPG if one is found callback function</summary>
	public void CheckForNearbyPPGs(float detectionRange, System.Action<PPGirl[]> onFoundPPG = null) //Called inside and outside the behaviour
	// -------------------------------------------------------------------------------
	{
		for(int i=0;i<playerHits.Length;i++) {
			playerHits[i] = null;
		}
		
		Physics2D.OverlapCircleNonAlloc(
			transform.position, detectionRange, playerHits, LayerMask.GetMask("Player")
		);

		List<PPGirl> rtnList = new List<PPGirl>();

		// Cycle through all the Players found to see if they can be connected to
		foreach (Collider2D col in playerHits) {
			if (col != null) {
				PPGirl ppgOn = col.GetComponent<PPGirl>();

				// Unlike CheckForNearbyPPG, each PPGirl is gathered once however many of its
				// colliders were hit.
				if (ppgOn != null && !rtnList.Contains(ppgOn) ) { 

					rtnList.Add(ppgOn); 
				
				}
			}
		}

		// The callback is skipped when nothing was found, so it never receives an empty array.
		if (onFoundPPG != null && rtnList.Count > 0) {
			onFoundPPG(rtnList.ToArray());
		}
	}

	public void SetCollectibleToSpawn(CollectibleType[] collectTypes)
	// --------------------------------------------------------------
	{
		// Appends rather than replaces. The drop interval already computed for this enable is not
		// recalculated.
		itemTypeList.AddRange(collectTypes);
	}

	private void DropItem()
	// --------------------------------------------------------------
	{
		if (itemTypeList.Count == 0) { return; }
		// Random.Range with ints excludes the upper bound, so any index in the list can be picked.
		CollectibleType randomItem = itemTypeList[ UnityEngine.Random.Range(0, itemTypeList.Count) ];
		// Removes the first equal entry, so duplicate types drop one at a time.
		itemTypeList.Remove(randomItem); 

		// Spawn an item in this tile
		Grid2D grid = GameGrid.instance.grid;
		Point gridPos = grid.WorldToGridPosition(transform.position);
		// The object is placed in the grid cell under the enemy, then snapped to the enemy's exact
		// world position.
		GameObject newObj = SpawnerManager.Create( 
			new SpawnObject(randomItem, new Vector2( gridPos.x, gridPos.y ) ),
			false, true );
		
		if (newObj != null) {
			newObj.transform.position = transform.position;

			Collectible collectible = newObj.GetComponent<Collectible>();
			if (collectible != null) {
				// The item cannot be collected while it flies; the sequence's final callback turns
				// collection back on.
				collectible.ignoreCollect = true;
			}

			// Move the collectible item to a random nearby position
			Vector3 targetMovePos = transform.position + new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)).normalized * 100.0f;
			targetMovePos = GameGrid.instance.ClampPositionInGrid(targetMovePos);
			float moveDuration = 1.5f;

			//Pop it up into the air
			newObj.transform.DOMove(targetMovePos, moveDuration).SetEase(Ease.Linear);

			Sequence jumpSeq = DOTween.Sequence();
			// The Z hop lasts 0.375s up to -150 and 1.125s down, together matching the 1.5s
			// horizontal move.
			jumpSeq.Append(newObj.transform.DOMoveZ(-150.0f, moveDuration * 0.25f).SetEase(Ease.OutCubic) );	//Quick jump out
			jumpSeq.Append(newObj.transform.DOMoveZ(0.0f, moveDuration * 0.75f).SetEase(Ease.OutBounce) ); //Longer bounce down
			jumpSeq.AppendCallback(() => { if (collectible != null) {collectible.ignoreCollect = false; } } );
			
		}
	}

	public override bool InRangeToAttackPuzzle() { return false; }

	public override void SetUpToTarget(Transform target) {}

	public override void SetDangerTiles(bool isDangerous) {}

	#region Overrides of Base Functions
	
	public override void Die( bool animateDeath ) 
	// --------------------------------------------------------------------------------
	{
		base.Die(animateDeath);

		if (GameModeManager.instance.gameMode == GameMode.Action) {
			// Death drops one more item, but only in Action mode.
			DropItem();
		}
	}
	#endregion
}

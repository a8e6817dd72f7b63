/*
 * An enemy that casts a freeze aura and walks toward targets on the puzzle grid. Start spawns the
 * aura as a child object and links dizzy, bump and thrown entries to ending it. Being chosen to
 * act raises a puzzle alert; the attack state later calls CreateFreezeAura, and EndedFreezeAura
 * restores the hit collider and returns the actor to idle. The aura radii come from SpawnSetUp and
 * drive the aura, the puzzle attack range check and the danger tiles. Game-mode changes go through
 * the same restartable, animation-timed coroutine as other enemies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyBlueFreezerActor : EnemyActor {

	/// <summary>
	/// Movement pattern passed in by the spawner through SpawnSetUp.
	/// </summary>
	public enum MoveType {
		None = 0,
		CircuitClockwise = 1,
		CircuitCounterClockwise = 2,
		CircuitInnerClockwise = 3,
		CircuitInnterCounterClockwise = 4,
		PatrolXRight = 5,
		PatrolXLeft = 6,
		PatrolYUp = 7,
		PatrolYDown = 8
	}

	public GameObject targetCollider;
	/// <summary>
	/// Holds the prefab until Start replaces it with the spawned child instance.
	/// </summary>
	public GameObject freezeAuraObj;

	[HideInInspector]
	public MoveType moveType;
	/// <summary>
	/// World-unit radius for Action mode; auraRadiusPuzzle below is the tile radius. Both are set
	/// by SpawnSetUp.
	/// </summary>
	private float auraRadius;
	private int auraRadiusPuzzle;
	private FreezeAura freezeAura;

	public int moveDistPuzzle = 3; 
	public int moveDistPuzzleAuraActive = 1; //How many tiles does an enemy move when it is has an aura active during puzzle? (Alert is the same for both situations)

	#region Set Up

	#region Awake Functions

	protected override void Awake()
	// --------------------------------------------------------------------------------
	{
		base.Awake();

		// These add the move, alert and freeze-attack puzzle states on top of those registered by
		// base.Awake.
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MOVING, 	new MoveToGridPosBehavior(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.ALERT, 		new EnemyAlert_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.ATTACKING,  new FreezeAttack_Behavior_Puzzle(this) );
	}

	protected override void Start() 
	// --------------------------------------------------------------------------------
	{
		base.Start();

		// Dizzy, bump, thrown and thrown-loop entries all end an active aura through the same
		// handler.
		stateMachine.GetBehavior<DizzyBehavior>().EnteredDizzy += HandleOnEnteredDizzy;
		
		((Dizzy_Behavior_Puzzle)puzzleStateMachine.GetState(PPGirlAIStateNames.DIZZY)).EnteredDizzy += HandleOnEnteredDizzy;
		((Bump_Behavior_Puzzle)puzzleStateMachine.GetState(PPGirlAIStateNames.BUMP)).OnEnteredBump += HandleOnEnteredDizzy;
		((Thrown_Behavior_Puzzle)puzzleStateMachine.GetState(PPGirlAIStateNames.THROWN)).OnEnterThrown += HandleOnEnteredDizzy;
		((ThrownLoop_Behavior_Puzzle)puzzleStateMachine.GetState(PPGirlAIStateNames.THROWN_LOOP)).OnEnterThrownLoop += HandleOnEnteredDizzy;

		
		// Replaces the prefab reference with the instance, so later code works on this enemy's own
		// aura. It stays inactive until CreateFreezeAura.
		freezeAuraObj = Instantiate(freezeAuraObj, transform.position, Quaternion.Euler(Vector3.zero));
		freezeAuraObj.SetActive(false);
		freezeAuraObj.transform.parent = transform;
		freezeAura = freezeAuraObj.GetComponent<FreezeAura>();
		if (freezeAura == null) {
			Debug.LogError("The Freeze Aura Object does not have a Freeze Aura script! The wrong object was set as the Freeze Aura.", freezeAuraObj);
		}
	}

	/// <summary>
	/// Ends the aura only while it is active.
	/// </summary>
	private void HandleOnEnteredDizzy() {
		if(freezeAura.IsActive)
			freezeAura.EndFreezeAura();
	}
	#endregion

	public override void SetUpToTarget( Transform target ) {}
	#endregion

	#region Enemy Action

	public override void ChosenToAct()
	// --------------------------------------------------------------------------------
	{
		// Locked-out actors and those spawning, dizzy or thrown in the current mode ignore
		// selection; otherwise selection leads straight into an alert.
		if (!isLockedOut) {
			GameMode gameMode = GameModeManager.instance.gameMode;
			if ((gameMode == GameMode.Action && 
				stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn &&
				stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy &&
				stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown)  
		    
			    	 || (gameMode == GameMode.Puzzle && 
				puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN && 
				puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN)) {
				base.ChosenToAct();
				AlertEnemy();
			}
		}
	}

	public override void AlertEnemy() 
	// --------------------------------------------------------------------------------
	{ 
		if (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage) { return; }

		// Nothing happens in Action mode; in Puzzle mode the alert state plays the attack intro
		// and then its loop.
		if (GameModeManager.instance.gameMode == GameMode.Puzzle) {
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_blueice_startcast", GFAudioManager.SFX_GROUP);
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.ALERT, "AttackIntro", "AttackIntroLoop");
		}
	}

	public override void StartMove_PuzzleMode( Vector2 gridPos )
	// --------------------------------------------------------------------------------
	{
		if (!isLockedOut) {
			base.StartMove_PuzzleMode(gridPos);
			// Marked unfinished before the state change, so the turn waits for the move to
			// complete.
			HasFinishedAllActions = false;
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, gridPos);
		}
	}

	public override void StartAttack_PuzzleMode()
	// --------------------------------------------------------------------------------
	{
		// Actors exiting the stage do not start an attack.
		if (!isLockedOut && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage) {
			base.StartAttack_PuzzleMode();
			
			HasFinishedAllActions = false;
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING);
		}
	}

	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	// --------------------------------------------------------------------------------
	{
		// Get direction from current position to target position
		Grid2D grid 			= gameGrid.grid;
		// The target direction is turned into a grid step, which is added up to distToMove times:
		// 1 tile while the aura is active, otherwise moveDistPuzzle.
		Point directionToTarget = grid.WorldToGridDirection( (target.position - transform.position).normalized );
	
		// Check a few spots around the enemy for obstructions
		int distToMove = freezeAura.IsActive ? moveDistPuzzleAuraActive : moveDistPuzzle;
		Point startPos = gameGrid.grid.WorldToGridPosition( transform.position );
		Point pointOn  = startPos;
		Point nextPointOn = startPos;

		// A blocked tile does not stop the loop, so the result can skip past it. For example,
		// stepping (1,0) from (4,4) past an Enemy on (5,4) with (6,4) and (7,4) empty returns
		// (7,4).
		for (int count = 0; count < distToMove; count++) {
			nextPointOn = nextPointOn + directionToTarget;
			
			GameGridTileData tileData = gameGrid.GetDataAtGridPosition(nextPointOn);
			
			// A null tile means the step left the grid; the last valid point is kept.
			if (tileData == null) { break; }
			
			if (tileData.topObject == null) { 
				pointOn = nextPointOn; 
			}
			else {
				// Occupied tiles still count when the occupant has none of the four tags and is
				// not static.
				if (	!tileData.topObject.tag.Equals("Enemy")
					&& 	!tileData.topObject.tag.Equals("TileEffector")
				  	&& 	!tileData.topObject.tag.Equals("Interactable") 
				  	&& 	!tileData.topObject.tag.Equals("Player")
				  	&& 	!tileData.topObject.isStatic) {
					pointOn = nextPointOn; 
				}
			}
		}
		
		return pointOn;
	}

	// Call this when you want the Entity to take damage
	protected override void DamageTaken( DamageInfo damageInfo )
	// --------------------------------------------------------------------------------
	{
		// Damage cancels a mode transition still waiting, as well as any pending action.
		StopCoroutine("DelayedGameModeChanged");
		CancelChosenToAct();

		// Only super-combo hits end the aura.
		if(damageInfo.damageType == DamageType.SuperCombo || damageInfo.damageType == DamageType.SuperComboFinalHit) //Super Combo Final
			freezeAura.EndFreezeAura();

		// Unlike the base hurt check, this one also ignores hits while moving.
		if (stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy 
		 && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown
		 && stateMachine.CurrentBehaviorType != AIBehaviorType.Move
		 && !CanBeCountered()) {
			stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, damageInfo);
		}
	}

	protected override void HandleGameModeChanged( GameMode newGameMode )
	// --------------------------------------------------------------------------------
	{
		// The string form of starting and stopping is what lets each new change cancel the earlier
		// waiting coroutine.
		StopCoroutine("DelayedGameModeChanged");

		if (gameObject.activeInHierarchy) {
			StartCoroutine("DelayedGameModeChanged", newGameMode);
		}
	}

	IEnumerator DelayedGameModeChanged(GameMode newGameMode)
	// --------------------------------------------------------------------------------
	{
		yield return new WaitForEndOfFrame();

		// && binds before ||: in fusion, or (exiting the stage in Action mode with an active
		// behaviour) aborts the transition.
		if (InFusionProcess || stateMachine.CurrentBehaviorType ==	AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive) {
			CancelChosenToAct();
			yield break;
		}

		stateMachine.DisableAllBehavior();
		puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
		StopPhysicsMove();

		// Both modes use the same animations, and there is no flip bonus here.
		string transitionAnim = (newGameMode == GameMode.Action) ? "Transition" : "Transition";
		string idleAnim 	  = (newGameMode == GameMode.Action) ? "Idle" : "Idle";
		if (!isDead) {
			animationController.PlayFromFrame(transitionAnim, 0, true);
			animationController.AddToQueue(idleAnim);
		}

		// Wait for animation to end.
		float timer = 0.0f;
		// The wait is counted in frame time up to the transition clip's length.
		while (timer < animationController.GetClipByName(transitionAnim).animation.duration) { //Keep track of the duration instead coroutine
			timer += Time.deltaTime;
			yield return null;
		}

		// If one of these puzzle states was entered during the wait, it keeps control.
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
	#endregion

	#region Animation Setting Moment Functions
	public void CreateFreezeAura()
	// --------------------------------------------------------------------------------
	{
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_blueice_casticespell", GFAudioManager.SFX_GROUP);
		// The hit collider stays off for as long as the aura is up.
		targetCollider.SetActive(false);
		freezeAuraObj.SetActive(true);

		// The radii passed in are the ones SpawnSetUp stored.
		freezeAuraObj.GetComponent<FreezeAura>().Init(this, auraRadius, auraRadiusPuzzle);
	}
	
	public void EndedFreezeAura()
	// --------------------------------------------------------------------------------
	{
		targetCollider.SetActive(true);
		
		// In Action mode the actor returns to Idle unless it is dizzy or thrown; in Puzzle mode it
		// returns to IDLE unless it is bumped, thrown or dizzy.
		if (GameModeManager.instance.gameMode == GameMode.Action) {
			if (stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy
			 && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown) {
				stateMachine.DisableAllBehavior();
				stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true, true);
			}
		} //End Action Mode
		else if (GameModeManager.instance.gameMode == GameMode.Puzzle 
			&& puzzleStateMachine.activeStateName != PPGirlAIStateNames.BUMP 
            && puzzleStateMachine.activeStateName != PPGirlAIStateNames.THROWN 
            && puzzleStateMachine.activeStateName != PPGirlAIStateNames.THROWN_LOOP
            && puzzleStateMachine.activeStateName != PPGirlAIStateNames.DIZZY) { //Puzzle Mode
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
		}
	}
	#endregion

	#region Helper Functions

	/////////// Freeze Functions
	public FreezeAura FreezeAura { get { return freezeAura; } }

	/// <summary>Called from the Transforming Spawner to setup specific values for the Blue Freezer</summary>
	public void SpawnSetUp(float newAuraRadius, int newAuraRadiusPuzzle, MoveType newMoveType) 
	// --------------------------------------------------------------------------------
	{
		// Non-positive values fall back to 80 world units and 1 tile.
		if (newAuraRadius <= 0) newAuraRadius = 80; //In case the wrong value is set, default to 80
		if (newAuraRadiusPuzzle <= 0) newAuraRadiusPuzzle = 1;
		
		auraRadius = newAuraRadius;
		auraRadiusPuzzle = newAuraRadiusPuzzle;		
		moveType = newMoveType;
	}

	#endregion

	#region Ovverides

	public override void Die( bool animateDeath ) 
	// --------------------------------------------------------------------------------
	{ 
		// The aura is ended before base death handling runs.
		freezeAura.EndFreezeAura();
		base.Die(animateDeath);
	}
	
	public override bool CanBeCountered() { return false; }

	#endregion //Overrides
	

	#region In Range to Attack Check Puzzle
	
	public override bool InRangeToAttackPuzzle() {
		// No new attack is reported while an aura is already up.
		if(freezeAura.IsActive)
			return false;
		
		Point position = GameGrid.instance.grid.WorldToGridPosition(transform.position);
		// The search reaches two tiles past the aura; a puzzle radius of 1 searches radius 3 and
		// looks for a living Player.
		GameGridObject[] objectsInRange = GameGrid.instance.GetAllObjectsInRadiusOfPosition(position, auraRadiusPuzzle + 2, false);
		foreach(GameGridObject g in objectsInRange) {
			if(g.tag == "Player" && EnemyAIManager.instance.IsPPGAlive(g.transform)) {
				return true;
			}
		}
        return false;
	}
	#endregion


	#region Danger Tiles

	/// <summary>
	/// true marks a square of tiles around the enemy as dangerous for this actor; false removes
	/// every tile registered for it.
	/// </summary>
	public override void SetDangerTiles(bool isDangerous) { 
		if(isDangerous) {
			Point point = new Point();
			Point enemyPoint = GameGrid.instance.grid.WorldToGridPosition(transform.position);

			List<GameGridTileData> tilesToSetDangerous = new List<GameGridTileData>();
			// The square covers (2r+1)² tiles, so r = 1 gives 9, centred on the enemy's own tile.
			for(int i = enemyPoint.x - auraRadiusPuzzle; i <= enemyPoint.x + auraRadiusPuzzle; i++) {
				for(int j = enemyPoint.y - auraRadiusPuzzle; j <= enemyPoint.y + auraRadiusPuzzle; j++) {
					point.x = i;
					point.y = j;
					GameGridTileData tile = GameGrid.instance.GetDataAtGridPosition(point);
					tilesToSetDangerous.Add(tile);
				}
			}
			GameGrid.instance.SetTilesDangerous(this, tilesToSetDangerous);
		}
		else
			GameGrid.instance.RemoveTilesAsDangerous(this);
	}
	#endregion
}

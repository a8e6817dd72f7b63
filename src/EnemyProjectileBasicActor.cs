/*
 * Runs a ranged enemy in action and puzzle modes. In action mode, a hit retargets it to the
 * attacker, restarts a timer that clears its being-attacked flags, cancels its turn and sends it
 * to Hurt, unless a non-interruptible attack is already under way. AlertEnemy attacks the current
 * target, or a random player if that target is dead. In puzzle mode it works on grid cells in a
 * plus shape of puzzleAttackRange around its own cell; the same scan decides range, picks the
 * target passed to ATTACKING and marks danger tiles. A game-mode change is handled at the end of
 * the frame: a transition clip plays, then BehaviorModeTransition is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyProjectileBasicActor : EnemyActor 
{
	/// <summary>
	/// Reach in cells along each axis: 3 means up to 3 cells left, right, up and down.
	/// </summary>
	public int puzzleAttackRange = 3;


	/// <summary>
	/// Reset to 0 in OnEnable and summed per hit in DamageTaken.
	/// </summary>
	public float damageTaken;
	public float damageTakenBeforeKnockback = 15;

	[Range(0,1), Tooltip("Percent chance to be dizzed by normal combat")]
	public float percentChanceToDizzy = 0.2f;
	[Range(0,1), Tooltip("The enemy must be below this percentage of health before they can be dizzied by normal combat")]
	public float healthPercentBeforeAllowedToBeDizzy= 0.75f;//enemies only get dizzied by default when they are below this percent of health


	/// <summary>
	/// Reused by SetDangerTiles and cleared on each call.
	/// </summary>
	List<GameGridTileData> dangerousTiles = new List<GameGridTileData>();

	/// <summary>
	/// Handle to the running ResetBeingAttack, so a new hit or an attack can stop its timer.
	/// </summary>
	private IEnumerator beingAttackCoroutine;

	protected override void Awake()
	{
		base.Awake();

		//puzzle mode behaviors
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MOVING, new MoveToGridPosBehavior(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.ALERT, new EnemyAlert_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.ATTACKING, new ProjectileAttackPuzzleBehavior(this));

	}
	protected override void OnEnable()
	{
		base.OnEnable();
		damageTaken = 0;
	}
	protected override void HandleGameModeChanged(GameMode newGameMode)
	{
		// Started and stopped by name, as StopCoroutine(string) requires, so a quick second mode
		// change cancels the first pending handler.
		StopCoroutine("DelayedGameModeChanged");
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine("DelayedGameModeChanged", newGameMode);
		}

	}

	private IEnumerator DelayedGameModeChanged(GameMode newGameMode)
	{
		yield return new WaitForEndOfFrame();

		// Parsed as InFusionProcess || (exiting the stage in action mode with an active behavior);
		// either case only cancels the turn.
		if(InFusionProcess || stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive)
		{
			CancelChosenToAct();
		}
		else
		{
			// Otherwise all behavior, the puzzle state and physics motion are stopped before the
			// transition.
			stateMachine.DisableAllBehavior();
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL, new object[]{});
			StopPhysicsMove();

			if(!isDead)
			{
				//have enemy play transition gem out in frame
				animationController.PlayFromFrame("Transition",0, true);

				// Both branches queue Idle after Transition.
				if(newGameMode == GameMode.Action)
				{
					animationController.AddToQueue("Idle");
				}
				else
				{
					animationController.AddToQueue("Idle");
				}
			
			}
			//wait for gem to finish animation
			float timer = 0;
			// Waits for the clip's duration using Time.deltaTime, even when the enemy is dead and
			// Transition was not played.
			while(timer < animationController.GetClipByName("Transition").animation.duration)
			{
				timer += Time.deltaTime;
				yield return null;
			}
			
			// Skips BehaviorModeTransition while a match, alert, throw or bump state is active.
			if(!_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH) &&
			   !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH_BEAM) &&
			   !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.CHECK_MATCH) &&
			   !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.ALERT) &&
			   !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN) &&
			   !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN_LOOP) &&
			   !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.BUMP))//don't disrupt these
			{
				BehaviorModeTransition();
			}
		}
	}
	protected override void DamageTaken(DamageInfo damageInfo)
	{
		// Smashdown and Laser always go through; other damage is ignored once an attack has
		// started that cannot be interrupted.
		if(stateMachine.CurrentBehaviorType == AIBehaviorType.Attack &&
			damageInfo.damageType != DamageType.Smashdown && 
			damageInfo.damageType != DamageType.Laser
			) //if this is any other type of damage then SmashDown
		{
			var b = (ProjectileAttackBehavior)stateMachine.GetBehavior(AIBehaviorType.Attack);
			if(b.attackStarted && b.cannotBeInterrupted) //if it is jumping and not smashdown, dont hurt theenemy
			{
				return;
			}
		}
		
		// Retargets to the attacker only when a target is already held.
		if(targetPPG != null && damageInfo.attacker != null)
		{
			targetPPG = damageInfo.attacker.transform;
		}
		
		CheckAttackHitBy(damageInfo);

		// Restarting the reset coroutine makes each hit extend the being-attacked window.
		if(beingAttackCoroutine != null)
		{
			StopCoroutine(beingAttackCoroutine);
		}
		beingAttackCoroutine = ResetBeingAttack();
		
		StartCoroutine(beingAttackCoroutine);
		CancelChosenToAct();

		damageTaken += damageInfo.damage;

		if(health.CurrentHealth < health.MaxHealth * healthPercentBeforeAllowedToBeDizzy && UnityEngine.Random.value < percentChanceToDizzy && stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy)
		{
		}
		// Hurt is skipped while dizzy or thrown.
		if(stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown)
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, new object[]{damageInfo});
		}
	}

	private IEnumerator ResetBeingAttack()
	{
		// Waits 1.5 seconds, then waits until any attack or hurt ends before clearing both flags.
		yield return new WaitForSeconds(1.5f);
		while(stateMachine.CurrentBehaviorType == AIBehaviorType.Attack || stateMachine.CurrentBehaviorType == AIBehaviorType.Hurt) //if it is attacking wait until it is finished
		{
			yield return null;
		}
		beingAutoAttacked = false;
		beingManualAttacked = false;
	}
	
	public override void ChosenToAct ()
	{
		// Action mode blocks spawn, dizzy and thrown; puzzle mode blocks spawn and spawn-in; a
		// lock-out blocks both.
		if(!isLockedOut && ((GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy 
			&& stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown)
			|| (GameModeManager.instance.gameMode == GameMode.Puzzle && puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN 
			    && puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN)))
		{
			base.ChosenToAct();
			AlertEnemy();
		}
	}
	
	public override void AlertEnemy()
	{
		if(stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage)
		{
			return;
		}
		if(GameModeManager.instance.gameMode == GameMode.Action)
		{
			if(targetPPG != null && !isDead)
			{
				// Replaces a dead target with a random one; the pending reset is stopped so it
				// cannot clear the being-attacked flags during this attack.
				if(targetPPG.GetComponent<Actor>().isDead)
				{
					targetPPG = EnemyAIManager.instance.GetRandomPPG();
				}
				if(beingAttackCoroutine != null)
				{
					StopCoroutine(beingAttackCoroutine);
				}
				stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, new object[]{targetPPG});
			}
		}
		else if(GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.ALERT, new object[]{});
		}
	}
	
	public override void StartAttack_PuzzleMode()
	{
		if(!isLockedOut && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
		{

			base.StartAttack_PuzzleMode();
			HasFinishedAllActions = false;
			// GetTargetInRangePuzzle returns null when no living player is in range.
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING, new object[]{GetTargetInRangePuzzle()});
		}
	}
	public override void StartMove_PuzzleMode(Vector2 gridPos)
	{
		if(!isLockedOut)
		{
			base.StartMove_PuzzleMode(gridPos);
			HasFinishedAllActions = false;
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[]{gridPos});
		}
	}
	
	public override void SetUpToTarget (Transform target)
	{
		if(GameModeManager.instance.gameMode == GameMode.Action)
		{
			if(targetPPG != null && 
					stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn &&
			   		stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt &&
			   !isDead)
			{
				stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, new object[]{target});
			}
			else if(stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn) //catches the enemy before it starts acting
			{
				StartCoroutine(SetUpToTargetOnceISpawn(target));
			}

		}
	}
	private IEnumerator		SetUpToTargetOnceISpawn(Transform target)
	{
		while(stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
		{
			yield return null;
		}
		SetUpToTarget(target);
	}
	
	public override bool CanBeCountered()
	{
		// Counterable only during an Attack behavior flagged counterable and while a target is
		// held.
		if(stateMachine.CurrentBehavior.BehaviorType == AIBehaviorType.Attack && 
			((ProjectileAttackBehavior)stateMachine.CurrentBehavior).counterable && 
			targetPPG != null)
		{
			return true;
		}
		return false;
	}
	public override bool InRangeToAttackPuzzle()
	{
		Point enemyPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);
		
		Point p;
		p = new Point();
		// Scans a (2r+1) square but keeps cells on the enemy's row or column: r = 3 gives 13
		// cells, its own included.
		for(int xx = enemyPos.x - puzzleAttackRange; xx <= enemyPos.x + puzzleAttackRange; ++xx)
		{
			for(int yy = enemyPos.y - puzzleAttackRange; yy <= enemyPos.y + puzzleAttackRange; ++yy)
			{
				
				p.x = xx;
				p.y = yy;
				
				if(p.x == enemyPos.x || p.y == enemyPos.y)
				{
					GameGridObject g = GameGrid.instance.GetObjectAtGridPosition(p);
					
					if(g != null && g.tag == "Player" && EnemyAIManager.instance.IsPPGAlive(g.transform))
					{
						return true;
					}
					
				}
			}
		}
		return false;
	}
	
	public Transform GetTargetInRangePuzzle()
	{
		// Same scan as InRangeToAttackPuzzle; the first living Player found, by lowest x and then
		// lowest y, is returned.
		Point enemyPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);
		
		Point p;
		p = new Point();
		for(int xx = enemyPos.x - puzzleAttackRange; xx <= enemyPos.x + puzzleAttackRange; ++xx)
		{
			for(int yy = enemyPos.y - puzzleAttackRange; yy <= enemyPos.y + puzzleAttackRange; ++yy)
			{
				
				p.x = xx;
				p.y = yy;
				
				if(p.x == enemyPos.x || p.y == enemyPos.y)
				{
					GameGridObject g = GameGrid.instance.GetObjectAtGridPosition(p);
					
					if(g != null && g.tag == "Player" && EnemyAIManager.instance.IsPPGAlive(g.transform))
					{
						return g.transform;
					}
					
				}
			}
		}
		return null;
	}
	
	
	
	public Vector3 FindPositionNearPPG(Transform ppg)
	{
		Transform p = ppg;
		
		Vector3 pos  = new Vector3();
		pos.x = p.position.x + UnityEngine.Random.Range(45f, 100f)*Mathf.Cos(UnityEngine.Random.Range(0f,360f));
		pos.y = p.position.y + UnityEngine.Random.Range(45f, 100f)*Mathf.Sin(UnityEngine.Random.Range(0f,360f));
		pos.z = 0;
		
		return pos;
	}
	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	{
		Vector3 dir = (target.position - transform.position).normalized;
		
		Point gridDir = gameGrid.grid.WorldToGridDirection(dir);

		// Diagonals become vertical steps: a grid direction of (1,1) becomes (0,1).
		if(gridDir.x != 0 && gridDir.y != 0)
		{
			gridDir.x = 0;
		}

		//apply it on the new tile
		Point pointToMoveTo = gameGrid.grid.WorldToGridPosition(transform.position) + gridDir;
		
		return pointToMoveTo;
	}

	public override void SetDangerTiles(bool isDangerous)
	{
		if(isDangerous)
		{
			Point p;
			p = new Point();
			Point enemyPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);
			// Holds the enemy's own tile plus every plus-shape cell that the loop visits.
			dangerousTiles.Clear();
			
			dangerousTiles.Add(GameGrid.instance.GetDataAtGridPosition(enemyPos));
			
			for(int xx = enemyPos.x - puzzleAttackRange; xx <= enemyPos.x + puzzleAttackRange; ++xx)
			{
				for(int yy = enemyPos.y - puzzleAttackRange; yy <= enemyPos.y + puzzleAttackRange; ++yy)
				{
					p.x = xx;
					p.y = yy;
					
					if(p.x == enemyPos.x || p.y == enemyPos.y)
					{
						GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(p);
						
						dangerousTiles.Add(tileData);
					}
				}

			}
			
			// Registered under this enemy, so the false branch removes the marks by owner.
			GameGrid.instance.SetTilesDangerous(this, dangerousTiles);
		}
		else
		{
			GameGrid.instance.RemoveTilesAsDangerous(this);
		}
		
	}
}

/*
 * Drives a large melee enemy in two modes. In action mode it picks a player target and switches
 * its behavior state machine between MoveToTarget and Attack, depending on whether the target is
 * within attackRange. In puzzle mode, grid moves, alerts and attacks go through a separate
 * named-state machine whose states are registered in Awake. On enable it waits for the end of the
 * frame, registers itself with the tutorial and, unless a fusion spawned it, looks for a target.
 * On death it plays its clip, spawns effects and one eye cube per fused enemy, then pools itself.
 */
using UnityEngine;
using System.Collections;

public class EnemyMeleeGiantActor : GiantEnemyActor 
{
	/// <summary>
	/// World-unit distance checked with &lt;= in InRangeToAttackAction, so a target exactly 50
	/// units away counts as in range.
	/// </summary>
	public float attackRange = 50f;
	protected override void Awake()
	{
		base.Awake();
		//puzzle mode behaviors
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MOVING, new MoveToGridPosBehavior(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.ALERT, new EnemyAlert_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.ATTACKING, new MeleeAttackPuzzleBehavior(this));

	}

	/// <summary>
	/// Empty override: a game-mode change triggers no reaction in this enemy.
	/// </summary>
	protected override void HandleGameModeChanged(GameMode newGameMode)
	{

	}

	protected override void	OnEnable()
	{
		base.OnEnable();
		StartCoroutine(Initialize());
	}
	private IEnumerator		Initialize()
	{
		// Deferred to the end of the frame, so tutorial registration and targeting run after
		// OnEnable has returned.
		yield return new WaitForEndOfFrame();
		Tutorial.instance.giantEnemyActor = this;
		Tutorial.instance.SetTutorial(Tutorial.Step.BigEnemy);

		// Giants produced by a fusion skip the automatic target search here.
		if(!spawnedByFusion)
		{
			PursueNewTarget(null);
		}
	}
	public override bool InRangeToAttackPuzzle()
	{
		return false;
	}
	public bool InRangeToAttackAction(Transform target)
	{
		if(Vector3.Distance(target.position, transform.position) <= attackRange )
		{
			return true;
		}
		return false;
	}
	
	protected override void DamageTaken(DamageInfo damageInfo)
	{
		// Only super combo hits, final hit included, move the giant into Hurt; every other damage
		// type leaves the current behavior running.
		if(damageInfo.damageType == DamageType.SuperCombo || 
			damageInfo.damageType == DamageType.SuperComboFinalHit )
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, new object[]{damageInfo});
		}
	}
	
	public override void PursueNewTarget(Transform specificTarget = null)
	{
		//for action only
		if(specificTarget == null && targetPPG == null || (targetPPG != null && targetPPG.GetComponent<PPGirl>().isDead) )
		{
			targetPPG = EnemyAIManager.instance.GetRandomPPG();
		}
		
		else if(specificTarget)
		{
			targetPPG = specificTarget;
		}
		
		// Attack when within attackRange, otherwise MoveToTarget; if GetRandomPPG returned null,
		// neither behavior is started.
		if(targetPPG != null)
		{
			if(InRangeToAttackAction(targetPPG))
			{
				stateMachine.GetBehavior(AIBehaviorType.Attack).DisableBehavior();
				stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, new object[]{targetPPG});
			}
			else
			{
				stateMachine.GetBehavior(AIBehaviorType.MoveToTarget).DisableBehavior();
				stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, new object[]{targetPPG});
			}
		}
	}
	public override void SetUpToTarget (Transform target)
	{
		if(GameModeManager.instance.gameMode == GameMode.Action)
		{
			// Moves toward the passed target, not targetPPG, and only while a target is held and
			// the giant is not spawning, hurt or dead.
			if(targetPPG != null && 
					stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn &&
					stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt &&
					!isDead)
			{
				stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, new object[]{target});
			}
			else if(stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn) //catches the giant enemy before it starts acting
			{
				// Polls each frame until Spawn ends, then calls SetUpToTarget again; a hurt or
				// dead giant is left alone.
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
	
	public override void ChosenToAct ()
	{
		// Ignored while locked out, or while spawning, spawning in, dizzy or thrown in either
		// state machine.
		if(!isLockedOut && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn
			&& puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN && 
			puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN &&
			stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy && 
			stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown )
		{
			base.ChosenToAct();
			AlertEnemy();
		}
	}
	public override void StartMove_PuzzleMode(Vector2 gridPos)
	{
		if(!isLockedOut)
		{
			base.StartMove_PuzzleMode(gridPos);
			// Marked unfinished before entering MOVING, so the turn does not read as complete
			// while the move runs.
			HasFinishedAllActions = false;
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[]{gridPos});
		}
	}
	public override void StartAttack_PuzzleMode()
	{
		if(!isLockedOut && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
		{
			base.StartAttack_PuzzleMode();
			HasFinishedAllActions = false;
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING, new object[]{});
		}
	}
	
	/// <summary>
	/// Action mode attacks targetPPG with no range check; puzzle mode only enters ALERT.
	/// </summary>
	public override void AlertEnemy()
	{
		if(GameModeManager.instance.gameMode == GameMode.Action)
		{
			if(targetPPG != null)
			{
				stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, new object[]{targetPPG});
			}
		}
		else if(GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.ALERT, new object[]{});
		}
	}
	public override bool CanBeCountered()
	{
		return false;
	}
	public override void ForceIdleState()
	{
		// Action mode does nothing; puzzle idle is skipped during MATCH or while exiting the
		// stage.
		if(GameModeManager.instance.gameMode == GameMode.Action)
		{
		}
		else if(GameModeManager.instance.gameMode == GameMode.Puzzle &&
		        puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH &&
		        stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
		{
			animationController.Play("Idle");
			puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE, new object[]{});
		}
	}
	public Vector3 FindPositionNearPPG(Transform ppg)
	{
		Transform p = ppg;
		
		Vector3 pos  = new Vector3();
		// Radius (45 to 100) and angle are drawn separately for x and y; Mathf.Cos and Mathf.Sin
		// read the angle in radians.
		pos.x = p.position.x + UnityEngine.Random.Range(45f, 100f)*Mathf.Cos(UnityEngine.Random.Range(0f,360f));
		pos.y = p.position.y + UnityEngine.Random.Range(45f, 100f)*Mathf.Sin(UnityEngine.Random.Range(0f,360f));
		pos.z = 0;
		
		return pos;
	}
	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	{
		Vector3 dir = (target.position - transform.position).normalized;
		
		// One grid step from the current tile toward the target; no axis is zeroed, so both may
		// change at once.
		Point gridDir = gameGrid.grid.WorldToGridDirection(dir);
		
		//apply it on the new tile
		Point pointToMoveTo = gameGrid.grid.WorldToGridPosition(transform.position) + gridDir;
		
		return pointToMoveTo;
	}

	public override void SetDangerTiles(bool isDangerous)
	{

	}
	protected override IEnumerator DeathAnimation()
	{
		animationController.Play("Death", true);
		// Polls each frame until the Death clip stops or another clip replaces it.
		while(animationController.animator.isPlaying && animationController.currentClip.name.Equals("Death"))
		{
			yield return null;
		}
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purplegiant_death", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		GameObject matchParticle = ObjectPool.GetObjectFromResource("Prefabs/FX/PurpleLarge_DeathExplosion", animationController.transform.position, true);
		// One eye cube per fused enemy, tinted for the purple or orange big type; zero fused
		// spawns none.
		for(int ii = 0; ii < enemiesFused; ++ii)
		{
			GameObject eyeCube = ObjectPool.GetObjectFromResource("Prefabs/FX/EyeCube", animationController.transform.position, true);
			
			if(enemyType == EnemyType.PurpleBig)
			{
				eyeCube.GetComponent<EyeCubeDeath>().UpdateToColorType(EyeCube.Type.Purple);
			}
			if(enemyType == EnemyType.OrangeBig)
			{
				eyeCube.GetComponent<EyeCubeDeath>().UpdateToColorType(EyeCube.Type.Orange);
			}
			eyeCube.GetComponent<EyeCubeDeath>().Initialize(transform);
		}
		animationController.animator.sortingOrder = 0;
		// Removed from the big enemy list before the object goes back to the pool.
		EnemyAIManager.instance.bigEnemyList.Remove(GetComponent<GameGridObject>());
		ObjectPool.PoolObject(gameObject, false);
	}

}

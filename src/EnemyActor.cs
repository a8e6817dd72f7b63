using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Base for every enemy. In Action mode the EnemyAIManager gives it a target (SetTarget,
/// SetUpToTarget) and picks it to act (ChosenToAct, which alerts it); in Puzzle mode it takes part
/// in the enemy turns: chosen enemies alert on one turn, then attack (StartAttack_PuzzleMode) or
/// move (StartMove_PuzzleMode) on the next, and a turn ends once every enemy HasFinishedAllActions.
/// Its Health drives DamageTaken and Die; its puzzle state machine gets the states every enemy
/// shares, and each kind adds or replaces its own in Awake.
/// </summary>
public abstract class EnemyActor : Actor
{
	#region Inspector Properties

	public EnemyType enemyType;
	public EnemyColor colorType;

	public int scoreReward;

	/// <summary>
	/// Points this enemy gives when a flip of the device catches it.
	/// </summary>
	public int flipBonusScore;

	/// <summary>
	/// Matches it takes to kill this enemy in Puzzle mode; each match before the last only damages.
	/// </summary>
	public int matchesToKill = 1;

	/// <summary>
	/// Cleared while an attack must not be knocked about (latching), then set again.
	/// </summary>
	public bool canBePushedBack = true;

	/// <summary>
	/// Whether a heroine's hits on this enemy may pause the game for impact.
	/// </summary>
	public bool allowHitPause;

	/// <summary>
	/// Whether enemies of its colour may fuse with it into a giant.
	/// </summary>
	public bool canFuse;

	/// <summary>
	/// Plays the combo pop on death in Puzzle mode too.
	/// </summary>
	public bool forceComboParticle;

	/// <summary>
	/// Sound names under Audio/Sound/, one picked at random when the enemy dies.
	/// </summary>
	public string[] deathSfx = new string[0];

	/// <summary>
	/// Colour of the explosion particle of the death animation.
	/// </summary>
	public Color tintColorOfDeathAnim;

	/// <summary>
	/// Materials the combo pop particle takes in this enemy's colour.
	/// </summary>
	public Material popGooMaterial;
	public Material popGooSubEmitterMaterial;

	/// <summary>
	/// Prompt shown while the enemy can be countered (tap it), its glow, the collider a counter
	/// needs and the ping over it.
	/// </summary>
	public GameObject tapObject;
	public GameObject overlayObject;
	public GameObject counterColliderObject;
	public GameObject counterPing;

	/// <summary>
	/// Match shield the enemy spawns with; none when unset.
	/// </summary>
	public GameObject matchShieldPrefab;

	#endregion

	#region Public Properties

	[HideInInspector] public bool beingAutoAttacked;
	[HideInInspector] public bool beingManualAttacked;

	/// <summary>
	/// Set by ElectricBoxCollider while the enemy stands in an electric box's field.
	/// </summary>
	[HideInInspector] public bool touchingElectricity;

	/// <summary>
	/// Makes the puzzle spawn state finish at once instead of waiting for the next enemy turn.
	/// </summary>
	[HideInInspector] public bool forceIdle;

	public bool BeingCountered { get; set; }

	public bool IsChosenToAct { get; private set; }

	/// <summary>
	/// Set while a tutorial holds the enemy out of the turns.
	/// </summary>
	public bool IsLockedOut { get; set; }

	/// <summary>
	/// False while the enemy is busy with its part of an enemy turn.
	/// </summary>
	public bool HasFinishedAllActions { get; set; }

	public bool SuperSpeedMatched { get; set; }

	public int CurrentMatchesToKill { get; set; }

	/// <summary>
	/// The heroine whose throw or matrix attack sent this enemy flying.
	/// </summary>
	public PPGirl PPGThrownBy { get; set; }

	/// <summary>
	/// The core member of a fused group, which the giant stands for.
	/// </summary>
	public bool IsFused { get; set; }

	/// <summary>
	/// From being picked for a fusion until it leaves the stage into the giant.
	/// </summary>
	public bool InFusionProcess { get; private set; }

	public bool AllowedToFuse
	{
		get { return canFuse && !IsFused && !InFusionProcess && !isDead; }
	}

	/// <summary>
	/// Only enemies with a puzzle attack state attack; the others only move.
	/// </summary>
	public bool HasAnAttack
	{
		get { return _puzzleStateMachine.GetState(PPGirlAIStateNames.ATTACKING) != null; }
	}

	public Transform TargetPPG
	{
		get { return targetPPG; }
	}

	public GameGridObject GameGridObject
	{
		get { return gameGridObject; }
	}

	public bool HasMatchShield
	{
		get { return matchShield != null && matchShield.health.IsAlive; }
	}

	#endregion

	#region Protected Properties

	protected Transform targetPPG;
	protected GameGrid gameGrid;
	protected GameGridObject gameGridObject;
	protected Rigidbody2D rigidbody2d;

	/// <summary>
	/// A locked-out, fusing or dead enemy takes no part in turns.
	/// </summary>
	protected bool isLockedOut
	{
		get { return IsLockedOut || InFusionProcess || isDead; }
	}

	/// <summary>
	/// An attack needs the order to act, given by ChosenToAct.
	/// </summary>
	protected bool AllowAttack
	{
		get { return IsChosenToAct && !isLockedOut; }
	}

	#endregion

	private MatchShield matchShield;

	#region Unity Functions

	protected override void Awake()
	{
		base.Awake();

		gameGridObject = GetComponent<GameGridObject>();
		rigidbody2d = GetComponent<Rigidbody2D>();

		// The states every enemy shares; each kind adds ALERT, MOVING and ATTACKING and may
		// replace these.
		_puzzleStateMachine.AddState(PPGirlAIStateNames.IDLE, new EnemyIdle_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN, new Spawn_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN_IN, new SpawnIn_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN, new Thrown_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN_LOOP, new ThrownLoop_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.BUMP, new Bump_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.CAUGHT, new Caught_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.CHECK_MATCH, new CheckMatch_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MATCH, new Match_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MATCH_BEAM, new MatchBeam_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MATCH_DAMAGED, new Match_Damaged_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.DIZZY, new Dizzy_Behavior_Puzzle(this));

		health.onDamageTaken += HandleDamageTaken;
		health.onDeath += HandleDeath;
	}

	/// <summary>
	/// Enemies are pooled, so every enable starts a fresh life. In Puzzle mode the Action spawn
	/// behavior is skipped and the puzzle spawn state runs at the end of the frame, once the
	/// spawner has placed the enemy.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		health.Revive();

		stateMachine.SetAbleToChangeState(true);
		IsChosenToAct = false;
		IsLockedOut = false;
		HasFinishedAllActions = true;
		InFusionProcess = false;
		IsFused = false;
		BeingCountered = false;
		SuperSpeedMatched = false;
		beingAutoAttacked = false;
		beingManualAttacked = false;
		touchingElectricity = false;
		CurrentMatchesToKill = matchesToKill;
		PPGThrownBy = null;
		targetPPG = null;

		if (GameModeManager.instance != null && GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			StopDelayedBehaviorSwitch();
			StartCoroutine(DelayedPuzzleSpawn());
		}
	}

	protected override void Start()
	{
		base.Start();

		gameGrid = GameGrid.instance;
		_gameModeManager.GameModeChanged += HandleGameModeChanged;
	}

	protected virtual void OnDestroy()
	{
		if (_gameModeManager != null)
		{
			_gameModeManager.GameModeChanged -= HandleGameModeChanged;
		}
	}

	IEnumerator DelayedPuzzleSpawn()
	{
		yield return new WaitForEndOfFrame();
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.SPAWN);
	}

	#endregion

	#region Enemy Hooks

	/// <summary>
	/// Every enemy reacts to a device flip in its own way; most wait for the end of the frame, play
	/// their transition and call BehaviorModeTransition.
	/// </summary>
	protected abstract void HandleGameModeChanged(GameMode newGameMode);

	/// <summary>
	/// A hit that the enemy survived; a killing hit goes to Die instead.
	/// </summary>
	protected abstract void DamageTaken(DamageInfo damageInfo);

	public abstract void AlertEnemy();

	public abstract bool CanBeCountered();

	public abstract bool InRangeToAttackPuzzle();

	public abstract void SetUpToTarget(Transform target);

	/// <summary>
	/// Marks (true) or clears (false) the tiles the enemy's puzzle attack would hit.
	/// </summary>
	public abstract void SetDangerTiles(bool isDangerous);

	/// <summary>
	/// The grid cell the enemy steps to on a puzzle move toward the target.
	/// </summary>
	public abstract Point GetMovePositionTowardTarget_Puzzle(Transform target);

	/// <summary>
	/// After a flip: the new mode's idle, the behavior in Action mode or the state in Puzzle mode.
	/// </summary>
	protected virtual void BehaviorModeTransition()
	{
		if (isDead)
		{
			return;
		}

		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}
		else if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
		}
	}

	/// <summary>
	/// The enemy's plain idle in Puzzle mode, away from whatever it was set to do.
	/// </summary>
	public virtual void ForceIdleState()
	{
		if (GameModeManager.instance.gameMode == GameMode.Puzzle
			&& _puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH
			&& stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
		{
			animationController.Play("Idle");
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
		}
	}

	#endregion

	#region Turns

	/// <summary>
	/// Takes the order to act; subclasses then alert. The enemy holds up an enemy turn only while
	/// its move or attack runs (StartMove_PuzzleMode, StartAttack_PuzzleMode), so an enemy whose
	/// alert does nothing cannot stall the turn.
	/// </summary>
	public virtual void ChosenToAct()
	{
		IsChosenToAct = true;
	}

	/// <summary>
	/// Drops the order to act, so the enemy no longer holds up the enemy turn.
	/// </summary>
	public void CancelChosenToAct()
	{
		IsChosenToAct = false;
		HasFinishedAllActions = true;
	}

	/// <summary>
	/// Called by the attack and move states and behaviors when they are over.
	/// </summary>
	public void FinishedAllActions()
	{
		IsChosenToAct = false;
		HasFinishedAllActions = true;
	}

	/// <summary>
	/// The alert is over once the enemy moves: its danger tiles go.
	/// </summary>
	public virtual void StartMove_PuzzleMode(Vector2 gridPos)
	{
		SetDangerTiles(false);
	}

	public virtual void StartAttack_PuzzleMode()
	{
		SetDangerTiles(false);
	}

	public void SetTarget(Transform target)
	{
		targetPPG = target;
	}

	#endregion

	#region Damage and Death

	private void HandleDamageTaken(DamageInfo damageInfo)
	{
		if (health.IsAlive)
		{
			DamageTaken(damageInfo);
			// A hit before the enemy has its puzzle state stops its flip's transition (DamageTaken
			// stops it for the hurt behavior), so in Puzzle mode the transition starts again.
			if (GameModeManager.instance.gameMode == GameMode.Puzzle && _puzzleStateMachine.activeStateName == PPGirlAIStateNames.NULL)
			{
				HandleGameModeChanged(GameMode.Puzzle);
			}
		}
		else if (this is EnemyYellowActor)
		{
			((EnemyYellowActor)this).SetFinalDeathDirection(damageInfo);
		}
	}

	private void HandleDeath()
	{
		Die(true);
	}

	/// <summary>
	/// Notes whether a hit came from a heroine acting on her own (auto attack) or from the one the
	/// player leads (manual attack); the flags clear a while after the last hit.
	/// </summary>
	protected void CheckAttackHitBy(DamageInfo damageInfo)
	{
		if (damageInfo.attacker == null)
		{
			return;
		}

		PPGirl ppGirl = damageInfo.attacker.GetComponent<PPGirl>();
		if (ppGirl == null)
		{
			return;
		}

		if (ppGirl.isSelected() && !ppGirl.PreviousChargeWasAutoCharge)
		{
			beingManualAttacked = true;
		}
		else
		{
			beingAutoAttacked = true;
		}
	}

	/// <summary>
	/// Leaves the grid and the spawner's list, pays its score (with the combo pop in Action mode),
	/// stops both state machines and plays the death animation, which pools the enemy.
	/// </summary>
	public virtual void Die(bool animateDeath)
	{
		PuzzleModeController.instance.RemoveGameGridObject(gameGridObject);
		SpawnerManager.RemoveEnemy(gameObject);

		if (GameModeManager.instance.gameMode == GameMode.Action || forceComboParticle)
		{
			ComboMeter.instance.ShowComboMeter(true);

			GameObject popEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/NPC_ComboPop_Particle", transform.position, true);
			Vector3 uiPosition = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, popEffect.transform.position);
			uiPosition.z = 0;
			popEffect.transform.position = uiPosition;

			ParticleSystem popSystem = popEffect.GetComponentInChildren<ParticleSystem>();
			popSystem.GetComponent<Renderer>().material = GetPopGooMaterial();
			popSystem.Emit(1);
			ParticleSystem popSubEmitter = popSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
			popSubEmitter.GetComponent<Renderer>().material = GetPopGooSubEmitterMaterial();
			ComboMeter.instance.particleAttractor.AttractParticleSystem(popSystem, popSystem.transform.parent);

			TimerManager.StartTimer(5f, () =>
			{
				ObjectPool.PoolObject(popEffect, false);
			});
		}

		PayScoreReward();

		LeavePlay();

		if (gameObject.activeInHierarchy && animateDeath)
		{
			StartCoroutine(DeathAnimation());
		}
		else
		{
			ObjectPool.PoolObject(gameObject, false);
		}
	}

	/// <summary>
	/// Takes the enemy out of play at once, without score or death animation: a ghost that faded
	/// away, the members of a broken fusion, enemies a tutorial clears.
	/// </summary>
	public void ForceDie()
	{
		PuzzleModeController.instance.RemoveGameGridObject(gameGridObject);
		SpawnerManager.RemoveEnemy(gameObject);

		LeavePlay();

		ObjectPool.PoolObject(gameObject, false);
	}

	private void LeavePlay()
	{
		CancelChosenToAct();
		stateMachine.DisableAllBehavior();
		stateMachine.SetAbleToChangeState(false);
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
		transform.DOKill(false);
		StopPhysicsMove();

		targetPPG = null;

		if (tapObject != null)
		{
			tapObject.SetActive(false);
		}
		if (overlayObject != null)
		{
			overlayObject.SetActive(false);
		}
	}

	/// <summary>
	/// Adds the enemy's score reward and shows it, times the combo, where the enemy fell.
	/// </summary>
	protected void PayScoreReward()
	{
		ScoreCounter.instance.AddToScore(scoreReward, true);

		GameObject pointDisplay = Instantiate(Resources.Load("Prefabs/GUI/PointDisplay")) as GameObject;
		pointDisplay.GetComponent<PointDisplay>().PointDisplayAmountAndWorldPos(scoreReward * Mathf.Max(ComboMeter.instance.currentComboAmount, 1), transform.position);
	}

	/// <summary>
	/// Plays Death, then bursts in the enemy's colour and goes back to the pool.
	/// </summary>
	protected virtual IEnumerator DeathAnimation()
	{
		animationController.Play("Death", true);
		while (animationController.animator.isPlaying && animationController.currentClip.name.Equals("Death"))
		{
			yield return null;
		}

		if (deathSfx.Length > 0)
		{
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + deathSfx[Random.Range(0, deathSfx.Length)], GFAudioManager.SFX_GROUP, string.Empty, 1f);
		}

		GameObject matchParticle = ObjectPool.GetObjectFromResource("Prefabs/FX/MatchExplosion_Particle", animationController.transform.position, true);
		matchParticle.GetComponentInChildren<ParticleSystem>().startColor = tintColorOfDeathAnim;

		ObjectPool.PoolObject(gameObject, false);
	}

	public Material GetPopGooMaterial()
	{
		return popGooMaterial;
	}

	public Material GetPopGooSubEmitterMaterial()
	{
		return popGooSubEmitterMaterial;
	}

	#endregion

	#region Counter

	/// <summary>
	/// The ring that asks the player to tap the enemy while it can be countered.
	/// </summary>
	public void CreateCounterRing()
	{
		CreateTapEffect();
	}

	#endregion

	#region Puzzle Helpers

	/// <summary>
	/// Gives the enemy its match shield when it has one and none is up yet.
	/// </summary>
	public void SetUpMatchShield()
	{
		if (matchShieldPrefab == null || HasMatchShield)
		{
			return;
		}

		GameObject shieldObj = Instantiate(matchShieldPrefab);
		shieldObj.transform.parent = transform;
		shieldObj.transform.localPosition = Vector3.zero;
		matchShield = shieldObj.GetComponent<MatchShield>();
		matchShield.SetTarget(this);
	}

	/// <summary>
	/// With the Magnetizer perk, the heroine who threw this enemy collects the items lying next to
	/// where it stopped.
	/// </summary>
	public void CheckSurroundingTilesToMagnetize()
	{
		if (PPGThrownBy == null || !PPGThrownBy.HasPerk(PerkType.Magnetizer))
		{
			return;
		}

		Point gridPos = gameGridObject.gridPosition;
		for (int x = gridPos.x - 1; x <= gridPos.x + 1; x++)
		{
			for (int y = gridPos.y - 1; y <= gridPos.y + 1; y++)
			{
				GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(new Point(x, y));
				if (tileData != null && tileData.topObject != null && tileData.topObject.tag.Equals("Collectible"))
				{
					tileData.topObject.GetComponent<Collectible>().Collect(this, PPGThrownBy);
				}
			}
		}
	}

	/// <summary>
	/// Called on a flip: the enemy's flip bonus joins the score counter's next bonus batch.
	/// </summary>
	protected void TriggerFlipBonus()
	{
		ScoreCounter.instance.AddFlipBonus(transform, flipBonusScore);
	}

	#endregion

	#region Fusion

	/// <summary>
	/// Time from the fusion's start until the giant shows (EnemyAIManager reveals it then).
	/// </summary>
	private const float FusionDuration = 0.9667f;

	/// <summary>
	/// This enemy is the core of a fusion: the giant appears on its cell, and it leaves the stage.
	/// </summary>
	public void ChosenAsFuseTarget()
	{
		IsFused = true;
		StartFusion();
		StartCoroutine(LeaveForFusion(FusionDuration));
	}

	/// <summary>
	/// This enemy joins a fusion: an eye cube carries it to the core and it leaves the stage.
	/// </summary>
	public void ChosenToMoveToFuse(Transform fuseTarget)
	{
		StartFusion();

		GameObject eyeCube = ObjectPool.GetObjectFromResource("Prefabs/FX/EyeCubeFuseIn", transform.position, true);
		EyeCubeFuseIn fuseIn = eyeCube.GetComponent<EyeCubeFuseIn>();
		if (colorType == EnemyColor.Orange)
		{
			fuseIn.UpdateToColorType(EyeCube.Type.Orange);
		}
		else
		{
			fuseIn.UpdateToColorType(EyeCube.Type.Purple);
		}
		fuseIn.Initialize(GameGrid.instance.grid.WorldToGridPosition(fuseTarget.position), 0f, 1f, 0f);

		StartCoroutine(LeaveForFusion(0f));
	}

	/// <summary>
	/// The giant was defused; this enemy is no longer its core.
	/// </summary>
	public void RemoveAsFuseTarget()
	{
		IsFused = false;
		InFusionProcess = false;
	}

	private void StartFusion()
	{
		InFusionProcess = true;
		CancelChosenToAct();
		stateMachine.DisableAllBehavior();
		StopPhysicsMove();
		if (tapObject != null)
		{
			tapObject.SetActive(false);
		}
		if (overlayObject != null)
		{
			overlayObject.SetActive(false);
		}
	}

	/// <summary>
	/// A fused enemy leaves the grid and the spawner's list and is hidden in the pool; the giant
	/// stands for it until the giant falls or unfuses.
	/// </summary>
	private IEnumerator LeaveForFusion(float delay)
	{
		yield return new WaitForSeconds(delay);
		PuzzleModeController.instance.RemoveGameGridObject(gameGridObject);
		SpawnerManager.RemoveEnemy(gameObject);
		ObjectPool.PoolObject(gameObject);
	}

	#endregion
}

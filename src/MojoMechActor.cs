using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// The mech boss of stages 1-10 and 3-10. In Action mode its behaviours run the intro, the fist
/// attack, the missiles, the stampede and the dizzy spells; in Puzzle mode its states run the intro,
/// the laser attack, the fist launch onto the grid and the missiles. It owns its two fists, brings
/// them back when their countdown runs out (seconds in Action mode, enemy turns in Puzzle mode),
/// and while its attacks lock the screen rotation, turning the device shows its hack screen.
/// </summary>
public class MojoMechActor : EnemyActor
{
	/// <summary>
	/// The fight of chapter 1 (stage 1-10) or chapter 3 (stage 3-10); the later one is faster.
	/// </summary>
	public enum FightChapter
	{
		Chapter1,
		Chapter3,
	}

	public static MojoMechActor Instance;

	/// <summary>
	/// Set when a boss stage is retried; the mech's entrance then starts without its wait.
	/// </summary>
	public static bool retryDirty;

	/// <summary>
	/// Raised once, when the mech is defeated.
	/// </summary>
	public event System.Action BossFightEnded;

	#region Inspector Properties

	public MojoFist leftFistPrefab;
	public MojoFist rightFistPrefab;
	/// <summary>
	/// Where the fists leave and come back to, and where the lasers fire from.
	/// </summary>
	public Transform leftArmPoint;
	public Transform rightArmPoint;
	/// <summary>
	/// The collider heroines aim their attacks at.
	/// </summary>
	public Collider2D targetingCollider;
	public MojoHealthBar mojoHealthBar;
	public LaserAttackCameraInfo laserAttackCamInfo;

	public Vector3 portraitOffscreenPosition;
	public Vector3 portraitUpsideDownOffscreenPosition;
	public Vector3 portraitOnScreenPosition;
	public Vector3 portraitUpsideDownOnScreenPosition;
	public Vector3 portraitCameraOffset;
	public Vector3 portraitUpsideDownCameraOffset;

	/// <summary>
	/// Sound names under Audio/Sound/ for a big hit, one picked at random.
	/// </summary>
	public string[] hurtBigSfx;

	public float damageTakenByMatchBeams;
	/// <summary>
	/// What each malfunctioned fist does to the mech when the laser attack would fire it.
	/// </summary>
	public float damageDealtByDisabledFist;
	/// <summary>
	/// Share of the health interval at or below which the mech also fires missiles in Puzzle mode.
	/// </summary>
	public float healthPercentageToAllowMissiles;

	/// <summary>
	/// Seconds in Action mode, and enemy turns in Puzzle mode, before fired fists come back.
	/// </summary>
	public float fistReturnDelay;
	public int fistReturnTurns;

	/// <summary>
	/// The missiles of the Puzzle mode volley.
	/// </summary>
	public ProjectileInfo puzzleMissileInfo;
	public int puzzleMissileCount;

	#endregion

	[HideInInspector]
	public FightChapter fightChapter;

	[HideInInspector]
	public bool defeated;

	/// <summary>
	/// The missiles fired in this fight; they go off when it ends.
	/// </summary>
	[HideInInspector]
	public List<GameObject> dudMissiles = new List<GameObject>();

	public MojoFist LeftFist { get; private set; }
	public MojoFist RightFist { get; private set; }

	public int FistsAttached
	{
		get { return (LeftFist.AttachedToMojo ? 1 : 0) + (RightFist.AttachedToMojo ? 1 : 0); }
	}

	private const string HackConversation = "CONVO_MOJO_HACK_PLAYERFLIPS";

	private MojoFlipScreen flipScreen;
	private bool rotationLocked;
	private Coroutine handReturnRoutine;
	private int fistReturnTurnsCounted;
	private bool countingFistReturnTurns;

	#region Unity Functions

	protected override void Awake()
	{
		base.Awake();

		Instance = this;
		fightChapter = SpawnerManager.stageID == Stage.ID_03_10 ? FightChapter.Chapter3 : FightChapter.Chapter1;

		LeftFist = Instantiate(leftFistPrefab);
		RightFist = Instantiate(rightFistPrefab);
		LeftFist.mojo = this;
		RightFist.mojo = this;
		StartCoroutine(HideFistsOnceStarted());

		// The mech's puzzle entrance is its intro, both when it spawns and after a flip.
		_puzzleStateMachine.RemoveState(PPGirlAIStateNames.SPAWN);
		_puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN, new MojoIntroPuzzle(this));
		_puzzleStateMachine.AddState("MojoLaser", new MojoLaserAttackPuzzle(this, leftArmPoint, rightArmPoint));
		_puzzleStateMachine.AddState("FistAttack", new MojoFistAttackPuzzle(this));
		_puzzleStateMachine.AddState("MissileAttack", new MissileAttackPuzzle(this));
	}

	protected override void Start()
	{
		base.Start();

		// The mech stands above the grid: the cell the spawner gave it stays free.
		gameGridObject.RemoveFromGrid();
		ScreenOrientationManager.instance.LockedOrientationCheck += HandleLockedOrientationCheck;

		GameObject flipScreenObj = Instantiate(Resources.Load("Prefabs/GUI/MojoFlipScreen")) as GameObject;
		flipScreenObj.transform.parent = GameUI.instance.transform;
		flipScreen = flipScreenObj.GetComponent<MojoFlipScreen>();

		if (retryDirty && GameModeManager.instance.gameMode == GameMode.Action)
		{
			StopDelayedBehaviorSwitch();
			stateMachine.SwitchToBehavior(AIBehaviorType.Intro, true, false);
		}
	}

	/// <summary>
	/// Fired fists come back on their own in Action mode once their countdown runs out.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if (GameModeManager.instance.gameMode == GameMode.Action && !defeated && handReturnRoutine == null
			&& FistsAttached < 2 && !LeftFist.IsRetracting && !RightFist.IsRetracting)
		{
			RestartHandReturnCountdownCoroutine();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (ScreenOrientationManager.instance != null)
		{
			ScreenOrientationManager.instance.LockedOrientationCheck -= HandleLockedOrientationCheck;
		}
		if (Instance == this)
		{
			Instance = null;
		}
	}

	#endregion

	/// <summary>
	/// The fists stay shown for their first frame, so their behaviours have run Start before an
	/// attack shows them and drives them in the same frame.
	/// </summary>
	private IEnumerator HideFistsOnceStarted()
	{
		yield return null;
		LeftFist.AttachToMojo();
		RightFist.AttachToMojo();
	}

	#region Mech

	/// <summary>
	/// The idle of the current mode, with hands while both fists are attached.
	/// </summary>
	public string GetMojoIdleAnimation()
	{
		string idle = GameModeManager.instance.gameMode == GameMode.Puzzle ? "IdlePuzzle" : "IdleAction";
		return FistsAttached == 2 ? idle : idle + "NoHands";
	}

	public void PlayVoiceOverSfx(string path)
	{
		GFAudioManager.instance.StopById("MojoVO");
		GFAudioManager.instance.PlayClipFromResources(path, GFAudioManager.SFX_GROUP, "MojoVO", 1f);
	}

	/// <summary>
	/// Locks the screen rotation while an attack plays. Turning the device to the other mode then
	/// brings up the hack screen, which freezes the game until the device is turned back.
	/// </summary>
	public void LockAllScreenRotation(bool lockRotation)
	{
		ScreenOrientationManager.instance.lockOrientation = lockRotation;
		rotationLocked = lockRotation;

		if (!lockRotation && flipScreen.gameObject.activeSelf)
		{
			flipScreen.SetActive(false, MojoFlipScreen.FlipScreenType.ResistFlip, HackConversation);
		}
	}

	private void HandleLockedOrientationCheck(DeviceOrientation deviceOrientation, DeviceOrientation screenOrientation)
	{
		if (!rotationLocked || defeated || ScreenOrientationManager.ignoreOrientations.Contains(deviceOrientation))
		{
			return;
		}

		if (IsLandscape(deviceOrientation) != IsLandscape(screenOrientation))
		{
			if (!flipScreen.gameObject.activeSelf)
			{
				flipScreen.SetActive(true, MojoFlipScreen.FlipScreenType.ResistFlip, HackConversation);
			}
		}
		else if (flipScreen.gameObject.activeSelf)
		{
			flipScreen.SetActive(false, MojoFlipScreen.FlipScreenType.ResistFlip, HackConversation);
		}
	}

	private static bool IsLandscape(DeviceOrientation orientation)
	{
		return orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight;
	}

	/// <summary>
	/// Before the laser attack the camera pulls in on the mech behind the cinema bars and the
	/// in-game items go; the laser state puts everything back when it ends.
	/// </summary>
	public void PrepareGameUIForLaserAttackPuzzle()
	{
		laserAttackCamInfo.originalZoomFactor = GameCamera.instance.targetZoomFactor;
		laserAttackCamInfo.originalZoomSpeed = GameCamera.instance.zoomFactorFactor;

		GameUI.instance.ShowCinemaBars(laserAttackCamInfo.cinemaBarsIntroDuration);
		GameUI.instance.DisplayInGameItems(false);

		GameCamera.instance.targetZoomFactor = laserAttackCamInfo.targetZoomFactor;
		GameCamera.instance.zoomFactorFactor = laserAttackCamInfo.zoomSpeed;
		var camera = GameCamera.instance;
		DOTween.To(() => { return camera.positionOffset; }, x => camera.positionOffset = x, laserAttackCamInfo.cameraPositionOffset, laserAttackCamInfo.cameraMoveIntroDuration).SetEase(Ease.InOutQuad);
	}

	#endregion

	#region Fists

	/// <summary>
	/// Puzzle mode: once the fists have landed, they come back after fistReturnTurns enemy turns.
	/// </summary>
	public void StartWaitingToRetractFists_Puzzle()
	{
		RestartHandReturnCountdownCoroutine();
	}

	public void RestartHandReturnCountdownCoroutine()
	{
		StopHandReturnCountdownCoroutine();
		handReturnRoutine = StartCoroutine(HandReturnCountdown());
	}

	public void StopHandReturnCountdownCoroutine()
	{
		if (handReturnRoutine != null)
		{
			StopCoroutine(handReturnRoutine);
			handReturnRoutine = null;
		}
		if (countingFistReturnTurns)
		{
			countingFistReturnTurns = false;
			TurnController.instance.onEnemyTurn -= CountFistReturnTurn;
		}
	}

	private IEnumerator HandReturnCountdown()
	{
		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			fistReturnTurnsCounted = 0;
			countingFistReturnTurns = true;
			TurnController.instance.onEnemyTurn += CountFistReturnTurn;
			while (fistReturnTurnsCounted < fistReturnTurns)
			{
				yield return null;
			}
			countingFistReturnTurns = false;
			TurnController.instance.onEnemyTurn -= CountFistReturnTurn;

			// The fists come back once the other enemies are done with this turn.
			while (!EnemyAIManager.instance.AllEnemiesFinishedActions())
			{
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(fistReturnDelay);
		}

		handReturnRoutine = null;
		RetractFists(HandleFistsReturned);
	}

	private void CountFistReturnTurn()
	{
		fistReturnTurnsCounted++;
	}

	/// <summary>
	/// Brings back every fist that is out; onBothBack runs when both are attached again.
	/// </summary>
	private void RetractFists(System.Action onBothBack)
	{
		List<MojoFist> outFists = new List<MojoFist>();
		if (!LeftFist.AttachedToMojo)
		{
			outFists.Add(LeftFist);
		}
		if (!RightFist.AttachedToMojo)
		{
			outFists.Add(RightFist);
		}

		if (outFists.Count == 0)
		{
			onBothBack();
			return;
		}

		int fistsOut = outFists.Count;
		foreach (MojoFist fist in outFists)
		{
			fist.Retract(() =>
			{
				fistsOut--;
				if (fistsOut == 0)
				{
					onBothBack();
				}
			});
		}
	}

	/// <summary>
	/// With both hands back the mech idles with them; in Puzzle mode the laser attack follows.
	/// </summary>
	private void HandleFistsReturned()
	{
		animationController.Play(GetMojoIdleAnimation(), true);

		if (!defeated && GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			PrepareGameUIForLaserAttackPuzzle();
			_puzzleStateMachine.ChangeState("MojoLaser");
		}
	}

	#endregion

	#region Enemy Overrides

	/// <summary>
	/// On a flip the fists snap back and the mech makes its entrance again in the new mode: in
	/// Puzzle mode the laser attack follows it. A defeated mech only comes back to stand.
	/// </summary>
	protected override void HandleGameModeChanged(GameMode newGameMode)
	{
		StopHandReturnCountdownCoroutine();
		stateMachine.DisableAllBehavior();
		LeftFist.AttachToMojo();
		RightFist.AttachToMojo();

		if (newGameMode == GameMode.Action)
		{
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
			if (defeated)
			{
				stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true, true);
			}
			else
			{
				stateMachine.SwitchToBehavior(AIBehaviorType.Intro, true, false);
			}
		}
		else
		{
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.SPAWN, !defeated, 1f, defeated);
		}
	}

	/// <summary>
	/// A fist or missile thrown back at it makes the mech dizzy in Action mode.
	/// </summary>
	protected override void DamageTaken(DamageInfo damageInfo)
	{
		if (GameModeManager.instance.gameMode == GameMode.Action && damageInfo.damageType == DamageType.MojoFistThrown
			&& stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy)
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Dizzy, true);
		}
	}

	/// <summary>
	/// Defeat: the fight ends (its missiles go off), the rotation is freed, the fists come back,
	/// the health bar closes and the mech goes down; the stage is won after its defeat clip. The
	/// mech stays on the stage.
	/// </summary>
	public override void Die(bool animateDeath)
	{
		if (defeated)
		{
			return;
		}
		defeated = true;

		StopHandReturnCountdownCoroutine();
		LockAllScreenRotation(false);
		if (BossFightEnded != null)
		{
			BossFightEnded();
		}
		dudMissiles.Clear();

		SpawnerManager.RemoveEnemy(gameObject);
		CancelChosenToAct();
		PayScoreReward();
		mojoHealthBar.HideBarAnimateBackward();
		RetractFists(() => { });

		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			stateMachine.DisableAllBehavior();
			stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true, true);
		}
		else if (_puzzleStateMachine.activeStateName != "MojoLaser")
		{
			// A laser attack that defeated the mech ends on its own.
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
		}

		StartCoroutine(DefeatSequence());
	}

	private IEnumerator DefeatSequence()
	{
		animationController.Play("Defeat", true);
		yield return null;
		while (animationController.animator.isPlaying && animationController.currentClip.name.Equals("Defeat"))
		{
			yield return null;
		}
		SpawnerManager.instance.StartStageWon();
	}

	/// <summary>
	/// The mech picks its own attacks; it takes no orders from the enemy AI and never holds up a
	/// turn.
	/// </summary>
	public override void ChosenToAct()
	{
	}

	public override void AlertEnemy()
	{
	}

	public override bool CanBeCountered()
	{
		return false;
	}

	public override bool InRangeToAttackPuzzle()
	{
		return false;
	}

	public override void SetUpToTarget(Transform target)
	{
		SetTarget(target);
	}

	/// <summary>
	/// The mech's attacks mark no tiles; the missiles show their own targets.
	/// </summary>
	public override void SetDangerTiles(bool isDangerous)
	{
	}

	/// <summary>
	/// The mech never walks the grid.
	/// </summary>
	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	{
		return gameGridObject.gridPosition;
	}

	#endregion

	/// <summary>
	/// Puzzle mode missiles: one falls on each of puzzleMissileCount different cells; a missile
	/// hits what stands there, and up to three that find an empty cell stay there as duds. The
	/// enemy turn ends once all have landed.
	/// </summary>
	private class MissileAttackPuzzle : State
	{
		private const int MaxDudMissiles = 3;
		private const float FallHeight = 700f;

		private MojoMechActor mojo;
		private float endTurnTime;
		private bool waitingToEndTurn;

		public MissileAttackPuzzle(MojoMechActor actor)
		{
			mojo = actor;
		}

		public override void Enter(params object[] args)
		{
			// A volley called for after the defeat is not fired.
			if (mojo.defeated)
			{
				ChangeState(PPGirlAIStateNames.IDLE);
				return;
			}

			PuzzleModeController.AddNonIdleState(this);
			mojo.LockAllScreenRotation(true);

			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_mojo_missilefire", GFAudioManager.SFX_GROUP, string.Empty, 1f);
			mojo.PlayVoiceOverSfx("Audio/Sound/sfx_vo_mojo_missiles");
			mojo.animationController.Play(mojo.FistsAttached == 2 ? "MissileShootPuzzle" : "MissileShootPuzzleNoHands", true);
			mojo.animationController.AddToQueue(mojo.GetMojoIdleAnimation());

			List<Point> cells = new List<Point>();
			for (int x = 0; x < GameGrid.instance.columns; x++)
			{
				for (int y = 0; y < GameGrid.instance.rows; y++)
				{
					cells.Add(new Point(x, y));
				}
			}

			int dudMissiles = 0;
			float lastLanding = 0f;
			for (int i = 0; i < mojo.puzzleMissileCount && cells.Count > 0; i++)
			{
				Point cell = cells[Random.Range(0, cells.Count)];
				cells.Remove(cell);

				Vector3 target = GameGrid.instance.grid.GridToWorldPosition(cell);
				target.z = 0f;
				bool isDud = false;
				if (dudMissiles < MaxDudMissiles && GameGrid.instance.GetObjectAtGridPosition(cell) == null)
				{
					dudMissiles++;
					isDud = true;
				}

				// Each missile drops from the camera onto its cell, 0.05 s after the one before.
				GameObject missile = ObjectPool.GetObjectFromResource("Prefabs/Enemies/MojoMissile", target + new Vector3(0f, 0f, -FallHeight));
				missile.GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
				float delay = 0.05f * (i + 1);
				missile.GetComponent<MojoMissile>().InitializeProjectile(target, mojo.puzzleMissileInfo, isDud, delay, mojo);
				missile.GetComponent<MojoMissileActor>().mojo = mojo;
				lastLanding = Mathf.Max(lastLanding, delay + FallHeight / mojo.puzzleMissileInfo.speed);
			}

			endTurnTime = Time.time + lastLanding;
			waitingToEndTurn = true;
		}

		public override void Update()
		{
			if (waitingToEndTurn && Time.time >= endTurnTime)
			{
				waitingToEndTurn = false;
				TurnController.EnemyTurnTaken(false);
				ChangeState(PPGirlAIStateNames.IDLE);
			}
		}

		public override void LateUpdate()
		{
		}

		public override void Exit()
		{
			waitingToEndTurn = false;
			PuzzleModeController.RemoveNonIdleState(this);
			mojo.LockAllScreenRotation(false);
		}
	}
}

using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// One of the mech's two fists. While attached it is hidden and drawn as part of the mech. Fired,
/// it is an enemy of its own: in Action mode its behaviours launch it at a heroine, grab, smash
/// and malfunction once its health interval is emptied, when a heroine can throw it back at the
/// mech; in Puzzle mode it lands on a grid cell, where matches and missiles make it malfunction
/// for the laser attack. The mech brings it back with Retract.
/// </summary>
public class MojoFist : EnemyActor
{
	/// <summary>
	/// Throws of a fist at the mech in this game; the swipe hint is shown for the first ones.
	/// </summary>
	public static int timesMojoFistThrown;

	#region Inspector Properties

	public bool isLeftHand;
	/// <summary>
	/// Speed of the moves that keep the fist clear of the mech and of the other fist.
	/// </summary>
	public float correctionMoveSpeed;
	/// <summary>
	/// Damage that malfunctions the fist at once, as a held heroine's escape does.
	/// </summary>
	public float damageBeforeMalfunction;
	public float damageTakenByMatchBeams;
	/// <summary>
	/// Speed of the flight onto the grid in Puzzle mode, in units a second.
	/// </summary>
	public float launchSpeed;
	public float retractDuration;
	/// <summary>
	/// Seconds the fist shakes from the hit that malfunctioned it; its tap prompt waits for them.
	/// </summary>
	public float throwDelayDuration;
	public Color redGlowColor;
	/// <summary>
	/// The collider heroines aim their attacks at.
	/// </summary>
	public Collider2D targetingCollider;

	#endregion

	[HideInInspector]
	public MojoMechActor mojo;

	#region Public Properties

	public bool IsLeftHand
	{
		get { return isLeftHand; }
	}

	/// <summary>
	/// The side in the fist's clip names, such as "IdleActionLeft".
	/// </summary>
	public string HandName
	{
		get { return isLeftHand ? "Left" : "Right"; }
	}

	/// <summary>
	/// Set once a heroine has thrown the fist at the mech; it cannot be thrown again before it is
	/// fired anew.
	/// </summary>
	public bool AlreadyThrown { get; set; }

	public bool AttachedToMojo { get; private set; }

	public bool IsRetracting { get; private set; }

	/// <summary>
	/// Set in Puzzle mode by matches and missiles; a malfunctioned fist does not fire its laser and
	/// hurts the mech instead.
	/// </summary>
	public bool Malfunctioned { get; private set; }

	/// <summary>
	/// True while the fist shakes from the hit that malfunctioned it.
	/// </summary>
	public bool ThrowDelayed { get; private set; }

	/// <summary>
	/// Whether damage empties the health interval toward a malfunction. Turning it back on starts
	/// from a full interval.
	/// </summary>
	public bool CountDamageToMalfunction
	{
		get { return countDamageToMalfunction; }
		set
		{
			countDamageToMalfunction = value;
			if (value)
			{
				healthInterval.ResetInterval(GameModeManager.instance.gameMode);
			}
		}
	}

	#endregion

	private bool countDamageToMalfunction = true;
	private HealthBarInterval healthInterval;
	private Tweener glowTween;

	#region Unity Functions

	protected override void Awake()
	{
		base.Awake();

		healthInterval = GetComponentInChildren<HealthBarInterval>();
		AttachedToMojo = true;
	}

	/// <summary>
	/// The mech places and starts the fist itself, so neither the default behaviour nor the puzzle
	/// spawn state may run when it is shown.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		StopAllCoroutines();
	}

	protected override void Start()
	{
		base.Start();

		healthInterval.onEmptied += HandleIntervalEmptied;
	}

	#endregion

	#region Fist

	public void SetAttachedToMojo(bool attached)
	{
		AttachedToMojo = attached;
	}

	public void SetTargetingColliderActive(bool active)
	{
		targetingCollider.enabled = active;
	}

	/// <summary>
	/// In Puzzle mode a malfunctioned fist glows red until the laser attack clears it.
	/// </summary>
	public void SetMalfunctioned(bool malfunctioned)
	{
		Malfunctioned = malfunctioned;
		if (malfunctioned)
		{
			StartRedGlow();
		}
		else
		{
			StopRedGlow();
			CurrentMatchesToKill = matchesToKill;
		}
	}

	public void StartRedGlow()
	{
		StopRedGlow();
		glowTween = DOTween.To(() => animationController.animator.tintColor, x => animationController.animator.SetTintColor(x), redGlowColor, 0.4f).SetLoops(-1, LoopType.Yoyo);
	}

	public void StopRedGlow()
	{
		if (glowTween != null)
		{
			glowTween.Kill();
			glowTween = null;
		}
		animationController.animator.SetTintColor(Color.clear);
	}

	/// <summary>
	/// Puzzle mode: flies from the mech's arm to the cell and takes it on landing. launchTime is
	/// the flight's length.
	/// </summary>
	public void LaunchOnToField(Point cell, out float launchTime)
	{
		SetAttachedToMojo(false);
		gameObject.SetActive(true);
		stateMachine.DisableAllBehavior();
		transform.position = isLeftHand ? mojo.leftArmPoint.position : mojo.rightArmPoint.position;
		animationController.Play("Launch" + HandName, true);

		Vector3 landPosition = GameGrid.instance.grid.GridToWorldPosition(cell) + new Vector3(gameGridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gameGridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
		launchTime = Vector3.Distance(transform.position, landPosition) / launchSpeed;

		transform.DOMove(landPosition, launchTime).SetEase(Ease.Linear).OnComplete(() =>
		{
			PuzzleModeController.instance.AddGameGridObject(gameGridObject, cell.y, cell.x);
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
			animationController.Play("IdleAction" + HandName, true);
			CameraShake.instance.SetPositionIntensity(10f, 10f, 0f, 0.92f, Vector3.zero);
		});
	}

	/// <summary>
	/// Leaves the grid and whatever it does, flies back to the mech's arm over retractDuration and
	/// is attached there. onRetracted runs once it is back.
	/// </summary>
	public void Retract(System.Action onRetracted)
	{
		LeaveField();
		IsRetracting = true;
		SetTargetingColliderActive(false);
		animationController.Play("Retract" + HandName, true);

		Transform armPoint = isLeftHand ? mojo.leftArmPoint : mojo.rightArmPoint;
		transform.DOMove(armPoint.position, retractDuration).SetEase(Ease.InQuad).OnComplete(() =>
		{
			AttachToMojo();
			if (onRetracted != null)
			{
				onRetracted();
			}
		});
	}

	/// <summary>
	/// Back on the mech at once: off the grid, stopped and hidden, attached. A malfunction set in
	/// Puzzle mode stays for the laser attack.
	/// </summary>
	public void AttachToMojo()
	{
		LeaveField();
		IsRetracting = false;
		SetAttachedToMojo(true);
		SetTargetingColliderActive(true);
		gameObject.SetActive(false);
	}

	private void LeaveField()
	{
		PuzzleModeController.instance.RemoveGameGridObject(gameGridObject);
		stateMachine.DisableAllBehavior();
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
		StopPhysicsMove();
		transform.DOKill(false);
	}

	/// <summary>
	/// An emptied health interval malfunctions the fist in Action mode; it shakes from the hit
	/// before its tap prompt may show.
	/// </summary>
	private void HandleIntervalEmptied()
	{
		if (GameModeManager.instance.gameMode != GameMode.Action || !CountDamageToMalfunction || AttachedToMojo || IsRetracting)
		{
			return;
		}

		ThrowDelayed = true;
		stateMachine.SwitchToBehavior(AIBehaviorType.Dizzy, true);
		StartCoroutine(EndThrowDelay());
	}

	private IEnumerator EndThrowDelay()
	{
		animationController.transform.DOShakePosition(throwDelayDuration, 10f);
		yield return new WaitForSeconds(throwDelayDuration);
		ThrowDelayed = false;

		if (stateMachine.CurrentBehaviorType == AIBehaviorType.Dizzy)
		{
			stateMachine.GetBehavior<FistMalfunctionBehavior>().CheckForTapEffect();
		}
	}

	#endregion

	#region Enemy Overrides

	/// <summary>
	/// The mech brings its fists back on a flip (MojoMechActor.HandleGameModeChanged).
	/// </summary>
	protected override void HandleGameModeChanged(GameMode newGameMode)
	{
	}

	/// <summary>
	/// Hits only count through the health interval (HandleIntervalEmptied).
	/// </summary>
	protected override void DamageTaken(DamageInfo damageInfo)
	{
	}

	/// <summary>
	/// A fist cannot be destroyed: at no health it comes back to full, malfunctioned.
	/// </summary>
	public override void Die(bool animateDeath)
	{
		health.Revive();
		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			SetMalfunctioned(true);
		}
		else
		{
			HandleIntervalEmptied();
		}
	}

	/// <summary>
	/// The fist takes no orders from the enemy AI; the mech's attacks drive it.
	/// </summary>
	public override void ChosenToAct()
	{
	}

	public override void AlertEnemy()
	{
	}

	/// <summary>
	/// A malfunctioning fist that has not been thrown yet can be grabbed and thrown at the mech.
	/// </summary>
	public override bool CanBeCountered()
	{
		return stateMachine.CurrentBehaviorType == AIBehaviorType.Dizzy && !AlreadyThrown && !ThrowDelayed;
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
	/// A fist has no puzzle attack of its own, so it marks no tiles.
	/// </summary>
	public override void SetDangerTiles(bool isDangerous)
	{
	}

	/// <summary>
	/// A fist never walks: it stays on its own cell.
	/// </summary>
	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	{
		return gameGridObject.gridPosition;
	}

	#endregion
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on each heroine and, while she is the selected heroine in Action mode, turns the player's
/// taps and swipes into her behaviours:
/// a swipe dashes her along it (Move), or sends her at the first enemy on its line (Charge, then
/// Attack); pressing on her charges a charge attack (ChargeAttack), and dragging from her onto an
/// enemy points her target circle at it; a tap on an enemy glowing red counters it, and a tap while
/// she holds a countered enemy smashes it down; by the game settings, a tap on an enemy sends her at
/// it and a tap elsewhere floats or dashes her there; a double tap dashes the whole group there.
/// It also holds her move speed and the helpers the behaviours use to place her around a target.
/// </summary>
[DisallowMultipleComponent]
public class PPGirlController : MonoBehaviour
{
	/// <summary>
	/// Off while the tutorials show something: taps and swipes do not move the heroines.
	/// </summary>
	public static bool allowSwipeMovement = true;
	public static bool allowChargeAttack = true;

	#region Inspector Properties

	public float moveSpeed;

	[Tooltip("How far a swipe of magnitudeFactor pixels dashes her")]
	public float quickDashDistance;

	[Tooltip("Swipe length, in pixels of the 1024x768 screen, that dashes her quickDashDistance")]
	public float magnitudeFactor;

	[Tooltip("Where she flies in to when she arrives on the stage")]
	public Vector3 startPos;

	[Tooltip("Offset from a group dash's spot of the first heroine who is not selected; the second takes the opposite offset")]
	public Vector3 groupDashOffset;

	[Tooltip("Seconds within which a second tap makes a double tap")]
	public float doubleTapTime;

	[Tooltip("How far ahead of her a stage collider counts as faced")]
	public float stageColliderCheckDistance;

	public bool allowDoubleTap;

	#endregion

	/// <summary>
	/// Off while something else drives her: the controller then gives her no commands.
	/// </summary>
	[HideInInspector]
	public bool allowInput = true;

	/// <summary>
	/// The last thing she attacked.
	/// </summary>
	[HideInInspector]
	public Transform previousTarget;

	private static List<PPGirlController> controllers = new List<PPGirlController>();

	private PPGirl ppGirl;
	private float baseMoveSpeed;

	private bool pressing;
	private bool pressedOnGirl;
	private Vector3 pressPosition;
	private bool targetConnectorActive;
	private Transform targetCircle;
	private float lastTapTime = float.MinValue;
	private Vector3 lastTapPosition;
	private EnemyActor counterTarget;
	private RaycastHit2D[] castHits = new RaycastHit2D[15];

	#region Properties

	/// <summary>
	/// True while the player drags from her, pointing her target connector; a charge attack breaks
	/// off then.
	/// </summary>
	public bool isTargetConnectorActiveOnThisPPG
	{
		get { return targetConnectorActive; }
	}

	/// <summary>
	/// Her current move speed over the one she was made with, 2 while a power-up doubles it.
	/// </summary>
	public float MoveSpeedScale
	{
		get { return moveSpeed / baseMoveSpeed; }
	}

	/// <summary>
	/// Whether a stage collider is right ahead of her, in the direction she faces, so a pushback
	/// would drive her into it.
	/// </summary>
	public bool facingStageCollider
	{
		get
		{
			// Landscape left turns the screen so that facing right is world -y.
			float facingY = (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1) * ppGirl.FacingDirection;
			return Physics2D.Raycast(transform.position, new Vector2(0, facingY), stageColliderCheckDistance, LayerMask.GetMask("StageCollider")).collider != null;
		}
	}

	/// <summary>
	/// The objects of all the heroines, in the order they came on the stage.
	/// </summary>
	public GameObject[] PPGirlsObjs
	{
		get
		{
			GameObject[] objs = new GameObject[controllers.Count];
			for(int i = 0; i < controllers.Count; i++)
			{
				objs[i] = controllers[i].gameObject;
			}
			return objs;
		}
	}

	#endregion

	#region Unity Functions

	void Awake()
	{
		ppGirl = GetComponent<PPGirl>();
		baseMoveSpeed = moveSpeed;
		controllers.Add(this);
	}

	void Start()
	{
		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;
	}

	void OnDestroy()
	{
		controllers.Remove(this);

		if(SwipeManager.instance != null)
		{
			SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
		}
	}

	void Update()
	{
		if(!IsControlled())
		{
			pressing = false;
			targetConnectorActive = false;
			return;
		}

		if(InputHelper.GetButtonDown(0) && tk2dUIManager.Instance.PressedUIItem == null)
		{
			Press(InputHelper.GetPosition(0));
		}

		if(!pressing)
		{
			return;
		}

		Vector3 position = InputHelper.GetPosition(0);

		// Dragging from her points the target connector at whatever enemy is under the finger.
		if(pressedOnGirl && SwipeManager.instance.IsSwipe(pressPosition, position))
		{
			targetConnectorActive = true;
			targetCircle = TargetAtScreenPosition(position);
		}

		if(InputHelper.GetButtonUp(0))
		{
			pressing = false;
			targetConnectorActive = false;

			// A release that travelled far enough is a swipe, which SwipeManager reports.
			if(!SwipeManager.instance.IsSwipe(pressPosition, position))
			{
				Tap(position);
			}
		}
	}

	#endregion

	#region Input

	/// <summary>
	/// Only the selected heroine takes commands, in Action mode, once the stage has loaded. While
	/// she holds a countered enemy her input is off but the tap that smashes it still counts.
	/// </summary>
	private bool IsControlled()
	{
		return PPGirlSelector.CurrentlySelectedGirl == ppGirl
			&& (allowInput || ppGirl.stateMachine.CurrentBehaviorType == AIBehaviorType.ThrowAttack)
			&& GameModeManager.instance.gameMode == GameMode.Action
			&& SpawnerManager.instance.finishedLoading
			&& !ppGirl.isDead;
	}

	/// <summary>
	/// A new command may only cut into her standing, moving or fighting; hurt, countering, special
	/// moves and the like run to their end.
	/// </summary>
	private bool CanTakeCommand()
	{
		AIBehaviorType current = ppGirl.stateMachine.CurrentBehaviorType;
		return current == AIBehaviorType.Idle || current == AIBehaviorType.Move || current == AIBehaviorType.Attack || current == AIBehaviorType.Charge;
	}

	/// <summary>
	/// A press on her, unless it is the press that just selected her, starts her charge attack.
	/// </summary>
	private void Press(Vector3 screenPosition)
	{
		pressing = true;
		pressPosition = screenPosition;
		targetCircle = null;
		pressedOnGirl = PPGirlSelector.selectionFrame != Time.frameCount && PPGirlSelector.GirlAtScreenPosition(screenPosition) == ppGirl;

		if(pressedOnGirl && allowChargeAttack && CanTakeCommand())
		{
			ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.ChargeAttack, true);
		}
	}

	private void Tap(Vector3 screenPosition)
	{
		// Holding a countered enemy, a tap smashes it down; a mech's fist is only thrown by a swipe.
		if(ppGirl.stateMachine.CurrentBehaviorType == AIBehaviorType.ThrowAttack)
		{
			if(CounterThrowBehavior.allowSmashCounter && counterTarget != null && !counterTarget.isDead && !(counterTarget is MojoFist))
			{
				ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.SmashdownAttack, true, counterTarget);
			}
			return;
		}

		if(!CanTakeCommand())
		{
			return;
		}

		EnemyActor counterable = CounterableEnemyAtScreenPosition(screenPosition);
		if(counterable != null)
		{
			CounterEnemy(counterable);
			return;
		}

		// A tap on a heroine only selects her, and a tap on herself was her charge attack.
		if(pressedOnGirl || PPGirlSelector.GirlAtScreenPosition(screenPosition) != null || !allowSwipeMovement)
		{
			return;
		}

		Vector3 worldPoint = InputHelper.instance.ScreenToWorldPoint(screenPosition);

		bool doubleTap = allowDoubleTap && Time.unscaledTime - lastTapTime <= doubleTapTime && !SwipeManager.instance.IsSwipe(lastTapPosition, screenPosition);
		lastTapTime = doubleTap ? float.MinValue : Time.unscaledTime;
		lastTapPosition = screenPosition;

		if(doubleTap)
		{
			GroupDash(worldPoint);
			return;
		}

		GameSettings settings = GameSettings.instance;
		Transform target = TargetAtScreenPosition(screenPosition);
		if(target != null && (settings.tapOnEnemyToAttack || settings.tapToDash_NoFloatMode || settings.tapToFloat_SwipeToDashMode))
		{
			// A tap on the enemy she is already fighting drives her combo on instead (Attacking_Behavior).
			if(ppGirl.stateMachine.CurrentBehaviorType != AIBehaviorType.Attack || target != previousTarget)
			{
				ChargeAt(target, false);
			}
			return;
		}

		Vector3 destination = GameController.GetInBoundsPosition(transform.position, worldPoint);
		if(settings.tapToFloat_SwipeToDashMode)
		{
			ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, destination, "float");
		}
		else if(settings.tapToDash_NoFloatMode)
		{
			ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, destination);
		}
	}

	/// <summary>
	/// A swipe dashes her along it, as far as its length says; the target circle, or else the first
	/// enemy on the dash's line, turns the dash into a charge at that enemy.
	/// </summary>
	private void HandleSwipeOccurred(SwipeResult swipeResult)
	{
		if(!IsControlled() || !allowSwipeMovement || !CanTakeCommand())
		{
			return;
		}

		Vector3 destination = GameController.GetInBoundsPosition(transform.position, transform.position + quickDashDistance * (swipeResult.worldDirection * (swipeResult.magnitude / magnitudeFactor)));

		Transform target = SearchForTargetCircle();
		if(target == null)
		{
			target = TargetAlongLine(transform.position, destination);
		}

		if(target != null)
		{
			ChargeAt(target, true);
		}
		else
		{
			ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, destination);
		}
	}

	/// <summary>
	/// Every heroine free to move dashes to the spot, each at her own group-dash offset.
	/// </summary>
	private void GroupDash(Vector3 worldPoint)
	{
		foreach(PPGirlController controller in controllers)
		{
			if(!controller.gameObject.activeInHierarchy || controller.ppGirl.isDead || !controller.allowInput || !controller.CanTakeCommand())
			{
				continue;
			}

			Vector3 destination = GameController.GetInBoundsPosition(controller.transform.position, worldPoint + controller.GetUnselectedGirlGroupDashOffsetPos());
			controller.ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, destination, string.Empty);
		}
	}

	private void ChargeAt(Transform target, bool isSwipeCharge)
	{
		ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Charge, true, target, string.Empty, false, isSwipeCharge);
	}

	#endregion

	#region Targets

	/// <summary>
	/// A target range that may be attacked now: a living enemy on the grid that is not spawning (and
	/// not a white one), or a living attackable object on the grid.
	/// </summary>
	private static bool IsValidTarget(Collider2D range)
	{
		if(range == null || !range.CompareTag("TargetRange") || !GameController.IsValidTargetingPosition(range.transform.position))
		{
			return false;
		}

		GameObject owner = range.transform.parent.gameObject;

		if(owner.layer == LayerMask.NameToLayer("Enemy"))
		{
			EnemyActor enemy = owner.GetComponent<EnemyActor>();
			return enemy != null && !enemy.isDead && enemy.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && enemy.enemyType != EnemyType.White;
		}

		if(owner.layer == LayerMask.NameToLayer("Attackable"))
		{
			Health health = owner.GetComponent<Health>();
			return health != null && health.IsAlive;
		}

		return false;
	}

	/// <summary>
	/// The enemy whose target range lies under the screen position, or null.
	/// </summary>
	private Transform TargetAtScreenPosition(Vector3 screenPosition)
	{
		Vector3 worldPoint = InputHelper.instance.ScreenToWorldPoint(screenPosition);

		foreach(Collider2D range in Physics2D.OverlapPointAll(worldPoint, LayerMask.GetMask("Ranges")))
		{
			if(IsValidTarget(range))
			{
				return range.transform.parent;
			}
		}

		return null;
	}

	/// <summary>
	/// The nearest enemy whose target range the line from one point to the other crosses, or null.
	/// </summary>
	private Transform TargetAlongLine(Vector3 from, Vector3 to)
	{
		for(int i = 0; i < castHits.Length; i++)
		{
			castHits[i] = new RaycastHit2D();
		}

		Vector3 line = to - from;
		int count = Physics2D.CircleCastNonAlloc(from, 15, line, castHits, line.magnitude, LayerMask.GetMask("Ranges"));

		for(int i = 0; i < count; i++)
		{
			if(IsValidTarget(castHits[i].collider))
			{
				return castHits[i].collider.transform.parent;
			}
		}

		return null;
	}

	/// <summary>
	/// The enemy whose counter range lies under the screen position and who may be countered now
	/// (it glows red while its attack can be countered), or null.
	/// </summary>
	private EnemyActor CounterableEnemyAtScreenPosition(Vector3 screenPosition)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPosition);
		float maxDistance = Vector3.Distance(InputHelper.instance.ScreenToWorldPoint(screenPosition), ray.origin);
		RaycastHit[] hits = Physics.RaycastAll(ray, maxDistance, LayerMask.GetMask("Ranges"));

		for(int i = 0; i < hits.Length; i++)
		{
			if(hits[i].collider.tag.Equals("CounterRange"))
			{
				EnemyActor enemy = hits[i].collider.transform.parent.GetComponent<EnemyActor>();
				if(enemy != null && !enemy.isDead && enemy.CanBeCountered())
				{
					return enemy;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// The enemy her target connector points at, if it may still be attacked; null otherwise.
	/// </summary>
	public Transform SearchForTargetCircle()
	{
		if(targetCircle == null || !targetCircle.gameObject.activeInHierarchy)
		{
			return null;
		}

		Actor targetActor = targetCircle.GetComponent<Actor>();
		if(targetActor != null && targetActor.isDead)
		{
			return null;
		}

		return targetCircle;
	}

	#endregion

	#region Public Functions

	/// <summary>
	/// She flies at the enemy to counter its attack; on arrival she takes it for the counter throw.
	/// </summary>
	public void CounterEnemy(EnemyActor enemy)
	{
		counterTarget = enemy;
		enemy.BeingCountered = true;

		ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Charge, true, enemy.transform, "throwAttack");
	}

	/// <summary>
	/// The offset from a target at which she stands to hit it, turned to the target's other side
	/// when that side is off the grid or another heroine already fights the target from there.
	/// </summary>
	public Vector3 CorrectTargetDirection(Transform target, Vector3 offset)
	{
		bool sideFree = GameGrid.instance.IsWorldPositionInBounds(target.position + offset) && !SideTakenByOtherGirl(target, offset);

		if(!sideFree && GameGrid.instance.IsWorldPositionInBounds(target.position - offset))
		{
			return -offset;
		}

		return offset;
	}

	/// <summary>
	/// Where the other heroine who is not selected is; her own position when there is none.
	/// </summary>
	public Vector3 OtherNonSelectedGirlPos()
	{
		foreach(PPGirlController controller in controllers)
		{
			if(controller != this && controller.ppGirl != PPGirlSelector.CurrentlySelectedGirl && controller.gameObject.activeInHierarchy && !controller.ppGirl.isDead)
			{
				return controller.transform.position;
			}
		}

		return transform.position;
	}

	/// <summary>
	/// Her place in a group dash, from its spot: none for the selected heroine, groupDashOffset for
	/// the first of the others and the opposite for the second, so the three never land together.
	/// </summary>
	public Vector3 GetUnselectedGirlGroupDashOffsetPos()
	{
		if(ppGirl == PPGirlSelector.CurrentlySelectedGirl)
		{
			return Vector3.zero;
		}

		int index = 0;
		foreach(PPGirlController controller in controllers)
		{
			if(controller == this)
			{
				break;
			}

			if(controller.ppGirl != PPGirlSelector.CurrentlySelectedGirl)
			{
				index++;
			}
		}

		return index == 0 ? groupDashOffset : -groupDashOffset;
	}

	#endregion

	private bool SideTakenByOtherGirl(Transform target, Vector3 offset)
	{
		foreach(PPGirlController controller in controllers)
		{
			if(controller != this && controller.previousTarget == target && controller.gameObject.activeInHierarchy && !controller.ppGirl.isDead
				&& Vector3.Dot(controller.transform.position - target.position, offset) > 0)
			{
				return true;
			}
		}

		return false;
	}
}

/*
 * Shows the green enemy's charge-up before a dash. Enter sets a grid target: the given transform's
 * grid position, or a step toward the nearest PPG when none is given. It then plays the intro and
 * loop animations that face the target, marks the danger tiles and starts a timer as long as the
 * intro clip. Update advances the timer, and when it fires the actor is marked as finished. While
 * the state is active an orientation change replays the loop animation for the same target; Exit
 * removes that handler and clears the danger tiles.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Puzzle mode alert behavior for green enemy (chase/dash)
///  - Play DashIntro animation toward the target
///  - Queue the DashIntro loop animation
///  - Finish once the DashIntro animation has played
/// </summary>
public class EnemyAlertGreen_Behavior_Puzzle : State
{
	public EnemyGreenActor greenActor;
	public GameGridObject greenActorGridObj;
	public Transform ppgTarget;
	public GameGridObject ppgTargetGridObj;
	/// <summary>
	/// Advances only through Update, so FinishAlert fires only while this state is being updated.
	/// </summary>
	Timer alertTimer;
	Point targetPoint;

	public EnemyAlertGreen_Behavior_Puzzle(EnemyGreenActor actor)
	{
		greenActor = actor;
		greenActorGridObj = greenActor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args)
	{
		ppgTarget = (Transform)args[0];
		targetPoint = Point.zero;

		if (ScreenOrientationManager.instance != null)
		{
			ScreenOrientationManager.instance.OrientationChanged += HandleOrientationChanged;
		}

		if (ppgTarget != null)
		{
			GameGridObject ppgGridObj = ppgTarget.GetComponent<GameGridObject>();
			targetPoint = ppgGridObj.gridPosition;
		}
		else
		{
			targetPoint = greenActor.GetMovePositionTowardTarget_Puzzle(EnemyAIManager.instance.FindNearestPPGTo(greenActor.transform));
		}

		float animDuration = PlayAlertAnimations(targetPoint);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_green_chargeup", GFAudioManager.SFX_GROUP);

		greenActor.SetDangerTiles(true);

		alertTimer = new Timer(animDuration, FinishAlert);
	}

	void HandleOrientationChanged (DeviceOrientation curOrientation)
	{
		PlayAlertAnimations(targetPoint, true);
	}

	private float PlayAlertAnimations(Point targetPos, bool onlyUpdatingAlertAnim = false)
	{
		Point playDirection;

		// Align green to be facing target direction
		string introAnimation = "DashForwardIntro";
		string loopAnimation = "DashForwardIntroLoop";
		float animDuration = 1f;

		// Flips the sign of the vertical offset in landscape, so up and down follow the screen
		// rather than the grid.
		int invert = (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait) ? 1 : -1;

		// For example, a target at (2,5) seen from (2,3) gives (0,2): portrait picks DashDown,
		// landscape picks DashUp. A diagonal offset matches no branch and keeps the forward
		// animations without turning to face the target.
		playDirection = targetPos - greenActorGridObj.gridPosition;

		// Horizontal
		if (playDirection.x != 0 && playDirection.y == 0)
		{
			greenActor.FacePosition(GameGrid.instance.grid.GridToWorldPosition(targetPos));

			introAnimation = "DashForwardIntro";
			loopAnimation = "DashForwardIntroLoop";
		}
		// Down or up
		else if (playDirection.x == 0 && playDirection.y * invert < 0)
		{
			introAnimation = "DashUpIntro";
			loopAnimation = "DashUpIntroLoop";
		}
		else if (playDirection.x == 0 && playDirection.y * invert > 0)
		{
			introAnimation = "DashDownIntro";
			loopAnimation = "DashDownIntroLoop";
		}

		// On an orientation change only the loop animation is played, so the intro does not
		// restart.
		if (onlyUpdatingAlertAnim)
		{
			greenActor.animationController.Play(loopAnimation, true);
		}
		else
		{
			greenActor.animationController.Play(introAnimation, true);
			greenActor.animationController.AddToQueue(loopAnimation);
		}

		// The duration comes from the intro clip, with 1 second when the clip or its animation is
		// missing.
		AEClip animationClip = greenActor.animationController.GetClipByName(introAnimation);
		if (animationClip != null && animationClip.animation != null)
		{
			animDuration = animationClip.animation.duration;
        }

		return animDuration;
	}

	private void FinishAlert()
	{
		greenActor.HasFinishedAllActions = true;
	}

	public override void Update()
	{
		if (alertTimer != null)
		{
			alertTimer.UpdateTimer(Time.deltaTime);
		}
	}

	public override void Exit()
	{
		if (ScreenOrientationManager.instance != null)
		{
			ScreenOrientationManager.instance.OrientationChanged -= HandleOrientationChanged;
		}
		greenActor.SetDangerTiles(false);
	}

	public override void LateUpdate()
	{
	}
}

using UnityEngine;

/// <summary>
/// Idle of the enemies that chase a target: plays the idle clip (after the eye-cube Transition when
/// one is passed) and, after idleTime in Action mode, sets off after the enemy's living target
/// again, so enemies keep up with the heroines they were sent after.
/// </summary>
public class IdleBehavior : AIBehavior
{
	/// <summary>
	/// Stops every idle enemy from setting off again; tutorials set it while they hold enemies
	/// still.
	/// </summary>
	public static bool ignoreUpdate;

	public string idleAnimation = "Idle";

	/// <summary>
	/// Seconds an enemy idles before it sets off after its target again.
	/// </summary>
	public float idleTime;

	/// <summary>
	/// Frame of Transition from which an enemy spawned by an eye cube finishes that clip.
	/// </summary>
	private const int TransitionResumeFrame = 60;

	private EnemyActor enemyActor;

	protected override void Start()
	{
		base.Start();
		enemyActor = (EnemyActor)actor;
	}

	/// <summary>
	/// An optional first parameter names a clip to finish before idling ("Transition" from an eye
	/// cube).
	/// </summary>
	protected override void EnterBehavior(params object[] parameters)
	{
		enterTime = Time.time;
		actor.StopPhysicsMove();

		if (parameters.Length > 0 && parameters[0] is string)
		{
			actor.animationController.PlayFromFrame((string)parameters[0], TransitionResumeFrame, true);
			actor.animationController.AddToQueue(idleAnimation);
		}
		else
		{
			actor.animationController.Play(idleAnimation);
		}
	}

	protected override void UpdateBehavior()
	{
		if (ignoreUpdate || Time.time - enterTime < idleTime)
		{
			return;
		}

		if (enemyActor.TargetPPG != null && EnemyAIManager.instance.IsPPGAlive(enemyActor.TargetPPG))
		{
			enemyActor.SetUpToTarget(enemyActor.TargetPPG);
		}
	}

	protected override void LateUpdateBehavior()
	{
	}

	protected override void ExitBehavior()
	{
	}
}

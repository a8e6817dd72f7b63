using UnityEngine;

/// <summary>
/// Base of the giant enemies. A giant either comes out of a fusion of small enemies of one colour
/// (EnemyAIManager.StartFuseEnemies) or is spawned as it is, in which case it registers a hidden
/// group of small enemies so it can unfuse like a fused one. In Puzzle mode giants unfuse back into
/// their small enemies.
/// </summary>
public abstract class GiantEnemyActor : EnemyActor
{
	/// <summary>
	/// How many small enemies a giant spawned without a fusion stands for.
	/// </summary>
	public int defaultAmountOfFusedEnemies;

	/// <summary>
	/// Set by EnemyAIManager on a giant it made from a fusion, before the giant is shown.
	/// </summary>
	[HideInInspector]
	public bool spawnedByFusion;

	/// <summary>
	/// The small enemies the giant stands for; one eye cube bursts out for each when it dies.
	/// </summary>
	protected int enemiesFused;

	/// <summary>
	/// The core member of the giant's group, which defusing finds the giant by.
	/// </summary>
	public GameGridObject ConnectedCoreEnemy { get; set; }

	/// <summary>
	/// Heads for the given target, or for a random living heroine when none is given; attacks when
	/// in range, else moves to the target.
	/// </summary>
	public abstract void PursueNewTarget(Transform specificTarget = null);

	/// <summary>
	/// Called by EnemyAIManager on the giant made from a fusion of fusedCount enemies around the
	/// core.
	/// </summary>
	public void SpawnedByFusion(GameGridObject coreEnemy, int fusedCount)
	{
		ConnectedCoreEnemy = coreEnemy;
		enemiesFused = fusedCount;
	}

	/// <summary>
	/// Called by the giant's spawn behavior when it was not made by a fusion.
	/// </summary>
	public void SpawnedRegularly()
	{
		enemiesFused = defaultAmountOfFusedEnemies;
		EnemyAIManager.instance.AddGiantEnemyToFusionList(this, defaultAmountOfFusedEnemies);
	}

	/// <summary>
	/// Stops the giant before its group is split up again (EnemyAIManager then pools it) and plays
	/// its transition; returns that clip's length.
	/// </summary>
	public float Unfuse()
	{
		stateMachine.DisableAllBehavior();
		StopPhysicsMove();
		CancelChosenToAct();
		spawnedByFusion = false;

		animationController.PlayFromFrame("Transition", 0, true);
		return animationController.GetClipByName("Transition").animation.duration;
	}

	public override void Die(bool animateDeath)
	{
		spawnedByFusion = false;
		base.Die(animateDeath);
	}
}

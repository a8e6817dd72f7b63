/*
 * Plays a giant's spawn animation and counts spawnDelay down each frame, then tells the giant to
 * pursue a new target. Giants not spawned by fusion are also told they spawned regularly on entry.
 * Start casts the actor, so it must run before EnterBehavior.
 */
using UnityEngine;

public class SpawnGiantBehavior : AIBehavior
{
	//ANIMATION NAMES & PARAMETERS ****************************************
	//Set variables
	public float spawnDelay = 2.0f;
	public string spawnAnimation = "AttackIntroLoop";

	//Stored
	private float spawnDelayCounter = 0f;
	private bool checkingSpawnDelay = false;

	private GiantEnemyActor giantActor;

	protected override void Start()
	{
		base.Start();

		// The cast throws InvalidCastException if the actor is not a GiantEnemyActor.
		giantActor = (GiantEnemyActor)actor;
	}

	//FUNCTIONALITY ***************************************************
	protected override void EnterBehavior(params object[] parameters)
	{
		actor.animationController.Play(spawnAnimation, true);
		spawnDelayCounter = spawnDelay;

		checkingSpawnDelay = true;

		if (!giantActor.spawnedByFusion)
		{
			giantActor.SpawnedRegularly();
		}
	}

	protected override void UpdateBehavior()
	{
		if (spawnDelayCounter > 0 && checkingSpawnDelay)
		{
			spawnDelayCounter -= Time.deltaTime;

			if (spawnDelayCounter <= 0)
			{
				//Tell giant to select a target
				checkingSpawnDelay = false;
				spawnDelayCounter = 0f;
				giantActor.PursueNewTarget(null);
			}
		}
	}

	protected override void LateUpdateBehavior()
	{
	}

	protected override void ExitBehavior()
	{
	}
}

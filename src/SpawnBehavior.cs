/*
 * Runs an enemy's spawn sequence. EnterBehavior plays an appear sound and the intro and loop
 * animations, then arms a countdown. UpdateBehavior counts it down each frame and, at zero, plays
 * the outro animation and a random spawn sound. When the outro finishes, the completion handler
 * calls FinishSpawning, which switches to the configured behavior. The counter and flag are shared
 * between entry and update, and the completion handler is removed both when it fires and on exit.
 */
using UnityEngine;

public class SpawnBehavior : AIBehavior
{
	//ANIMATION NAMES & PARAMETERS ****************************************
	//Set variables
	public float spawnDelay = 2.0f;
	public AIBehaviorType switchToBehaviorOnSpawn;

	public string idleAnimation = "Idle";
	public string spawnOutroAnimation = "SpawnOutro";
	public string[] spawnSfx = new string[] { "sfx_npc_purple_spawn1", "sfx_npc_purple_spawn2", "sfx_npc_purple_spawn3", "sfx_npc_purple_spawn4" };

	//Stored
	private float spawnDelayCounter = 0f;
	private bool checkingSpawnDelay = false;

	//FUNCTIONALITY ***************************************************
	protected override void EnterBehavior(params object[] parameters)
	{
		// Any game mode other than the default disables this behavior before any sound or
		// animation plays.
		if (GameModeManager.instance.gameMode != default(GameMode))
		{
			DisableBehavior();
			return;
		}

		bool skipDelay = false;
		// An optional first parameter, cast to bool, replaces the configured delay with a fixed
		// 0.55 seconds.
		if (parameters.Length > 0)
			skipDelay = (bool)parameters[0];

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_puddleappear", GFAudioManager.SFX_GROUP, string.Empty, 1f);

		//Play spawn animations
		actor.animationController.Play("SpawnIntro", true);
		actor.animationController.AddToQueue("SpawnLoop");

		//Start checking spawn delay
		if (!skipDelay)
		{
			spawnDelayCounter = spawnDelay;
		}
		else
		{
			spawnDelayCounter = 0.55f;
		}

		checkingSpawnDelay = true;
	}

	public void SetFirstSpawnFrame()
	{
		if (actor != null && actor.animationController != null)
		{
			actor.animationController.PlayFromFrame("SpawnIntro", 0, true);
			actor.animationController.animator.GoToAndStop(0);
		}
	}

	protected override void UpdateBehavior()
	{
		// The flag is cleared at zero, so the outro starts once per entry. For example, spawnDelay
		// 2 at 60 fps ends after about 120 frames.
		if (spawnDelayCounter > 0 && checkingSpawnDelay)
		{
			spawnDelayCounter -= Time.deltaTime;

			if (spawnDelayCounter <= 0)
			{
				checkingSpawnDelay = false;
				spawnDelayCounter = 0f;

				actor.animationController.Play(spawnOutroAnimation, true);
				// The handler removes itself before finishing, so a later completion of another
				// animation does not repeat the switch.
				actor.animationController.animator.AnimationComplete += AlertSpawnOutroAnimationComplete;

				GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + spawnSfx[Random.Range(0, spawnSfx.Length)], GFAudioManager.SFX_GROUP, string.Empty, 1f);
			}
		}
	}

	private void AlertSpawnOutroAnimationComplete(AEAnimator obj)
	{
		actor.animationController.animator.AnimationComplete -= AlertSpawnOutroAnimationComplete;
		FinishSpawning();
	}

	public void FinishSpawning()
	{
		if (actor is EnemyActor)
		{
			((EnemyActor)actor).SetUpMatchShield();
		}

		actor.animationController.Play(idleAnimation);
		parentStateMachine.SwitchToBehavior(switchToBehaviorOnSpawn, true);

		//Go back to idle puzzle state if needed.
		if (actor.puzzleStateMachine.activeStateName == PPGirlAIStateNames.SPAWN)
		{
			// The puzzle state is changed only while it is still SPAWN, which leaves any other
			// state as it is.
			actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
		}
	}

	protected override void LateUpdateBehavior()
	{

	}

	protected override void ExitBehavior()
	{
		// Removing the handler on exit stops an outro that finishes after leaving from still
		// calling FinishSpawning.
		actor.animationController.animator.AnimationComplete -= AlertSpawnOutroAnimationComplete;
	}
}

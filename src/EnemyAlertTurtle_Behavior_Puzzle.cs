/*
 * Plays the turtle's alert: the HideIntro animation followed by HideIdle, plus an alert sound.
 * Update marks the actor as finished once Time.time passes the end of the intro clip, and
 * checkingTimer makes sure this happens only once.
 */
using UnityEngine;

public class EnemyAlertTurtle_Behavior_Puzzle : State
{
	private EnemyActor actor;
	GameGridObject gridObject;
	bool checkingTimer;
	float finishedTimer;

	public EnemyAlertTurtle_Behavior_Puzzle(EnemyActor actor)
	{
		this.actor = actor;
		gridObject = actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args)
	{
		actor.animationController.Play("HideIntro", true);
		actor.animationController.AddToQueue("HideIdle");

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_angryalert", GFAudioManager.SFX_GROUP);

		checkingTimer = true;
		// Stores an absolute deadline of the current time plus the HideIntro duration, so the
		// HideIntro clip and its animation must exist.
		finishedTimer = Time.time + actor.animationController.GetClipByName("HideIntro").animation.duration;
	}

	public override void Update()
	{
		if (checkingTimer && Time.time > finishedTimer)
		{
			checkingTimer = false;
			actor.HasFinishedAllActions = true;
		}
	}
	public override void LateUpdate()
	{
	}

	public override void Exit()
	{
	}
}

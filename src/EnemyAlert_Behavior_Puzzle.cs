/*
 * Plays a general enemy alert. Optional arguments replace the intro and loop animation names. The
 * alert sound plays and the danger tiles stay marked until Exit. A TimerManager timer marks the
 * actor as finished once the intro has played, so Update has nothing to do.
 */
using UnityEngine;

public class EnemyAlert_Behavior_Puzzle : State
{
	private EnemyActor actor;
	private GameGridObject gridObject;

	public EnemyAlert_Behavior_Puzzle(EnemyActor actor)
	{
		this.actor = actor;
		gridObject = actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args)
	{
		string anim = "AlertIntro";
		string loopAnim = "AlertLoop";
        // The first argument replaces only the intro, so passing a single name still loops
        // AlertLoop.
        if (args.Length > 0)
        {
            anim = (string)args[0];
        }
        if (args.Length > 1)
        {
            loopAnim = (string)args[1];
        }
		actor.animationController.Play(anim, true);
		actor.animationController.AddToQueue(loopAnim);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_angryalert", GFAudioManager.SFX_GROUP);

		AEClip animationClip = actor.animationController.GetClipByName(anim);
		if (animationClip != null) {
			// The delay is the intro clip's duration, or 1 second when no clip has that name.
			TimerManager.StartTimer(animationClip.animation.duration, FinishAlert);
		} else {
			TimerManager.StartTimer(1f, FinishAlert);
		}
		
		actor.SetDangerTiles(true);
	}

	private void FinishAlert()
	{
		actor.HasFinishedAllActions = true;
	}

	public override void Update()
	{
	}

	public override void LateUpdate()
	{
	}

	public override void Exit()
	{
		actor.SetDangerTiles(false);
	}
}

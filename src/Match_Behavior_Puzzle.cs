/*
 * Plays the standard match sequence for one enemy. Enter removes it from the spawner, and from the
 * grid unless it is a MojoFist, or under active super speed only flashes it, then starts PlayMatch
 * on the GameController. PlayMatch plays the match clip and waits out a stagger delay and any
 * super speed. It then plays Match_Explosion, shakes the camera, and kills the actor or leaves a
 * MojoFist idle and malfunctioned.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Match_Behavior_Puzzle : State
{

	EnemyActor _actor;
	GameGridObject _gridObject;
	float _delay;

	bool ppgHasSuperSpeed;
	public string matchSFX = "Audio/Sound/sfx_sugarmode_enemymatch";


	public Match_Behavior_Puzzle (EnemyActor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject> ();
	}

	private IEnumerator playMatchCoroutine;
	public override void Enter (params object[] args)
	{
		_gridObject.ResetPosition();

		ppgHasSuperSpeed = false;
		foreach (PPGirl ppgirl in GameController.instance.ppGirls) 
		{
			if(ppgirl.HasStatusEffect(StatusEffectType.SuperSpeed))
			{
				if(ppgirl.GetStatusEffect<SuperSpeedEffect> ().effectOfficallyActive)
				{
					ppgHasSuperSpeed = true;
				}
			}
		}

		if (!ppgHasSuperSpeed) 
		{
			PuzzleModeController.AddNonIdleState (this);
			// A MojoFist keeps its grid cell, since it survives the match and returns to IDLE.
			if (_actor.enemyType != EnemyType.MojoFist)
			{
				PuzzleModeController.instance.RemoveGameGridObject(_gridObject);	
			}
			SpawnerManager.RemoveEnemy (_actor.gameObject);
		} 
		else 
		{
			_actor.AddStatusEffect (StatusEffectType.SuperSpeedFlash);
		}

        // With no args the delay is 0; otherwise args[0] must be a boxed int, for example 4 at
        // time scale 1 gives 0.15 * 3 = 0.45 s.
        if (args.Length == 0)
        {
            _delay = 0;
        }
        else
        {
            _delay = 0.15f * ((int)args[0] - 1) * Time.timeScale;
        }
        

		_actor.CancelChosenToAct ();

		if (playMatchCoroutine != null) {
			GameController.instance.StopCoroutine (playMatchCoroutine);
		}

		playMatchCoroutine = PlayMatch ();
		GameController.instance.StartCoroutine (playMatchCoroutine);

	}



	private IEnumerator PlayMatch()
	{
		GFAudioManager.instance.PlayClipFromResources (matchSFX, GFAudioManager.SFX_GROUP, string.Empty, 1.0f);

		if (!_actor.SuperSpeedMatched) 
		{
			_actor.animationController.Play("Match", true);
			AEAnimator animator = _actor.animationController.animator;
			while (animator.isPlaying && _actor.animationController.currentClip.name.Equals ("Match")) 
			{
				yield return null;
			}

			yield return new WaitForSeconds(_delay);
		}


		bool inSuperSpeedLoop = false;
		// The actor stays registered as non-idle through this wait; the first pass marks it
		// SuperSpeedMatched, so a later entry skips the match clip.
		while (ppgHasSuperSpeed) {
			ppgHasSuperSpeed = false;
			foreach (PPGirl ppgirl in GameController.instance.ppGirls) 
			{
				if(ppgirl.HasStatusEffect(StatusEffectType.SuperSpeed))
				{
					if(ppgirl.GetStatusEffect<SuperSpeedEffect> ().effectOfficallyActive)
					{
						ppgHasSuperSpeed = true;
					}
				}
			}

			if(!inSuperSpeedLoop)
			{
				inSuperSpeedLoop = true;
				_actor.SuperSpeedMatched = true;
			}
			yield return new WaitForEndOfFrame ();
		}
					
		_actor.animationController.Play("Match_Explosion");
		while (_actor.animationController.animator.isPlaying && _actor.animationController.currentClip.name.Equals ("Match_Explosion")) {
			yield return null;
		}

		// The non-idle entry is cleared before Die or the IDLE change, and Exit clears it again.
		PuzzleModeController.RemoveNonIdleState (this);
		CameraShake.instance.SetPositionIntensity(3.0f, 3.0f,0.0f);

      if (_actor.enemyType != EnemyType.MojoFist)
        {
            _actor.Die(true);
        }
        else
        {
            ComboMeter.instance.ShowComboMeter(true);
            _actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
            ((MojoFist)_actor).SetMalfunctioned(true);
        }
         
	}


	public override void Update ()
	{

	}
	public override void LateUpdate ()
	{

	}

	public override void Exit ()
	{
		if (playMatchCoroutine != null) {
			GameController.instance.StopCoroutine (playMatchCoroutine);
		}
		_actor.RemoveStatusEffect (StatusEffectType.SuperSpeedFlash, 0f);
		PuzzleModeController.RemoveNonIdleState (this);
	}
}

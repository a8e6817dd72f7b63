/*
 * Runs the match-and-beam sequence for one enemy on the puzzle grid. Enter records where the enemy
 * sits, takes it off the grid unless a girl's super speed is active, and starts PlayMatch on the
 * GameController. PlayMatch plays the match clip, waits out a stagger delay and any active super
 * speed, and plays an explosion. It then walks outward tile by tile in each beam direction,
 * pushing enemies into match checks or dizziness and setting off interactables. Finally it kills
 * the actor, or puts a MojoFist back on the grid as idle and malfunctioned; Exit stops the
 * coroutine and clears the flash effect and non-idle registration.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class MatchBeam_Behavior_Puzzle : State
{
	/// <summary>
	/// Extra seconds held after the explosion clip before the beam fires; it is added on top of the
	/// 0.25 s fallback pause when that pause applies.
	/// </summary>
	public float popDelay;

	private EnemyActor _actor;
	private GameGridObject _gridObject;
	private float _delay;
	/// <summary>
	/// Grid cell and world position are captured in Enter before the object is reset and removed
	/// from the grid, so the beam still starts from where the enemy stood.
	/// </summary>
	private Point gridPosition;
	private Vector3 gridWorldPosition;
	/// <summary>
	/// True fires along both axes and spawns two beam effects; false fires only up and down with a
	/// single vertical effect.
	/// </summary>
	public bool useCrossBeams = true;

	/// <summary>
	/// Set in Enter and re-evaluated each frame by PlayMatch while any girl's super speed is
	/// officially active.
	/// </summary>
	bool ppgHasSuperSpeed;
    private Color colorClear = new Color(0, 0, 0, 0.0001f);
	public string matchSFX = "Audio/Sound/sfx_sugarmode_enemymatch";

	public MatchBeam_Behavior_Puzzle (EnemyActor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject> ();
	}

	/// <summary>
	/// Held so that a re-entry or Exit can stop the running sequence before another one starts.
	/// </summary>
	private IEnumerator playMatchCoroutine;
	public override void Enter (params object[] args)
	{
		// These reads come before ResetPosition and RemoveGameGridObject below, so they still see
		// the enemy's original cell.
		gridPosition = _gridObject.gridPosition;
		gridWorldPosition = _gridObject.gameGrid.grid.GridToWorldPosition(_gridObject.gridPosition);

		_gridObject.ResetPosition();


		ppgHasSuperSpeed = false;
		// The flag becomes true if at least one girl has SuperSpeed whose effect is officially
		// active; an effect that is not yet official does not count.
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

		// Without super speed the enemy is registered as non-idle and removed from the grid and
		// spawner at once; with it, the enemy stays in place and only gets the flash effect while
		// PlayMatch waits.
		if (!ppgHasSuperSpeed) 
		{
			PuzzleModeController.AddNonIdleState (this);
			PuzzleModeController.instance.RemoveGameGridObject (_gridObject);

			SpawnerManager.RemoveEnemy (_actor.gameObject);
		} 
		else 
		{
			_actor.AddStatusEffect (StatusEffectType.SuperSpeedFlash);
		}

		// args[0] must be a boxed int giving the enemy's place in the match; for example 3 at time
		// scale 1 gives 0.15 * 2 = 0.3 s, and the first enemy gets no delay.
		_delay = 0.15f * ((int)args [0] - 1) * Time.timeScale;

		_actor.CancelChosenToAct ();

		// Stopping the previous coroutine keeps two sequences for the same actor from running at
		// once.
		if (playMatchCoroutine != null) {
			GameController.instance.StopCoroutine (playMatchCoroutine);
		}

		playMatchCoroutine = PlayMatch ();
		GameController.instance.StartCoroutine (playMatchCoroutine);

	}



	private IEnumerator PlayMatch()
	{
		GFAudioManager.instance.PlayClipFromResources (matchSFX, GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
		AEAnimator animator = _actor.animationController.animator;

        // An actor already marked SuperSpeedMatched skips the match clip and the stagger delay.
        if (!_actor.SuperSpeedMatched)
        {
            _actor.animationController.Play("Match", true);
            // The wait ends when the clip stops or another clip replaces Match.
            while (animator.isPlaying && _actor.animationController.currentClip.name.Equals("Match"))
            {
                yield return null;
            }
            yield return new WaitForSeconds(_delay);
        }

        bool inSuperSpeedLoop = false;
        // Polls once per frame until no girl has officially active super speed; the first pass
        // marks the actor SuperSpeedMatched and drops it from the non-idle set, and it is added
        // back after the loop.
        while (ppgHasSuperSpeed)
        {
            ppgHasSuperSpeed = false;
            foreach (PPGirl ppgirl in GameController.instance.ppGirls)
            {
                if (ppgirl.HasStatusEffect(StatusEffectType.SuperSpeed))
                {
                    if (ppgirl.GetStatusEffect<SuperSpeedEffect>().effectOfficallyActive)
                    {
                        ppgHasSuperSpeed = true;
                    }
                }
            }
            if (!inSuperSpeedLoop)
            {
                inSuperSpeedLoop = true;
                _actor.SuperSpeedMatched = true;
                PuzzleModeController.RemoveNonIdleState(this);
            }
            yield return new WaitForEndOfFrame();
        }

        PuzzleModeController.AddNonIdleState(this);

        //If new explosion animation is defined on object, use that, otherwise just Match_Explosion			
        string explosionAnimation = "Match_Explosion_Beam";
        bool addPopDelay = false;
        // With no beam-specific clip the plain explosion is used, and a 0.25 s pause is added
        // before the beam.
        if (_actor.animationController.GetClipByName(explosionAnimation) == null)
        {
            explosionAnimation = "Match_Explosion";
            addPopDelay = true;
        }
        else
        {
            // Starts the actor almost transparent and fades the tint to white over the clip's
            // duration with an out-sine ease.
            animator.tintColor = colorClear;
            DOTween.To(() => animator.tintColor, x => animator.tintColor = x, Color.white, _actor.animationController.GetClipByName(explosionAnimation).animation.duration).SetEase(Ease.OutSine);
        }
			
        _actor.animationController.Play(explosionAnimation);

		while (animator.isPlaying && _actor.animationController.currentClip.name.Equals (explosionAnimation)) 
		{
			yield return null;
		}
        // The tint goes back to almost transparent once the explosion clip finishes or is
        // replaced.
        animator.tintColor = colorClear;

		// A slight zoom is held during the pause and reset to 1.0 just before the beam fires with
		// a camera shake.
		GameCamera.instance.targetZoomFactor = 1.025f;

        if (addPopDelay)
        {
            yield return new WaitForSeconds(.25f);
        }

        yield return new WaitForSeconds (popDelay);

		GameCamera.instance.targetZoomFactor = 1.0f;

		CameraShake.instance.SetPositionIntensity (new Vector3(8.0f, 8.0f));

		GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_matchbeam", GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
		List<Point> checkDirections;
		if (useCrossBeams) {
			checkDirections = new List<Point> () { GridDirection.left, GridDirection.right, GridDirection.up, GridDirection.down };
			MatchBeam beamerH = ObjectPool.GetObjectFromResource<MatchBeam> ("Prefabs/FX/MatchBeam",gridWorldPosition);
			beamerH.SetDirection(MatchBeamDirection.Horizontal);

			MatchBeam beamerV = ObjectPool.GetObjectFromResource<MatchBeam> ("Prefabs/FX/MatchBeam",gridWorldPosition);
			beamerV.SetDirection(MatchBeamDirection.Vertical);

		} else {
			checkDirections = new List<Point> () { GridDirection.up, GridDirection.down };
			MatchBeam beamerV = ObjectPool.GetObjectFromResource<MatchBeam> ("Prefabs/FX/MatchBeam",gridWorldPosition);
			beamerV.SetDirection(MatchBeamDirection.Vertical);
		}


		int len = checkDirections.Count;
		// Each direction is scanned from the tile next to the origin until GetDataAtGridPosition
		// returns null, so testPoint ends on the first position past the last tile.
		for (int i = 0 ; i < len ; i++) 
		{
			Point direction = checkDirections [i];
			Point testPoint = gridPosition + direction;
			GameGridTileData data = GameController.instance.gameGrid.GetDataAtGridPosition (testPoint, true);

			while (data != null)
			{
				if (data.topObject != null)
				{
					if (data.topObject.tag.Equals ("Enemy"))
					{
						EnemyActor enemyActor = data.topObject.GetComponent<EnemyActor> ();
						// Enemies already in MATCH_BEAM or MATCH, and any BigBuddyActor, are
						// passed over so the beam does not restart their match.
						if (enemyActor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH_BEAM)
						{
							if (enemyActor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH)
							{
                                if (!(enemyActor is BigBuddyActor))
                                {
                                    // The beam direction is passed with CHECK_MATCH; an enemy
                                    // still IDLE afterwards goes dizzy unless it is a MojoFist or
                                    // of White or Black type, and a MojoFist takes its
                                    // damageTakenByMatchBeams instead.
                                    enemyActor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.CHECK_MATCH, direction);

                                    //FORCE the dizzy state, in case they are not touching any pieces currently.
                                    //This lets us hit enemies with the beam at the start of the grid.
                                    if (enemyActor.puzzleStateMachine.activeStateName == PPGirlAIStateNames.IDLE 
                                        && !(enemyActor is MojoFist) 
                                        && enemyActor.enemyType != EnemyType.White && enemyActor.enemyType != EnemyType.Black)
                                    {
                                        enemyActor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DIZZY);
                                    }
                                    else if (enemyActor is MojoFist)
                                    {
                                        ((MojoFist)enemyActor).GetComponent<ReactToDamage>().React(
                                            new DamageInfo(((MojoFist)enemyActor).damageTakenByMatchBeams, null)
                                        );
                                    }

                                }
							}
						}
					}
						else
						{
							// Only non-enemy top objects reach this branch, and interactables are
							// handled only when beamCanDetonate is set.
							if (GameSettings.instance.beamCanDetonate)
							{
								if (data.topObject.tag.Equals("Interactable") || data.topObject.tag.Equals("InteractableActionOnly"))
								{
									Actor interactable = data.topObject.GetComponent<Actor>();
									if (interactable as Bomb != null)
									{
										// A bomb already in its detonate state is not told to
										// detonate again.
										if (interactable.puzzleStateMachine.activeStateName != "detonate")
										{
											interactable.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
										}
									}
									else if (interactable as Crate != null)
									{
										interactable.puzzleStateMachine.ChangeState(PPGirlAIStateNames.BREAKOPEN, true);
									}
                                    else if (interactable as ElectricBox != null)
                                    {
                                        ((ElectricBox)interactable).health.TakeDamage(new DamageInfo(((ElectricBox)interactable).health.MaxHealth, null));
                                    }
										// Interactables advance to the next tile here and
										// continue, so the Player and enemy-child checks below are
										// skipped for them.
										testPoint = data.gridPosition + direction;
										data = GameController.instance.gameGrid.GetDataAtGridPosition(testPoint);
										continue;
								}
							}
							// A frozen player hit by the beam starts losing the frozen effect;
							// players take no damage.
							if (data.topObject.tag.Equals ("Player"))
							{
								Actor player = data.topObject.GetComponent<Actor> ();
								if (player != null)
								{
									if (player.HasStatusEffect (StatusEffectType.Frozen))
									{
										player.GetStatusEffect<FrozenEffect> ().StartRemovingEffect ();
									}
								}
							}
							else if (data.topObject.transform.parent != null && data.topObject.transform.parent.tag.Equals ("Enemy"))
							{
								// A top object whose parent is tagged Enemy is handled through
								// that parent's EnemyActor; only a BigBuddyActor takes damage
								// here, with this actor as source and MatchDamage as type.
								EnemyActor enemyActor = data.topObject.GetComponentInParent<EnemyActor> ();
								if (enemyActor != null)
								{
                                    if (enemyActor is BigBuddyActor){
                                        enemyActor.GetComponent<ReactToDamage>().React(new DamageInfo(((BigBuddyActor)enemyActor).damageTakenByMatchBeams, 
                                            _actor.gameObject, 
                                            DamageType.MatchDamage));
                                    }
								}
							}
						}
				}

				testPoint = data.gridPosition + direction;
				data = GameController.instance.gameGrid.GetDataAtGridPosition (testPoint);
			}

            if (data == null)
            {
                // On stages 01_10 and 03_10, a beam that leaves the grid below row 1 inside the
                // column range damages MojoMechActor.Instance, if it exists.
                if (SpawnerManager.stageID == Stage.ID_01_10 || SpawnerManager.stageID == Stage.ID_03_10)
                {
                    if (testPoint.y < 1 && testPoint.x >= 0 && testPoint.x <= GameGrid.instance.columns-1 && MojoMechActor.Instance != null)
                    {
                        MojoMechActor.Instance.GetComponent<ReactToDamage>().React(new DamageInfo(MojoMechActor.Instance.damageTakenByMatchBeams));
                    }
                }
            }
		}

        // Other actors die; a MojoFist goes back on the grid at the cell under its current world
        // position, returns to IDLE, brings up the combo meter and is marked malfunctioned.
        if (_actor.enemyType != EnemyType.MojoFist)
        {
            _actor.Die(true);
        }
        else
        {
            Point fistPoint = GameGrid.instance.grid.WorldToGridPosition(_actor.transform.position);
            PuzzleModeController.instance.AddGameGridObject(_gridObject, fistPoint.y, fistPoint.x, true, false);
            _actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
            ComboMeter.instance.ShowComboMeter(true);
            ((MojoFist)_actor).SetMalfunctioned(true);
        }
		
	}


	public override void Update ()
	{

	}

	public override void LateUpdate ()
	{

	}

	/// <summary>
	/// Exit can stop the sequence partway, so an interrupted match never reaches the beam or Die.
	/// </summary>
	public override void Exit ()
	{
		if (playMatchCoroutine != null) {
			GameController.instance.StopCoroutine (playMatchCoroutine);
		}
		_actor.RemoveStatusEffect (StatusEffectType.SuperSpeedFlash, 0f);
		PuzzleModeController.RemoveNonIdleState (this);
	}
}

using UnityEngine;
using System.Collections;
using System;
using DG.Tweening;

/// <summary>
/// Puzzle-mode detonation: after a short delay it hits all eight surrounding tiles, then returns
/// the bomb to the pool.
/// </summary>
public class Bomb_State_Detonate: State {
	private Actor			_actor;
	private GameGridObject	_gridObject;

	private float			delayCounter;
	
	private Point			bombPosition;
	private PPGirl			PPGThrownBy;
	
	public Bomb_State_Detonate(Actor actor) {
		_actor      = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args) {
		PuzzleModeController.AddNonIdleState(this);

		// The thrower is optional; it is only passed on to crates broken by this blast.
		if ( args.Length > 0 && args[0] as PPGirl != null ) {
			PPGThrownBy = ( PPGirl ) args[0];
		}

		bombPosition = _gridObject.gridPosition;
		// The position is read before removal, since the blast is centred on the tile the bomb
		// held.
		_gridObject.RemoveFromGrid();

		delayCounter = 0.1f;

		_actor.animationController.Play( "Explode" );

		// An inactive bomb would not run Update, so it goes straight back to idle and never
		// explodes.
		if ( !_actor.gameObject.activeInHierarchy ) {
			ChangeState( PPGirlAIStateNames.IDLE );
		}
	}
	
	public override void Update() {
		// The 0.1 s delay runs on scaled time, so it stretches while time is slowed.
		if ( delayCounter > 0 ) {
			delayCounter -= Time.deltaTime;
			if ( delayCounter > 0 ) return;
		}

		ObjectPool.GetObjectFromResource( "Prefabs/FX/RainbowExplosion", GameGrid.instance.grid.GridToWorldPosition(bombPosition), true );
		GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_items_bombexplode", GFAudioManager.SFX_GROUP, string.Empty, 2f );
		CameraShake.instance.SetPositionIntensity( 40f, 40f );
		GameController.instance.StartCoroutine( DelayBlurEffect() );
		GameGridObject goTarget = null;

		var directions = GridDirection.allDirections;
		int countDirections = directions.Count;
		int i;

		// surrounding enemies react to the bomb before it explodes!
		for (i = 0; i < countDirections; i++) {	// adjacent enemies
			goTarget = GameGrid.instance.GetObjectAtGridPosition(bombPosition + directions[i]);	// get the object at the corresponding location

			if ( goTarget != null && goTarget.tag.Equals( "Enemy" ) ) {	// if the object is an enemy
				var enemyActor = goTarget.GetComponent<Actor>();
				if ( !enemyActor.puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.SPAWN ) && !(enemyActor is BigBuddyActor) ) {
					enemyActor.puzzleStateMachine.ChangeState( PPGirlAIStateNames.CHECK_MATCH, directions[i] );	// simulate a generic match so the enemy plays its animation
				}
			}
		}
		for (i = 0; i < countDirections; i++) {	// surrounding others
			// The second pass reads the object grid, so it also finds objects not on the live
			// grid.
			goTarget = GameGrid.instance.GetObjectAtGridPosition(bombPosition + directions[i], true);	// get the object at the corresponding location from the object grid

			if ( goTarget != null ) {	// if an object is here
				var isBigBuddy = goTarget.GetComponentInParent<BigBuddyActor>();
				if( goTarget.tag.Equals( "Enemy" ) || isBigBuddy ) {	// if the object is an enemy
					if( isBigBuddy ) {
						// for the big buddy take the damage number OR make some other react to damage method for large nimey actors
						goTarget.GetComponentInParent<ReactToDamage>().React( new DamageInfo( ((Bomb)_actor).damage, _actor.gameObject, DamageType.BombPuzzle ) );
					} else {
						// for small actors make them die in one shot
						goTarget.GetComponent<ReactToDamage>().React( new DamageInfo( goTarget.GetComponent<EnemyActor>().health.MaxHealth, _actor.gameObject, DamageType.BombPuzzle ) );
					}
				} else if( goTarget.tag.Equals( "Interactable" ) || goTarget.tag.Equals( "InteractableActionOnly" ) ) {	// if the object is an interactable
					var actor = goTarget.GetComponent<Actor>();
					
					// Neighbouring bombs and missiles detonate in turn, so blasts can chain.
					if ( actor as Bomb != null || actor as MojoMissileActor != null ) {
						actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
					}
					else if ( actor as Crate != null ) {
						if (PPGThrownBy != null)
							(( Crate ) actor).PPGThrownBy = PPGThrownBy;
						actor.puzzleStateMachine.ChangeState( PPGirlAIStateNames.BREAKOPEN, true );
					}
					else if ( actor as ElectricBox != null )
						((ElectricBox) actor).health.TakeDamage( new DamageInfo( (( ElectricBox ) actor).health.MaxHealth, null, DamageType.None ) );
				} else if (goTarget.tag.Equals( "Player" )) {
					var a = goTarget.GetComponent<Actor>();
					if (a != null) {
						if (a.HasStatusEffect(StatusEffectType.Frozen)) {
							a.GetStatusEffect<FrozenEffect>().StartRemovingEffect();
						}
					}
				}
			}
		}

		if ( _actor is MojoMissileActor ) {
			( ( MojoMissileActor ) _actor ).DetonatedInPuzzle(); // fire off that event to inform Mojo the puzzle is completed
		}

		PPGThrownBy = null;
		PuzzleModeController.instance.RemoveGameGridObject( _gridObject );
		// Changing to idle first lets Exit run before the object is pooled.
		ChangeState(PPGirlAIStateNames.IDLE);

		SpawnerManager.RemoveCollectible( _gridObject.gameObject );

		ObjectPool.PoolObject( _gridObject.gameObject );
	}

	/// <summary>
	/// The blur starts 0.16 s after the blast and fades from 0.4 to zero over 0.425 s.
	/// </summary>
	IEnumerator DelayBlurEffect() {
		yield return new WaitForSeconds( 0.16f );
		var radialEffect = GameCamera.instance.GetComponent<Colorful.RadialBlur>();
		if (radialEffect != null) {
			radialEffect.Strength = 0.4f;
			radialEffect.Sharpness = 29f;
			radialEffect.Darkness = 50f;
			radialEffect.Center = GameCamera.instance.GetComponent<Camera>().WorldToViewportPoint(_actor.transform.position);
			DOTween.To(()=> radialEffect.Strength, x=> radialEffect.Strength = x, 0f, 0.425f).SetEase(Ease.InSine);
		}
	}
	
	public override void LateUpdate() {
	}
	
	public override void Exit() {
		PuzzleModeController.RemoveNonIdleState(this);
	}
}

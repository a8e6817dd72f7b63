/*
 * Runs a puzzle piece enemy that swaps in its own spawn states and sounds, and ignores damage,
 * alerts, targeting and danger tiles. Any game-mode change kills it while it is active. Die
 * unregisters it from the puzzle grid and the spawner and awards score, adding combo particles in
 * action mode or when forceComboParticle is set. It then shuts down both state machines and its
 * tweens, and either plays a quick explosion or pools itself at once.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class EnemyMojoPiece : EnemyActor 
{
	protected override void Awake()
	{
		base.Awake();

		// The base SPAWN and SPAWN_IN states are removed before same-named replacements are added;
		// the bump and match states keep their behavior but get piece-specific sound paths.
		_puzzleStateMachine.RemoveState(PPGirlAIStateNames.SPAWN);
		_puzzleStateMachine.RemoveState(PPGirlAIStateNames.SPAWN_IN);
		_puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN, new SpawnMojoPiece_Behavior(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN_IN, new SpawnInMojoPiece_Behavior(this));
		((Bump_Behavior_Puzzle)_puzzleStateMachine.GetState(PPGirlAIStateNames.BUMP)).bumpSfxName = "Audio/Sound/sfx_npc_mojo_robotpiecesbump";
		((Match_Behavior_Puzzle)_puzzleStateMachine.GetState(PPGirlAIStateNames.MATCH)).matchSFX = "Audio/Sound/sfx_npc_mojo_robotobjectsmatch";
		((MatchBeam_Behavior_Puzzle)_puzzleStateMachine.GetState(PPGirlAIStateNames.MATCH_BEAM)).matchSFX = "Audio/Sound/sfx_npc_mojo_robotobjectsmatch";

	}
	protected override void HandleGameModeChanged(GameMode newGameMode)
	{
		//remove ourselves when the game mode changes so that the robot doesn't do any new actions once the player has exited the puzzle
		if(gameObject.activeInHierarchy)
		{
			// Dies with animation so it cannot act after the player leaves the puzzle.
			Die(true);
		}
	}
	public override void AlertEnemy()
	{
		//nothing
	}
	protected override void DamageTaken(DamageInfo damageInfo)
	{
	}
	public override bool CanBeCountered()
	{
		return false;
	}
	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	{
		return new Point();
	}
	public override bool InRangeToAttackPuzzle()
	{
		return false;
	}
	public override void SetUpToTarget(Transform target)
	{

	}
	public override void SetDangerTiles(bool isDangerous)
	{
	}
	public override void Die(bool animateDeath)
	{
		PuzzleModeController.instance.RemoveGameGridObject(GetComponent<GameGridObject>());
		SpawnerManager.RemoveEnemy(gameObject);
		
		//only give combos in action mode
		if(GameModeManager.instance.gameMode == GameMode.Action || forceComboParticle)
		{
			ComboMeter.instance.ShowComboMeter(true);
			
			//display combo popping particles
			GameObject PopEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/NPC_ComboPop_Particle", transform.position, true);
			// Maps the effect from the game camera's world space into the GUI camera's, so the pop
			// shows at the matching spot over the UI; z is flattened to 0.
			Vector3 newPos = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, PopEffect.transform.position);
			newPos.z = 0;
			PopEffect.transform.position = newPos;
			
			ParticleSystem PopSystem = PopEffect.GetComponentInChildren<ParticleSystem>();
			PopSystem.GetComponent<Renderer>().material = GetPopGooMaterial();
			
			// A single particle is emitted and its system handed to the combo meter's attractor.
			PopSystem.Emit(1);
			ParticleSystem PopSubEmitter = PopSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
			PopSubEmitter.GetComponent<Renderer>().material = GetPopGooSubEmitterMaterial();
			ComboMeter.instance.particleAttractor.AttractParticleSystem(PopSystem, PopSystem.transform.parent);
			
			//pool the pop effect after some time 
			TimerManager.StartTimer(5f, delegate(){
				ObjectPool.PoolObject(PopEffect, false);
				
			});
		}

		// Score gets the plain reward, while the popup shows reward times combo with a floor of 1:
		// reward 10 at combo 0 shows 10, at combo 3 shows 30.
		ScoreCounter.instance.AddToScore(scoreReward, true);

		GameObject pointDisplay = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/PointDisplay")) as GameObject;
		pointDisplay.GetComponent<PointDisplay>().PointDisplayAmountAndWorldPos(scoreReward * Mathf.Max(ComboMeter.instance.currentComboAmount, 1), transform.position);


		// Behaviors are disabled and state changes locked, the puzzle state is set to NULL, and
		// DOKill(false) stops tweens without jumping them to their end, so nothing moves the dead
		// piece.
		stateMachine.DisableAllBehavior();
		stateMachine.SetAbleToChangeState(false);
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL, new object[]{});
		transform.DOKill(false);
		
		targetPPG = null;

		if(tapObject != null)
		{
			tapObject.SetActive(false);
		}
		if(overlayObject != null)
		{
			overlayObject.SetActive(false);
		}
		
		// Animates only when active and requested; otherwise pooled immediately.
		if(gameObject.activeInHierarchy && animateDeath)
		{
			StartCoroutine(DeathAnimation());
		}
		else
		{
			ObjectPool.PoolObject(gameObject, false);
		}

	}
	protected override IEnumerator DeathAnimation()
	{
		
		// Integer Random.Range excludes its max, so the index covers 0 to Length-1 of deathSfx.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + deathSfx[UnityEngine.Random.Range(0, deathSfx.Length)], GFAudioManager.SFX_GROUP, string.Empty, 1f);
		ObjectPool.GetObjectFromResource("Prefabs/FX/ExplosionGeneric", transform.position, true);
		// Pooled before the single yield, so the object returns in the same frame the coroutine
		// starts.
		ObjectPool.PoolObject(gameObject, false);
		yield return null;
	}
}

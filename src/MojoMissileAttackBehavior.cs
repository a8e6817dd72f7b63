/*
 * Fires a missile volley at random grid cells. On entry every cell is listed. The sequence then
 * draws missileCount distinct cells for pooled mortar markers, spawns a missile at each marker
 * after 4.25 s, and returns to Idle 3 s later. Up to three missiles that land on an empty cell are
 * flagged as duds. Markers are returned to the pool either at the end of the volley or by
 * ExitBehavior when the volley is interrupted. realBullseyes is emptied in both paths, so no
 * marker is pooled twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class MojoMissileAttackBehavior : AIBehavior {
	public ProjectileInfo projectileInfo;
	public int missileCount = 8;
	public float alertDuration = 1f;
	private MojoMechActor mojo;
	private List<BullseyeTarget> realBullseyes = new List<BullseyeTarget>();
	/// <summary>
	/// Rebuilt on each entry, so cells drawn in the last volley become available again.
	/// </summary>
	private List<Point> everyGridPoint = new List<Point>();

	protected override void Start() {
		base.Start();
		mojo = (MojoMechActor)actor;
	}
	protected override void EnterBehavior(params object[] parameters) {
		everyGridPoint.Clear();
		for(int i = 0; i < GameGrid.instance.columns; i++) {
			for(int j = 0; j < GameGrid.instance.rows; j++) {
				everyGridPoint.Add(new Point(i, j));
			}
		}

		// Started by name so the string-based StopCoroutine in ExitBehavior can stop it.
		StartCoroutine("AttackSequence");
	}

	private IEnumerator AttackSequence() {
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_mojo_missilefire", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		string voSfx = Random.value < 0.5f ? "Audio/Sound/sfx_vo_mojo_missiles" : ("Audio/Sound/sfx_vo_mojo_mock" + Random.Range(1,5));
		mojo.PlayVoiceOverSfx(voSfx);

		// The hands or no-hands clip set is chosen from the number of attached fists.
		if(mojo.FistsAttached == 2) {
			actor.animationController.Play("MissileShootAction", true);
			actor.animationController.AddToQueue("IdleAction");
		} else {
			actor.animationController.Play("MissileShootActionNoHands", true);
			actor.animationController.AddToQueue("IdleActionNoHands");
		}

		//Setup bullseyes
		for(int i = 0; i < missileCount; i++) {
			GameObject bulleyesTarget = ObjectPool.GetObjectFromResource("Prefabs/GUI/MortarTarget", actor.transform.position);
			BullseyeTarget bullseye = bulleyesTarget.GetComponent<BullseyeTarget>();

			//Get random point on grid
			Point randomPoint = everyGridPoint[Random.Range(0, everyGridPoint.Count)];
			Vector3 randomWorldPos = GameGrid.instance.grid.GridToWorldPosition(randomPoint);
			
			bullseye.MoveToTargetPosition(randomWorldPos);
			everyGridPoint.Remove(randomPoint);
			realBullseyes.Add(bullseye);
		}

		//Wait for throw animation, then release missiles
		yield return new WaitForSeconds(4.25f);
		
		int numOfDudMissiles = 0;
		for(int i = 0; i < realBullseyes.Count; i++) {
			//Get a random target to attack
			GameObject missile = ObjectPool.GetObjectFromResource("Prefabs/Enemies/MojoMissile", realBullseyes[i].transform.position);
			// The missile keeps its marker's x and y, is pushed to z -700, and is linked to the
			// camera holder.
			missile.transform.position = new Vector3(missile.transform.position.x, missile.transform.position.y, -700f);
			missile.GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
			bool isDudMissile = false;

			Point missilePoint = GameGrid.instance.grid.WorldToGridPosition(missile.transform.position);
			// The first three missiles, in marker order, whose cell holds no object become duds.
			// After three duds, every other missile is live whatever its cell holds.
			if(numOfDudMissiles < 3 && GameGrid.instance.GetObjectAtGridPosition(missilePoint) == null) {
				numOfDudMissiles++;
				isDudMissile = true;
			}

			// The target keeps the missile's x and y with z set to 0.
			Vector3 targetPosition = new Vector3(missile.transform.position.x, missile.transform.position.y);

			// The fourth argument grows by 0.05 per missile, from 0.05 for the first to 0.40 for
			// the eighth.
			missile.GetComponent<MojoMissile>().InitializeProjectile(targetPosition, projectileInfo, isDudMissile, 0.05f * (i+1), mojo);
			missile.GetComponent<MojoMissileActor>().mojo = mojo;
		}

		//Recover bullseys
		for(int i = realBullseyes.Count-1; i >= 0; i--) {
			if(realBullseyes[i] != null) {
				ObjectPool.PoolObject(realBullseyes[i].gameObject);
			}
			realBullseyes.RemoveAt(i);
		}

		yield return new WaitForSeconds(3f);
		actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}

	protected override void ExitBehavior() {
		//Recover bullseys
		for(int i = realBullseyes.Count-1; i >= 0; i--) {
			if(realBullseyes[i] != null) {
				ObjectPool.PoolObject(realBullseyes[i].gameObject);
			}
			realBullseyes.RemoveAt(i);
		}

		StopCoroutine("AttackSequence");
	}

	protected override void UpdateBehavior() {
		
	}

	protected override void LateUpdateBehavior() {
		
	}
}

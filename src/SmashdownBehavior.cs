/*
 * Runs a PPGirl's charge-and-slam attack on one enemy. EnterBehavior takes the target, restores
 * normal time, plays the wind-up and resets the charge state. UpdateBehavior counts up to
 * timeToFullCharge, calls ExecuteAttack once, and calls CancelAttack one second later.
 * ExecuteAttack runs the area damage, the exclamation coroutine, the scripted hit on the target,
 * the camera shake and the aura effect. CancelAttack sends the girl back to Charge if the target
 * survived, and otherwise to Idle. The attackExecuted flag and the two timers carry state from one
 * step to the next.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class SmashdownBehavior : AIBehavior {

	#region Inspector Variables
	public GameObject auraPrefab;
	/// <summary>
	/// Damage dealt to the chosen target by TargetEnemyHitSequence. Every other actor caught in the
	/// circle takes areaDamage instead.
	/// </summary>
	public float damageToTarget = 30;
	public float areaDamage = 15;
	/// <summary>
	/// Radius of the Physics2D circle in DealDamageToAllNearbyTargets; it also sets the aura's
	/// scale in ExecuteAttack.
	/// </summary>
	public float attackRange = 125;
	public float timeToFullCharge = 0.5f;
	public Vector3 shakeStrength = new Vector3(10, 10, 0);
	public float shakeDecay = 0.8f;
	#endregion

	#region Private Variables
	/// <summary>
	/// Makes UpdateBehavior call ExecuteAttack only once per entry. EnterBehavior clears it.
	/// </summary>
	private bool attackExecuted;
	private float elapsedChargeTime;
	/// <summary>
	/// Seconds since ExecuteAttack. It is reset there, not in EnterBehavior, and reaching 1
	/// triggers CancelAttack.
	/// </summary>
	private float elapsedAtkFinishTime;
	private PPGirl ppGirl;
	private EnemyActor target;

	DamageInfo oneDamage;
	#endregion

	protected override void Start(){
		base.Start();
		ppGirl = actor as PPGirl;
		// A preset single point of damage. It removes the last point from a target that the first
		// hit in TargetEnemyHitSequence deliberately left alive.
		oneDamage = new DamageInfo (1, actor.gameObject, DamageType.None);
	}

	/// <summary>
	/// Execute this state's behavior
	/// </summary>
	protected override void EnterBehavior(params object[] parameters){

		if (!(parameters[0] is EnemyActor)) {
			Debug.LogError (ppGirl.characterName + " given a Smashdown target that is not an enemy: " + parameters [0], parameters [0] as Object);
		}

		target = (EnemyActor)parameters [0];


		// Restores normal game speed and fades the black overlay to transparent over 0.1 s as the
		// wind-up begins.
		Time.timeScale = 1;
		BlackOverlay.instance.Fade (0.0f, 0.1f, Ease.Linear, 0);

		ppGirl.animationController.Play ("smashdown_anticipation", true);
		target.animationController.Play ("Panic", true);
		GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_char_chargeup", GFAudioManager.SFX_GROUP);

		// Resetting both values lets the behavior be entered again and charge from zero.
		elapsedChargeTime = 0;
		attackExecuted = false;
	}

	/// <summary>
	/// Cleanup this state
	/// </summary>
	protected override void ExitBehavior(){
	}

	/// <summary>
	/// Update this state
	/// </summary>
	protected override void UpdateBehavior(){
		elapsedChargeTime += Time.deltaTime;

		// With timeToFullCharge 0.5, the attack fires on the first frame where the accumulated
		// time reaches 0.5. The finish timer counts from the next frame on, so CancelAttack runs
		// about one second after the hit.
		if (elapsedChargeTime >= timeToFullCharge && !attackExecuted) {
			attackExecuted = true;
			ExecuteAttack ();
		} else if (attackExecuted) {
			elapsedAtkFinishTime += Time.deltaTime;
			if( elapsedAtkFinishTime >= 1.0f ){
				CancelAttack ();
			}
		}
	}

	private void PlayPPGirlYeaSound(){
		// Each branch has a 30% chance (a roll of 0.7 or more) to play a voice line. Integer
		// Random.Range excludes its upper bound, so Blossom and Bubbles pick clips 1–4 and
		// Buttercup picks 1–3. Only the branch matching characterName can play.
		if (ppGirl.characterName == CharacterName.Blossom && Random.Range (0f, 1f) >= 0.7f) {
			GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_vo_blossom_yeah" + Random.Range (1, 5).ToString(), GFAudioManager.SFX_GROUP);
		}
		if (ppGirl.characterName == CharacterName.Bubbles && Random.Range (0f, 1f) >= 0.7f) {
			GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_vo_bubbles_yeah" + Random.Range (1, 5).ToString(), GFAudioManager.SFX_GROUP);
		}
		if (ppGirl.characterName == CharacterName.Buttercup && Random.Range (0f, 1f) >= 0.7f) {
			GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_vo_buttercup_yeah" + Random.Range (1, 4).ToString(), GFAudioManager.SFX_GROUP);
		}
	}

	/// <summary>
	/// Executes the attack.
	/// </summary>
	public void ExecuteAttack(){

		Debug.Log ("EXECUTE ATTACK");

		// Starts the slam at frame 15, skipping the lead-in, and queues idle_action to follow it.
		ppGirl.animationController.PlayFromFrame ("smashdown", 15, true);
		ppGirl.animationController.AddToQueue ("idle_action");

		GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_char_chargerelease", GFAudioManager.SFX_GROUP);
		PlayPPGirlYeaSound ();
		StartCoroutine (CreateExclamationEffect ());
		// Area damage runs before the scripted hit on the target. The area pass skips the target
		// itself, so the target only takes damageToTarget.
		DealDamageToAllNearbyTargets ();
		StartCoroutine (TargetEnemyHitSequence ());
		CameraShake.instance.SetPositionIntensity (shakeStrength, shakeDecay, Vector3.zero);

		// Particle
		GameObject auraObj = Instantiate (auraPrefab);
		// The aura shares this object's parent, sits on the target and is tilted 325 degrees about
		// x.
		auraObj.transform.parent = this.gameObject.transform.parent;
		auraObj.transform.position = target.transform.position;
		auraObj.transform.localRotation = Quaternion.Euler (new Vector3 (325, 0, 0));

		float originalSize = 54.5196f;
		// Each axis of the scale is attackRange divided by the constant. With the default 125 each
		// axis is about 2.29, and doubling attackRange doubles the aura.
		auraObj.transform.localScale = new Vector3( attackRange/originalSize, attackRange/originalSize, attackRange/originalSize);



		elapsedAtkFinishTime = 0;
	}

	/// <summary>
	/// Shows a comic exclamation at the target, made of a backing and a word. The word prefab
	/// depends on whether the current language is English.
	/// </summary>
	IEnumerator CreateExclamationEffect(){
		GameObject exclamationBacking = ObjectPool.GetObjectFromResource ("Prefabs/FX/ExclamationBacking", Vector3.zero);
		GameObject exclamationWord = null;

		if (Language.CurrentLanguage () == LanguageCode.EN) {
			exclamationWord = ObjectPool.GetObjectFromResource ("Prefabs/FX/ExclamationWord", Vector3.zero);
		} else {
			exclamationWord = ObjectPool.GetObjectFromResource ("Prefabs/FX/ExclamationWordIntl", Vector3.zero);
			exclamationWord.GetComponent<LocalizedAnimator> ().UpdateSpriteCollection ();
		}

		Vector3 backingOffset = new Vector3 (0, 15);
		// The word's horizontal offset is 12 units, mirrored by the sign of the attacker's facing
		// direction.
		Vector3 wordOffset = new Vector3 (12 * Mathf.Sign (actor.FacingDirection), 60);

		// Each effect is parented to the target, given its local offset and rotation, then
		// unparented. This places it relative to the target in world space without making it
		// follow the target afterwards.
		exclamationBacking.transform.parent = target.transform;
		exclamationBacking.transform.localPosition = backingOffset;
		exclamationBacking.transform.localRotation = Quaternion.Euler (0, 0, 279);
		exclamationBacking.transform.parent = null;
		exclamationWord.transform.parent = target.transform;
		exclamationWord.transform.localPosition = wordOffset;
		// The rotation is 300 minus 24 times the facing direction: facing 1 gives 276 degrees and
		// facing -1 gives 324.
		exclamationWord.transform.localRotation = Quaternion.Euler (0, 0, 300 + (24 * -actor.FacingDirection));
		exclamationWord.transform.parent = null;

		yield return new WaitForEndOfFrame ();

		// After the end-of-frame wait, the backing is sorted one below the target so it draws
		// behind it. The word then plays a clip picked at random from its clip list.
		exclamationBacking.GetComponent<AEControllerTk2d> ().animator.SetSortingOrder (target.animationController.animator.sortingOrder - 1);

		AEControllerTk2d wordAnimator = exclamationWord.GetComponent<AEControllerTk2d> ();
		string clipName = wordAnimator.clips [Random.Range (0, wordAnimator.clips.Count)].name;
		wordAnimator.PlayFromFrame (clipName, 0, true);
	}

	/// <summary>
	/// Cancels the attack.
	/// </summary>
	public void CancelAttack(){
		// The target is chased again only if it is still present, alive and active in the
		// hierarchy. In that case all behaviors are disabled, the girl's velocity is zeroed and
		// Charge is entered with the target's transform. Otherwise she plays idle_action and
		// returns to Idle.
		if (target != null && !target.isDead && target.gameObject.activeInHierarchy) {

			ppGirl.stateMachine.DisableAllBehavior ();
			object[] chargeParams = { target.transform, string.Empty, true };
			ppGirl.GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
			ppGirl.stateMachine.SwitchToBehavior (AIBehaviorType.Charge, true, chargeParams);

		} else {

			ppGirl.animationController.Play ("idle_action");

			parentStateMachine.SwitchToBehavior (AIBehaviorType.Idle, true);
		}
	}

	/// <summary>
	/// Deals the damage to all nearby targets.
	/// </summary>
	private void DealDamageToAllNearbyTargets(){
		Debug.Log ("DealDamageToAllNearbyTargets");

		GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_char_autoattack1", GFAudioManager.SFX_GROUP);

		// The damage circle's centre is shifted 10 units along y. The sign flips for
		// LandscapeRight and is multiplied by the girl's FacingDirection, so LandscapeRight with
		// facing 1 puts the centre 10 units below her.
		int screenOrientationOffset = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ? -1 : 1;
		screenOrientationOffset *= ppGirl.FacingDirection;

		Collider2D[] hits = Physics2D.OverlapCircleAll (ppGirl.transform.position + new Vector3 (0, 10 * screenOrientationOffset, 0), attackRange, LayerMask.GetMask ("Enemy", "Attackable"));
		foreach (Collider2D hit in hits) {
			Transform hitTransform = hit.transform;
			Actor actor = hitTransform.gameObject.GetComponent<Actor> ();
			// Actors still in Spawn and the main target are skipped; the target gets its damage
			// from TargetEnemyHitSequence.
			if (actor != null && actor.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && actor != target) {

				if (actor as EnemyActor != null && ((EnemyActor)actor).canBePushedBack) {
					// For enemies that can be pushed back, tweens on the hit object's parent are
					// killed before the damage is applied.
					hitTransform.parent.DOKill ();
				}

				DamageInfo damageInfo = new DamageInfo (areaDamage, ppGirl.gameObject, DamageType.Smashdown);


				// Damage goes through ReactToDamage when it is present, and otherwise straight to
				// Health.
				ReactToDamage reactToDamage = hitTransform.GetComponent<ReactToDamage> ();
				if (reactToDamage != null) {
					reactToDamage.React (damageInfo);
				} else if (reactToDamage == null) {
					Health health = hitTransform.GetComponent<Health> ();
					if (health != null) {
						health.TakeDamage (damageInfo);
					}
				}
			}

			//Break the bomb to apply damage to destructibles
			if (hit.gameObject.tag == "Interactable") {
				Bomb bomb = hit.gameObject.GetComponent<Bomb> ();
				if (bomb != null) {
					bomb.Detonate ();
				}
			}

			// Electric boxes on untagged objects take areaDamage with no source and
			// DamageType.None.
			if (hit.gameObject != null && hit.gameObject.tag == "Untagged" && hit.gameObject.GetComponent<ReactToDamageElectricBox> () != null) {
				hit.gameObject.GetComponent<ReactToDamageElectricBox> ().React (new DamageInfo (areaDamage,null, DamageType.None));
			}
		}
	}

	/// <summary>
	/// Plays the main target's scripted reaction. If damageToTarget would reach the target's
	/// current health and it has no match shield, the first hit leaves it alive. For example, with
	/// 30 damage and 20 health, 19 is dealt, the explosion plays, and oneDamage then removes the
	/// last point.
	/// </summary>
	private IEnumerator TargetEnemyHitSequence(){

		bool willDieFromAtk = false;
		float initialDamage = damageToTarget;

		if (initialDamage >= target.health.CurrentHealth && !target.HasMatchShield) {
			willDieFromAtk = true;
			initialDamage = target.health.CurrentHealth - 1;
		}

		DamageInfo damageInfo = new DamageInfo(initialDamage, ppGirl.gameObject, DamageType.None);
		ReactToDamage targetReactToDamage = target.GetComponent<ReactToDamage> ();
		if (targetReactToDamage != null) {
			targetReactToDamage.React(damageInfo);
		} else {
			target.health.TakeDamage(damageInfo);
		}

		// Charge and wait 
		if ( ppGirl.characterName != CharacterName.Bubbles) {
			// Bubbles bypasses this block, so she gets no transition frame and no 0.1667 s pause.
			// MojoMissile targets skip this pause, the upward tween and every later wait except
			// the one after tweening back.
			if (!target.HasStatusEffect (StatusEffectType.IceBreath)) {
				target.animationController.PlayFromFrame ("Transition", 53, true);
			}
			if(target.enemyType != EnemyType.MojoMissile)
				yield return new WaitForSeconds (0.1667f);
		}

		target.animationController.Play ("Hit_Puzzle");
		// Every type except Yellow and MojoMissile is mirrored for the hit pose.
		if (target.enemyType != EnemyType.Yellow && target.enemyType != EnemyType.MojoMissile)
			target.animationController.isFlipped = !target.animationController.isFlipped;

		target.ResetAnimationControllerRotation ();

		// The start position is kept so the 20-unit lift can be undone in either branch.
		Vector3 originalLocalPos = target.animationController.transform.localPosition;
		if(target.enemyType != EnemyType.MojoMissile)
			target.animationController.transform.DOLocalMove (originalLocalPos + new Vector3 (0, 20, 0), 0.333f).SetEase (Ease.OutSine);

		if(target.enemyType != EnemyType.MojoMissile)
			yield return new WaitForSeconds (0.333f);

		if (willDieFromAtk) {
			target.ResetAnimationControllerRotation ();
			target.animationController.animator.SetColor (Color.white);
			target.animationController.animator.SetTintColor (Color.clear);
			target.animationController.Play ("Match_Explosion");
			if(target.enemyType != EnemyType.MojoMissile)
				yield return new WaitForSeconds (0.333f);
			// Snaps the target back to the stored position, then deals the final point through the
			// same path as the first hit.
			target.animationController.transform.localPosition = originalLocalPos;
			if (targetReactToDamage != null)
			{
				targetReactToDamage.React (oneDamage);
			} else {
				target.health.TakeDamage (oneDamage);
			}
		} else {
			target.animationController.transform.DOLocalMove (originalLocalPos, 0.333f).SetEase (Ease.InSine);
			yield return new WaitForSeconds (0.333f);
			// Only a target that is still active, alive and not frozen by IceBreath faces the
			// attacker, replays the transition and ends any Dizzy behavior.
			if (target.gameObject.activeInHierarchy && !target.isDead && !target.HasStatusEffect(StatusEffectType.IceBreath)) {
				target.FacePosition (actor.transform.position);
				target.ResetAnimationControllerRotation ();
				target.animationController.PlayFromFrame ("Transition", 53, true);
				if (target.stateMachine.GetBehavior (AIBehaviorType.Dizzy) != null) {
					((DizzyBehavior)target.stateMachine.GetBehavior (AIBehaviorType.Dizzy)).FinishDizzy ();
				}
			}
		}
	}

	protected override void LateUpdateBehavior(){
	}
}

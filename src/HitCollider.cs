/*
 * A short-lived trigger sphere that delivers one attack. Start enables the collider at once, or
 * leaves it off until delay has counted down in Update. When the countdown ends, Update notifies
 * the attacking behavior and enables the collider. It then counts down duration and destroys the
 * object. On trigger entry, targets on the Enemy or Attackable layers are checked against the
 * other colliders that share the same delay, so each target is hit only once per group. The damage
 * field is raised temporarily for crits and perks and restored after each hit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HitCollider : MonoBehaviour {
    /// <summary>
    /// Copied into the SphereCollider in Start, so a change made after Start has no effect here.
    /// </summary>
    public float radius = 10;
    /// <summary>
    /// Counts down only after activation; the object is destroyed when it reaches zero, and a
    /// starting value of zero or less means Update never destroys it.
    /// </summary>
    public float duration = 0.016f;
    public float delay = 0f;
    public float damage = 1;
    /// <summary>
    /// Compared against Random.value, which lies in [0,1]; 0 disables crits and 1 makes every
    /// eligible hit a crit.
    /// </summary>
    public float critChance = 0;
    /// <summary>
    /// Multiplies damage before any perk doubling; damage 10 with multiplier 3 becomes 30.
    /// </summary>
    public float critDamageMultiplier = 3;
    /// <summary>
    /// Only y is used; its absolute value becomes the knockback distance and its sign the knockback
    /// direction.
    /// </summary>
    public Vector2 pushbackAmount = Vector2.zero;
    public GameObject hitter;
    public Attacking_Behavior notifyBehavior;
    public bool useUnscaledTime = false;

    //The amount of time in which the collider is inactive before a hit is detectable
    //Meant to stop combo loops and chaining comboss from crazy string attacks
    protected float activationDelay = 0f;

    public string attackName = string.Empty;
    public float shakePositionDuration = 0.3f;
    public float shakePositionStrength = 20;
    public int shakePositionVibrato = 600;
    protected DamageInfo damageInfo;
    /// <summary>
    /// Read by sibling colliders in AllowedToHitTarget, so adding a target here also blocks the
    /// rest of the group from hitting it.
    /// </summary>
    public List<Collider> enemiesHit = new List<Collider>();

    //Used to decide which hit colliders are allowed to hit a target
    public Dictionary<float, List<HitCollider>> hitCollidersGroupedByDelay = new Dictionary<float, List<HitCollider>>();

    // Use this for initialization
    protected virtual void Start () {
        //The the activation delay as the passed in delay.  
        //The hit collider will see if the activation delay is set to do anything
        activationDelay = delay;

        if (activationDelay <= 0)
            GetComponent<Collider>().enabled = true;
        else
            GetComponent<Collider>().enabled = false;

        // Requires a SphereCollider on the same object.
        GetComponent<SphereCollider>().radius = radius;
	}

    private void OnDisable()
    {
        
    }
    

    protected virtual void Update()
    {
        if (activationDelay > 0)
        {
            // Uses unscaled time when requested, so the countdown keeps running while time scale
            // is changed.
            activationDelay -= useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            if (activationDelay <= 0)
            {
                if (notifyBehavior != null)
                {
                    // The y pushback is cleared for every attack except kneekick, and the cleared
                    // value also reaches the later DamageInfo; with a delay of zero this branch
                    // never runs, so the pushback is kept.
                    if (attackName != "kneekick")
                    {
                        pushbackAmount.y = 0;
                    }
                    notifyBehavior.ColliderEnter(pushbackAmount.y, attackName);
                }

                GetComponent<Collider>().enabled = true;
            }
        }

        // Duration counts down only after activation, so the total lifetime is delay plus
        // duration.
        if (duration > 0 && activationDelay <= 0)
        {
            duration -= useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (duration <= 0)
            {
                Destroy(gameObject);
            }
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        //hit the enemy
        {
            // Layers are looked up by name on each entry; any other layer is ignored.
            if (other.gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                if(AllowedToHitTarget(other) == false)
                {
                    return;
                }
                // The target is recorded before the damage checks, so a target that is still
                // spawning counts as hit and receives no damage from this group.
                enemiesHit.Add(other);
                DealDamageToEnemyTarget(other);
            }
        
            else if (other.gameObject.layer == LayerMask.NameToLayer("Attackable"))
            {
                if (AllowedToHitTarget(other) == false)
                {
                    return;
                }
                enemiesHit.Add(other);
                Health actorHealth = other.GetComponentInParent<Health>();
                if (actorHealth != null && other.GetComponentInParent<Actor>().stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn)
                {
                    float damageTemp = damage;
                    // The knockback speed is fixed at 200, and a pushback y of 0 still gives
                    // direction 1 because Mathf.Sign returns 1 for zero.
                    damageInfo = new DamageInfo(damage, new Vector2(0, Mathf.Abs(pushbackAmount.y)), (int)Mathf.Sign(pushbackAmount.y), 200f, shakePositionDuration, shakePositionStrength, shakePositionVibrato, hitter);
                    actorHealth.TakeDamage(damageInfo);
                    HitSuccess(other.gameObject.transform);
                    // Restores the base damage so later hits start from the configured value.
                    damage = damageTemp;
                }
            }
        }
    }


    /// <summary>
    /// This method allows sub classes to call the notifing behavior that the hit collider 
    /// has hit its intended target
    /// </summary>
    /// <param name="targetHit"></param>
    protected virtual void HitSuccess(Transform targetHit)
    {
        notifyBehavior.HitSuccess(targetHit);
    } 

    protected virtual void DealDamageToEnemyTarget(Collider target)
    {
        // Builds the final damage in steps: crit multiplier first, then perk doubling. For
        // example, base 10 with a crit and OrangeObliterator against an Orange enemy gives 10,
        // then 30, then 60.
        ReactToDamage reactTarget =  target.GetComponentInParent<ReactToDamage>();
        if(reactTarget != null && target.GetComponentInParent<EnemyActor>().stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn)
        {
            float damageTemp = damage;
            float calculatedCritChance = critChance;
            // White enemies never receive crits.
            if(calculatedCritChance > 0 && target.GetComponentInParent<EnemyActor>().enemyType != EnemyType.White && UnityEngine.Random.value <= calculatedCritChance)
            {
                damage = damage * critDamageMultiplier;
                // The effect coroutine runs on the hitter's Actor, so it keeps going after this
                // collider destroys itself.
                hitter.GetComponent<Actor>().StartCoroutine(CreateExclamationEffect(target.GetComponentInParent<EnemyActor>(), hitter.GetComponent<Actor>()));
            }

            if (hitter.GetComponent<PPGirl>() != null)
            {
                PPGirl ppGirl = hitter.GetComponent<PPGirl>();
                EnemyActor enemyTarget = target.GetComponentInParent<EnemyActor>();

				// Perks apply only when the hitter is a PPGirl and the game mode is Action.
				if (enemyTarget != null && GameModeManager.instance.gameMode == GameMode.Action) 
				{
					if (enemyTarget.enemyType == EnemyType.Orange || enemyTarget.enemyType == EnemyType.OrangeBig
						|| enemyTarget.enemyType == EnemyType.OrangeTurtleHelmet) 
					{
						if (ppGirl.HasPerk (PerkType.OrangeObliterator)) 
						{
							damage = damage * 2;

						}
					}

					if (enemyTarget.enemyType == EnemyType.Purple || enemyTarget.enemyType == EnemyType.PurpleBig
						|| enemyTarget.enemyType == EnemyType.PurpleSpikeyShield) 
					{
						if (ppGirl.HasPerk (PerkType.PurplePounder)) 
						{
							damage = damage * 2;
						}
					}

					if (ppGirl.HasPerk (PerkType.IceBreath) && enemyTarget.enemyType != EnemyType.White) {
						// Succeeds on roughly 5% of hits, and never on enemies that already have
						// the effect or on the three excluded actor types.
						if (UnityEngine.Random.Range (0f, 1f) > 0.95f 
							&& !enemyTarget.HasStatusEffect (StatusEffectType.IceBreath)
							&& !( enemyTarget is MojoMechActor) && !(enemyTarget is MojoFist) && !(enemyTarget is BigBuddyActor)) {
							enemyTarget.AddStatusEffect (StatusEffectType.IceBreath);
							GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_freeze", GFAudioManager.SFX_GROUP,
								string.Empty, 1, false, 0);
						}	
					}

					if (ppGirl.HasPerk (PerkType.FireFists) && enemyTarget.enemyType != EnemyType.White) {
						if (UnityEngine.Random.Range (0f, 1f) > 0.95f 
							&& !enemyTarget.HasStatusEffect (StatusEffectType.FireFists)) {
							enemyTarget.AddStatusEffect (StatusEffectType.FireFists);
							//play sound
							GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_npc_orangeshell_fireshoot", GFAudioManager.SFX_GROUP,
								string.Empty, 1, false, 0);
						}	
					}				
				}
            }

            damageInfo = new DamageInfo(damage, new Vector2(0, Mathf.Abs(pushbackAmount.y)), (int)Mathf.Sign(pushbackAmount.y), 200f, shakePositionDuration, shakePositionStrength, shakePositionVibrato, hitter);
            reactTarget.React(damageInfo);
            HitSuccess(target.gameObject.transform);
            // Undoes the crit and perk multipliers so the next target starts from the base damage.
            damage = damageTemp;
        }
    }

    void PlayPPGirlYeaSound(Actor actor)
    {
        // Each character branch rolls its own 20% chance; Random.Range with integers excludes the
        // upper bound, so the clip suffix is 1 to 4, or 1 to 3 for Buttercup.
        PPGirl ppGirl = (PPGirl)actor;
        if(ppGirl.characterName == CharacterName.Blossom &&  UnityEngine.Random.Range(0f, 1f) >= 0.8f)
        {
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_blossom_yeah" + UnityEngine.Random.Range(1, 5).ToString(), GFAudioManager.SFX_GROUP,
                                string.Empty, 1, false, 0);
        }
        if (ppGirl.characterName == CharacterName.Bubbles && UnityEngine.Random.Range(0f, 1f) >= 0.8f)
        {
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_bubbles_yeah" + UnityEngine.Random.Range(1, 5).ToString(), GFAudioManager.SFX_GROUP,
                                string.Empty, 1, false, 0);
        }

        if (ppGirl.characterName == CharacterName.Buttercup && UnityEngine.Random.Range(0f, 1f) >= 0.8f)
        {
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_buttercup_yeah" + UnityEngine.Random.Range(1, 4).ToString(), GFAudioManager.SFX_GROUP,
                                string.Empty, 1, false, 0);
        }
    }

    /// <summary>
    /// Shows a pooled exclamation backing and word on the target, mirrored to the attacker's
    /// facing, plays a hit sound, and returns both objects to the pool after two seconds.
    /// </summary>
    IEnumerator CreateExclamationEffect(Actor target, Actor actor, bool isAttackble = false)
    {
        if(actor is PPGirl)
        {
            PlayPPGirlYeaSound(actor);
        }
        GameObject exclamationBacking = ObjectPool.GetObjectFromResource("Prefabs/FX/ExclamationBacking", Vector3.zero, true);
        GameObject exclamationWord = null;

        if (Language.CurrentLanguage() == LanguageCode.EN)
        {
            exclamationWord = ObjectPool.GetObjectFromResource("Prefabs/FX/ExclamationWord", Vector3.zero, true);
        }

        else
        {
            exclamationWord = ObjectPool.GetObjectFromResource("Prefabs/FX/ExclamationWordIntl", Vector3.zero, true);
            exclamationWord.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
        }

        Vector3 backingOffset = new Vector3(0, 15);
        Vector3 wordOffset = new Vector3(12 * Mathf.Sign(actor.FacingDirection), 60);

        //Setup Exclamation Backing
        exclamationBacking.transform.parent = target.transform;
        exclamationBacking.transform.localPosition = backingOffset;
        exclamationBacking.transform.localRotation = Quaternion.Euler(0, 0, 279);
        exclamationBacking.transform.parent = null;
        //Setup Exclamation Word
        exclamationWord.transform.parent = target.transform;
        exclamationWord.transform.localPosition = wordOffset;
        // With FacingDirection 1 the word sits 12 units right at 276 degrees; with -1 it sits 12
        // units left at 324 degrees.
        exclamationWord.transform.localRotation = Quaternion.Euler(0, 0, 300 + 24 * -actor.FacingDirection);
        exclamationWord.transform.parent = null;

        yield return new WaitForEndOfFrame();

        if (isAttackble == false)
        {
            // Puts the backing one sorting layer below the target's animation; the call in this
            // file never passes isAttackble, so this always runs for it.
            exclamationBacking.GetComponent<AEControllerTk2d>().animator.SetSortingOrder(target.animationController.animator.sortingOrder - 1);
        }
        AEControllerTk2d wordAnimator = exclamationWord.GetComponent<AEControllerTk2d>();
        string clipName = wordAnimator.clips[UnityEngine.Random.Range(0, wordAnimator.clips.Count)].name;
        wordAnimator.PlayFromFrame(clipName, 0, true);

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_powhit_" + UnityEngine.Random.Range(1, 5).ToString(), GFAudioManager.SFX_GROUP,
                                string.Empty, 1, false, 0);
        yield return new WaitForSeconds(2f);
        ObjectPool.PoolObject(exclamationBacking, false);
        ObjectPool.PoolObject(exclamationWord, false);
    }

    /// <summary>
    /// Returns false when no group exists for this collider's delay, or when any collider in that
    /// group has already hit the target. Colliders with different delays can therefore each hit the
    /// same target once.
    /// </summary>
    protected bool AllowedToHitTarget(Collider target)
    {
        if (hitCollidersGroupedByDelay.ContainsKey(delay) == false)
        {
            return false;
        }

        List<HitCollider> hitCollidersWithSameDelay = hitCollidersGroupedByDelay[delay];
        foreach (HitCollider hitCollider in hitCollidersWithSameDelay)
        {
            if (hitCollider.enemiesHit.Contains(target))
            {
                return false;
            }
        }

        return true;
    }

    void DebugHitDictionary()
    {
        Debug.Log("***---Debugging Hit Collider Grouped By Delay Dictionary---*** Time.time: " + Time.time);

        foreach(KeyValuePair<float, List<HitCollider>> pair in hitCollidersGroupedByDelay)
        {
            Debug.Log("        -Delay " + pair.Key);

            foreach(HitCollider hit in pair.Value)
            {
                Debug.Log("                - " + hit.gameObject.name, hit.gameObject);
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        
    }

    private void OnTriggerExit(Collider other)
    {
    }
}

/*
 * A super combo variant of HitCollider that ignores trigger events and instead polls an overlap
 * sphere on the Enemy layer each frame while active. Each new primary target also passes secondary
 * damage to every enemy listed by the super combo behavior that its delay group has not hit yet.
 * Each primary hit shows a score popup and reports the score to that behavior. Unless the collider
 * is the final hit, damage is clamped so enemies are left on 1 health.
 */
using UnityEngine;
using System.Linq;
using DG.Tweening;
using TMPro;

public class HitColliderSCA : HitCollider {
    public SuperComboAttackBehavior superComboNotifyBehavior;
    /// <summary>
    /// Cached in Start and used for the overlap position and radius.
    /// </summary>
    SphereCollider hitCollider;

    public bool isFinalHit = false;
    public int score;

    // Use this for initialization
    protected override void Start () {
        // base.Start sets the sphere radius and the initial enabled state before the collider is
        // cached.
        base.Start();

        hitCollider = GetComponent<SphereCollider>();
	}

    /// <summary>
    /// Left empty so the base class's trigger damage never runs; hits come only from
    /// CheckForCollision.
    /// </summary>
    protected override void OnTriggerEnter(Collider other)
    {
        //do nothing trigger enter is replaced by checking overlap on sphere via update
    }


    protected override void Update()
    {
        if (activationDelay > 0)
        {
            activationDelay -= useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            if (activationDelay <= 0)
            {
                if (notifyBehavior != null)
                {
                    if (attackName != "kneekick")
                    {
                        pushbackAmount.y = 0;
                    }
                    // Unlike the base class, only the pushback is passed, without the attack name.
                    notifyBehavior.ColliderEnter(pushbackAmount.y);
                }

                GetComponent<Collider>().enabled = true;
            }
        }

        if (duration > 0 && activationDelay <= 0)
        {
            // Polling happens before the decrement, so the last active frame is still checked.
            CheckForCollision();
            duration -= useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (duration <= 0)
            {
                Destroy(gameObject);
            }
        }
    }

    void CheckForCollision()
    {
        Collider[] hitColliders = Physics.OverlapSphere(hitCollider.transform.position, hitCollider.radius, LayerMask.GetMask(new string[] { "Enemy" }));
        for (int i = 0; i < hitColliders.Length; i++)
        {
            Collider other = hitColliders[i];
            // Enemies already listed in the super combo are excluded as primary targets; they are
            // reached only through secondary damage.
            if (hitColliders != null && superComboNotifyBehavior.enemiesIncludedInAtk.Contains(other) == false)
            {
                if (AllowedToHitTarget(other) == false)
                {
                    continue;
                }
                // Recorded before damage so overlaps in later frames skip this target.
                enemiesHit.Add(other);
                DealDamageToEnemyTarget(other);
            }
        }
    }

    protected override void DealDamageToEnemyTarget(Collider target)
    {
        ReactToDamage reactTarget = target.GetComponentInParent<ReactToDamage>();
        if (reactTarget != null)
        {
            EnemyActor enemy = target.GetComponentInParent<EnemyActor>();
            if (enemy != null)
            {
                if (enemy.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn)
                {
                    float damageTemp = damage;

                    // Every primary hit fans out to the listed enemies, and AllowedToHitTarget
                    // limits each one to a single hit per delay group.
                    for (int i = 0; i < superComboNotifyBehavior.enemiesIncludedInAtk.Count; i++)
                    {
                        Collider otherEnemy = superComboNotifyBehavior.enemiesIncludedInAtk[i];
                        if (AllowedToHitTarget(otherEnemy))
                        {
                            enemiesHit.Add(otherEnemy);
                            DealSecondaryDamageToTarget(otherEnemy);
                        }
                    }



                    GameObject scoreText = ObjectPool.GetObjectFromResource("Prefabs/GUI/SuperComboScoreText", Vector3.zero, true);
                    scoreText.transform.parent = target.transform;
                    scoreText.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    // The integer Random.Range gives an x offset from -40 to 39 above the target.
                    scoreText.transform.localPosition = new Vector3(UnityEngine.Random.Range(-40, 40), 30);
                    scoreText.transform.parent = null;

                    TextMeshPro textMesh = scoreText.GetComponentInChildren<TextMeshPro>();
                    textMesh.text = score.ToString();
                    if (isFinalHit)
                    {
                        textMesh.fontSize = 170;
                        Quaternion originalRotation = scoreText.transform.rotation;
                        // The final-hit text shakes after a quarter second, and its rotation is
                        // restored afterwards so it ends upright.
                        textMesh.transform.DOShakeRotation(0.5f, new Vector3(0, 0, 30), 1060, 90).SetDelay(0.25f).OnComplete(() =>
                        { textMesh.transform.rotation = originalRotation; });
                    }

                    else
                    {
                        textMesh.fontSize = 107;
                    }
                    superComboNotifyBehavior.UpdateDamageTotal(0.25f, score, isFinalHit);

                    damageInfo = new DamageInfo(damage, new Vector2(0, Mathf.Abs(pushbackAmount.y)), (int)Mathf.Sign(pushbackAmount.y), 200f, shakePositionDuration, shakePositionStrength, shakePositionVibrato, hitter);
                    // The constructor used above always sets the type to None, so it is
                    // overwritten here.
                    damageInfo.damageType = isFinalHit ? DamageType.SuperComboFinalHit : DamageType.SuperCombo;
                    
                    // Non-final hits cannot kill. With health 5 and damage 8, the damage becomes
                    // 4, leaving 1 health. At exactly 1 health the damage becomes 0. Only the
                    // final hit applies its full damage.
                    if (enemy.health.CurrentHealth - damageInfo.damage <= 0 && enemy.health.CurrentHealth > 1 && isFinalHit == false)
                    {
                        damageInfo.damage = enemy.health.CurrentHealth - 1;
                    }
                    else if (enemy.health.CurrentHealth == 1 && isFinalHit == false)
                    {
                        damageInfo.damage = 0;
                    }


                    reactTarget.React(damageInfo);




                    HitSuccess(target.gameObject.transform);
                    damage = damageTemp;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same clamped damage as a primary hit, but shows no score text and does not call
    /// HitSuccess.
    /// </summary>
    void DealSecondaryDamageToTarget(Collider target)
    {
        ReactToDamage reactTarget = target.GetComponentInParent<ReactToDamage>();
        if (reactTarget != null)
        {
            EnemyActor enemy = target.GetComponentInParent<EnemyActor>();
            if (enemy != null)
            {
                if(enemy.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn)
                {
                    float damageTemp = damage;

                    damageInfo = new DamageInfo(damage, new Vector2(0, Mathf.Abs(pushbackAmount.y)), (int)Mathf.Sign(pushbackAmount.y), 200f, shakePositionDuration, shakePositionStrength, shakePositionVibrato, hitter);
                    damageInfo.damageType = isFinalHit ? DamageType.SuperComboFinalHit : DamageType.SuperCombo;
                    if (enemy.health.CurrentHealth - damageInfo.damage <= 0 && enemy.health.CurrentHealth > 1 && isFinalHit == false)
                    {
                        damageInfo.damage = enemy.health.CurrentHealth - 1;
                    }
                    else if (enemy.health.CurrentHealth == 1 && isFinalHit == false)
                    {
                        damageInfo.damage = 0;
                    }
                    reactTarget.React(damageInfo);

                    damage = damageTemp;
                }
            }
        }
    }

    /// <summary>
    /// Reports hits to the super combo behavior instead of the base notifyBehavior.
    /// </summary>
    protected override void HitSuccess(Transform targetHit)
    {
        superComboNotifyBehavior.HitSuccess(targetHit);
    }
}

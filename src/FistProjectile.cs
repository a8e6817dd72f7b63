/*
 * A pooled projectile that flies in a straight line, damages the first eligible player it
 * overlaps, and returns itself to the pool on a hit or once it has covered its range. Callers
 * position the object before calling InitializeProjectile, which stores the info and range that
 * Update and LateUpdate then read. Update moves the body and checks for hits, and LateUpdate adds
 * up distance. Both the hit path and the range path end in Die, which spawns a hit particle, runs
 * the optional callback and pools the object.
 */
using UnityEngine;
using System;
using DG.Tweening;
using Colorful;

public class FistProjectile : MonoBehaviour, ISortable
{
    public tk2dSprite sprite;
    public Transform spriteParent;

    ProjectileInfo projectileInfo;

    float range;
    Action onComplete;

    /// <summary>
    /// Summed frame by frame from previousPosition, so this is path length rather than
    /// straight-line distance from the launch point.
    /// </summary>
    float distanceTravelled;
    Vector3 previousPosition;

    Rigidbody2D rigidbody2d;
    Collider2D collider2d;

    void Start()
    {
        GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
        collider2d = GetComponent<Collider2D>();
    }

    void OnDisable()
    {
        onComplete = null;
        distanceTravelled = 0f;
    }

    public void InitializeProjectile(ProjectileInfo projectileInfo, Action callbackOnComplete = null)
    {
        this.projectileInfo = projectileInfo;
        onComplete = callbackOnComplete;

        // Seeding previousPosition here means the first LateUpdate measures only flight, not the
        // jump from wherever the pooled object last was.
        previousPosition = transform.position;
        distanceTravelled = 0f;

        range = projectileInfo.range_Action;

        int isLandscape = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;

        //Layer is parented to GameCamera to allow effects
        sprite.GetComponent<Renderer>().sortingLayerName = "Character";

        // Points the sprite's local x-axis along the direction. For example, direction (0,1) gives
        // atan2(1,0), which is 90 degrees.
        spriteParent.rotation = Quaternion.Euler(0,0,
            Mathf.Atan2(projectileInfo.direction.y, projectileInfo.direction.x) * Mathf.Rad2Deg);
    }

    void Update()
    {
        if (rigidbody2d == null) rigidbody2d = GetComponent<Rigidbody2D>();

        // The step is speed times deltaTime times the direction, so the direction's length scales
        // the speed. At speed 300 and 60 fps a unit direction moves 5 units per frame.
        rigidbody2d.position += projectileInfo.speed * Time.deltaTime * projectileInfo.direction;

        CheckCollision();
    }

    void LateUpdate()
    {
        // With a range of 200 and a 5-unit step, the total reaches 200 on the 40th frame, and Die
        // runs then.
        distanceTravelled += Vector3.Distance(transform.position, previousPosition);

        //Die if travelled beyond attack range
        if (distanceTravelled >= range)
        {
            Die();
        }

        previousPosition = transform.position;
    }

    void CheckCollision()
    {
        /*  Attacks player   */
        Collider2D collision = Physics2D.OverlapArea(collider2d.bounds.min, collider2d.bounds.max , LayerMask.GetMask("Player"));
		if( collision != null )
        {
            //Check if DamageReactor
            ReactToDamage reactDamage = collision.GetComponentInParent<ReactToDamage>();
            if (reactDamage != null)
            {
                //Only react if PPG that is not trapped or dead
                PPGirl ppg = collision.GetComponent<PPGirl>();

                if (ppg != null)
                {
                    // Returning here without Die leaves the projectile in flight, so it can still
                    // hit someone else later.
                    if (ppg.stateMachine.CurrentBehaviorType == AIBehaviorType.Trapped || ppg.isDead)
                        return;

                    reactDamage.React(new DamageInfo(projectileInfo.damage, null));
                    Die();
                }
            }
        }
    }

    void Die()
    {
        StopAllCoroutines();

        GameObject newParticle = ObjectPool.GetObjectFromResource("Prefabs/FX/OrangeBasic_Projectile_Hit_Particle", transform.position, true);
        // The particle's x rotation is set to the negative of this object's z angle, and the
        // particle keeps its own y and z.
        newParticle.transform.rotation = Quaternion.Euler(new Vector3(-transform.eulerAngles.z, newParticle.transform.eulerAngles.y, newParticle.transform.eulerAngles.z));
       
        if (onComplete != null)
        {
            // The callback runs before pooling, because OnDisable clears onComplete once the
            // object is disabled.
            onComplete();
        }

        ObjectPool.PoolObject(gameObject);
    }

    public virtual void SetSortingOrder(int sortingOrder)
    {
        sprite.SortingOrder = sortingOrder;
    }
}

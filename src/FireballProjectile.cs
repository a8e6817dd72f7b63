/*
 * Moves a pooled projectile in a straight line each frame until it hits a player or covers its
 * range, then plays a hit effect, fires an optional callback and returns to the pool.
 * InitializeProjectile captures the game mode once, and that fixes the rest. Puzzle measures range
 * in tiles and checks the grid tile under the projectile. Action uses a raw range, mirrors the
 * sprite and overlaps the Player physics layer. OnDisable resets per-flight state for reuse.
 */
using UnityEngine;

/// <summary>
/// Script that controls the Fireball projectiles
/// </summary>
public class FireballProjectile : MonoBehaviour, ISortable
{
    public Collider2D collider2d;
    public tk2dSprite sprite;
    private ProjectileInfo projectileInfo;
    private GameMode setGameMode;

    private System.Action onComplete;


    private float distanceTravelled;
    private Vector3 previousPosition;

    private float range;
    private float angleOfMovement;

    private Rigidbody2D rigidbody2d;


    void Start()
    {
        GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
    }


    /// <summary>
    /// Runs when the projectile is pooled, so a reused one never carries the previous flight's
    /// callback or distance.
    /// </summary>
    void OnDisable()
    {
        onComplete = null;
        distanceTravelled = 0;
    }


    /// <summary>
    /// Initializes the projectile.
    /// </summary>
    public void InitializeProjectile(ProjectileInfo projectileInfo, System.Action callbackOnComplete = null)
    {
        this.projectileInfo = projectileInfo;

		// Stored once, so a later mode change does not alter how an in-flight projectile collides
		// or rotates.
		setGameMode = GameModeManager.instance.gameMode;

        onComplete = callbackOnComplete;

        // Distance is measured from wherever the projectile sits when this is called.
        previousPosition = transform.position;
        distanceTravelled = 0;

        if (setGameMode == GameMode.Puzzle)
        {
            // Puzzle range is given in tiles, so 3 tiles at a tile width of 64 is 192 units. The
            // sprite faces the travel direction; direction (0,1) gives 90 degrees.
            range = projectileInfo.range_Puzzle * GameGrid.instance.tileSize.x;
            angleOfMovement = Mathf.Atan2(projectileInfo.direction.y, projectileInfo.direction.x) * Mathf.Rad2Deg;

            transform.rotation = Quaternion.Euler(new Vector3(0, 0, angleOfMovement));

            sprite.GetComponent<Renderer>().sortingLayerName = "Effects";

			// Shots from EnemyProjectileBasicActor get an unflipped sprite offset to -56 on x.
			if (projectileInfo.firer != null && projectileInfo.firer is EnemyProjectileBasicActor) { 
				sprite.scale = new Vector3(Mathf.Abs(sprite.scale.x), sprite.scale.y, sprite.scale.z);
				sprite.transform.localPosition = new Vector3(-56, sprite.transform.localPosition.y, sprite.transform.localPosition.z);
			}
        }
        else if (setGameMode == GameMode.Action)
        {
            range = projectileInfo.range_Action;

            // The sprite's x scale takes the sign of direction.y and flips again in LandscapeLeft,
            // with Mathf.Sign treating 0 as positive. For example, direction.y -1 in LandscapeLeft
            // gives +1, which means angle 90 and, for basic enemy shots, offset -56.
            var camRelativeOrange = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;

            sprite.scale = new Vector3(Mathf.Abs(sprite.scale.x) * (Mathf.Sign(projectileInfo.direction.y)) * camRelativeOrange, 1.0f, 1.0f);
            sprite.GetComponent<Renderer>().sortingLayerName = "Character";
            if (projectileInfo.firer != null && projectileInfo.firer is EnemyProjectileBasicActor) {
                if (Mathf.Sign(sprite.scale.x) == -1) {
                    sprite.transform.localPosition = new Vector3(50, sprite.transform.localPosition.y, sprite.transform.localPosition.z);
                } else if (Mathf.Sign(sprite.scale.x) == 1) {
                    sprite.transform.localPosition = new Vector3(-56, sprite.transform.localPosition.y, sprite.transform.localPosition.z);
                }
            }
            
            if (Mathf.Sign(sprite.scale.x) == -1)
            {
                angleOfMovement = -90;
            }
            else if (Mathf.Sign(sprite.scale.x) == 1)
            {
                angleOfMovement = 90;
            }
        }
    }


    void Update()
    {
        if (rigidbody2d == null)
        {
            rigidbody2d = GetComponent<Rigidbody2D>();
        }

        // Moves by writing the rigidbody position directly, at speed times frame time along
        // direction, so the length of direction also scales the speed.
        rigidbody2d.position += (Vector2)(projectileInfo.speed * Time.deltaTime * projectileInfo.direction);

        if (setGameMode == GameMode.Puzzle)
        {
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, angleOfMovement));

            CheckCollisionPuzzle();
        }
        else
        {
            CheckCollision();
        }
    }


    void LateUpdate()
    {
        // Adds the distance actually moved since last frame, so range counts travel along the
        // path; reaching or passing range ends the projectile.
        distanceTravelled += Vector3.Distance(transform.position, previousPosition);

        if (distanceTravelled >= range)
        {
            Die();
        }

        previousPosition = transform.position;
    }


    void CheckCollision()
    {
        Vector2 p1 = collider2d.bounds.max;
        Vector2 p2 = collider2d.bounds.min;

        // Overlaps the collider's bounding box against the Player layer only. A hit with a
        // ReactToDamage above it takes damage unless it belongs to a dead PPGirl; receivers
        // without a PPGirl count as alive.
        Collider2D hit = Physics2D.OverlapArea(p1, p2, LayerMask.GetMask("Player"));
        if (hit != null)
        {
            ReactToDamage componentToDamage = hit.GetComponentInParent<ReactToDamage>();

            if (componentToDamage != null)
            {
                var ppgCheck = hit.GetComponentInParent<PPGirl>();
                var isDead = false;
                if (ppgCheck != null)
                {
                    isDead = ppgCheck.isDead;
                }

                if (!isDead)
                {
                    componentToDamage.React(new DamageInfo(projectileInfo.damage));
                    Die();
                }
            }
        }
    }


    void CheckCollisionPuzzle()
    {
        // Puzzle hits are decided by grid cell: damage goes to a Player-tagged top object on the
        // tile under the projectile, through a ReactToDamage on that object itself.
        GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(GameGrid.instance.grid.WorldToGridPosition(transform.position));

        if (tileData != null
            && tileData.topObject != null
            && tileData.topObject.tag.Equals("Player"))
        {
            ReactToDamage componentToDamage = tileData.topObject.GetComponent<ReactToDamage>();

            if (componentToDamage != null)
            {
                componentToDamage.React(new DamageInfo(projectileInfo.damage));
                Die();
            }
        }
    }


    /// <summary>
    /// Kills the Projectile
    /// </summary>
    void Die()
    {
        StopAllCoroutines();

        GameObject hitProjectileFX = ObjectPool.GetObjectFromResource("Prefabs/FX/OrangeBasic_Projectile_Hit_Particle", transform.position);
        // The hit effect's x angle is set to the negative of this projectile's z angle, keeping
        // its own y and z.
        hitProjectileFX.transform.rotation = Quaternion.Euler(new Vector3(-transform.eulerAngles.z, hitProjectileFX.transform.eulerAngles.y, hitProjectileFX.transform.eulerAngles.z));

        if (onComplete != null)
        {
            // The callback runs before pooling, and OnDisable then clears it.
            onComplete();
        }

        ObjectPool.PoolObject(gameObject);
    }

	public virtual void SetSortingOrder(int sortingOrder)
	{
		sprite.SortingOrder = sortingOrder;
	}

}

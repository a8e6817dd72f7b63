/*
 * Super-speed start and finish events are handled only while the object is enabled, and they
 * switch the sprite's sorting layer. InitializeProjectile registers the missile in the boss's
 * dudMissiles list whether or not it is a dud, then starts a speed-based tween whose completion
 * calls MoveComplete. In Puzzle mode the occupant of the landing cell is damaged even when the
 * missile is a dud. A dud that lands on a PPGirl or MojoFist is destroyed like a live missile. Any
 * other dud is converted into a MojoMissileActor obstacle and registered at its grid cell.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Boss missile: flies to a target, then either explodes, damaging by radius in Action mode or
/// the single cell in puzzle mode, or lands as a dud that stays on the grid as an obstacle.
/// </summary>
public class MojoMissile : MonoBehaviour, ISortable
{
    public AEControllerTk2d animationController;
    /// <summary>
    /// Radius of the Action-mode overlap circle for live missiles. It is not used in Puzzle mode.
    /// </summary>
    public float damageRadius;

    bool dudMissile;

    ProjectileInfo projectileInfo;

    private Rigidbody2D rigidbody2d;

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps pooled, inactive missiles from
    /// reacting to super-speed events.
    /// </summary>
    void OnEnable()
    {
        if (GameController.instance != null)
        {
            GameController.instance.StartedSuperSpeed += ChangeSortingLayerToEffects;
            GameController.instance.FinishedSuperSpeed += ChangeSortingLayerToCharacter;
        }
    }

    void OnDisable()
    {
        if (GameController.instance != null)
        {
            GameController.instance.StartedSuperSpeed -= ChangeSortingLayerToEffects;
            GameController.instance.FinishedSuperSpeed -= ChangeSortingLayerToCharacter;
        }
    }

    //Changes so missile draws above super speed model
    void ChangeSortingLayerToEffects()
    {
        animationController.animator.SetSortingLayerName("Effects");
    }

    void ChangeSortingLayerToCharacter()
    {
        animationController.animator.SetSortingLayerName("Character");
    }

    public void InitializeProjectile(Vector3 targetPosition, ProjectileInfo projectileInfo, bool isDud, float delay, MojoMechActor mojo)
    {
        if (rigidbody2d == null) rigidbody2d = GetComponent<Rigidbody2D>();

        // In flight the sprite is raised 45 units and turned -90 degrees on z. The dud path in
        // MoveComplete resets both.
        animationController.transform.localPosition = new Vector3(0, 45, 0);
        animationController.transform.localRotation = Quaternion.Euler(0, this.animationController.transform.localRotation.eulerAngles.y, -90);

        // The missile draws on Effects while flying, and MoveComplete moves it back to Character
        // when it lands.
        animationController.animator.SetSortingLayerName("Effects");

        dudMissile = isDud;

        mojo.dudMissiles.Add(this.gameObject);

        this.projectileInfo = projectileInfo;
        // SetSpeedBased makes projectileInfo.speed units per second rather than a duration. At
        // speed 400 over 800 units the flight takes 2 s, starting after the delay.
        transform.DOMove(targetPosition, projectileInfo.speed)
            .SetSpeedBased()
            .OnComplete(MoveComplete)
            .SetDelay(delay)
            .SetEase(Ease.Linear);
    }

    void MoveComplete()
    {
        bool ghostMissile = false;
        bool isMojoFist = false;

        if (GameModeManager.instance.gameMode == GameMode.Action)
        {
            if (!dudMissile)
            {
                // perform AOE hit detection
                Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, damageRadius, LayerMask.GetMask("Player", "Attackable"));
                foreach (Collider2D col in hitColliders)
                {
                    if (col != null)
                    {
                        ReactToDamage reactDamage = col.GetComponent<ReactToDamage>();
                        if (reactDamage != null)
                        {
                            reactDamage.React(new DamageInfo(projectileInfo.damage, gameObject, DamageType.MojoFistThrown));
                        }
                        else
                        {
                            Health health = col.GetComponent<Health>();
                            if (health != null)
                            {
                                health.TakeDamage(projectileInfo.damage);
                            }
                        }
                    }
                }
            }
        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle)
        {
            // Only the object in the single cell under the landing point is considered, whether or
            // not the missile is a dud.
            GameGridObject gridObjectAtPosition = GameGrid.instance.GetObjectAtGridPosition(GameGrid.instance.grid.WorldToGridPosition(transform.position));

            if (gridObjectAtPosition != null)
            {
                Actor actor = gridObjectAtPosition.GetComponent<Actor>();

                float damage = projectileInfo.damage;
                // Non-girl, non-fist actors take their MaxHealth as damage. Girls and fists take
                // projectileInfo.damage instead and set isMojoFist, which makes even a dud missile
                // die below.
                if (actor != null && !(actor is PPGirl) && !(actor is MojoFist))
                {
                    damage = actor.health.MaxHealth;
                }
                else if( actor != null )
                {
                    if (actor is PPGirl || actor is MojoFist)
                        isMojoFist = true;
                }

                ReactToDamage reactDamage = gridObjectAtPosition.GetComponent<ReactToDamage>();
                if (reactDamage != null)
                {
                    reactDamage.React(new DamageInfo(damage, null, DamageType.MojoFistThrown));
                }
                else
                {
                    Health healthComponent = gridObjectAtPosition.GetComponent<Health>();

                    if (healthComponent != null)
                    {
                        healthComponent.TakeDamage(new DamageInfo(damage, null));
                    }
                }

                if( gridObjectAtPosition.tag == "Collectible" )
                {
                    // The collector passed is this missile's own EnemyActor component, if it has
                    // one.
                    gridObjectAtPosition.GetComponent<Collectible>().Collect( GetComponent<EnemyActor>(), null );
                }

                ghostMissile = true; 
            }
        }

        animationController.animator.SetSortingLayerName("Character");
        CameraShake.instance.SetPositionIntensity( 15f,15f,0, 0.93f);

        if (!dudMissile || isMojoFist)
        {
            Die();
        }
        else
        {
            MojoMissileActor missileActor = GetComponent<MojoMissileActor>();

            
            animationController.transform.localRotation = Quaternion.Euler(0, this.animationController.transform.localRotation.eulerAngles.y, 0);
            animationController.transform.localPosition = Vector3.zero;
            // MojoMissileActor.LateUpdate reads IsDud to keep the Dud clip playing in puzzle mode.
            missileActor.IsDud = true;

            if (GameModeManager.instance.gameMode == GameMode.Action)
            {
                // In Action mode the behaviour container is enabled and the Action state machine
                // is reset to Idle.
                missileActor.behaviorContainer.SetActive(true);
                missileActor.stateMachine.DisableAllBehavior();
                missileActor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
                // In Action mode the dud is driven by the Action-mode behaviours, so the puzzle
                // machine is parked in NULL.
                missileActor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
            }
            else
            {
                missileActor.stateMachine.DisableAllBehavior();
                missileActor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
                
                //Play Dud after other frames complete
                animationController.PlayFromFrame("Dud", 0, true);
            }

            //Set on puzzle grid as obstacle
            Point gridPos = GameGrid.instance.grid.WorldToGridPosition(this.transform.position);
            // AddGameGridObject takes the row (y) before the column (x).
            PuzzleModeController.instance.AddGameGridObject( GetComponent<GameGridObject>(), gridPos.y, gridPos.x, disableAnimationOnAdd: true );
        }
    }

    public void Die()
    {
        GameObject newParticle = ObjectPool.GetObjectFromResource("Prefabs/FX/OrangeBasic_Projectile_Hit_Particle", transform.position, true);
        // As in FistProjectile, the particle's x rotation mirrors this object's z angle.
        newParticle.transform.rotation = Quaternion.Euler(new Vector3(-transform.eulerAngles.z, newParticle.transform.eulerAngles.y, newParticle.transform.eulerAngles.z));

        ObjectPool.PoolObject(this.gameObject);
    }

    public virtual void SetSortingOrder(int sortingOrder)
    {
        animationController.animator.SetSortingOrder(sortingOrder);
    }
}

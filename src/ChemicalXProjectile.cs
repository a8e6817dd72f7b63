/*
 * Implements a pooled projectile that moves its Rigidbody2D each frame along
 * projectileInfo.direction and damages each collider in damageLayers that overlaps its bounds, at
 * most once per shot. It returns itself to the pool when its accumulated travel reaches range, or
 * on impact if dieOnImpact is set. InitializeProjectile must run after spawning, because it sets
 * range and orientation for the current game mode. OnDisable clears per-shot state.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class ChemicalXProjectile : MonoBehaviour {

#region Public Variables

public AEControllerTk2d animationController;
public string[] damageLayers;
public bool dieOnImpact;
public string hitParticleFilePath = "Prefabs/FX/OrangeBasic_Projectile_Hit_Particle";
public float projectileAngleAction = 270f;

#endregion


#region Private Variables

private ProjectileInfo projectileInfo;
private DamageInfo damageInfo;

private GameMode setGameMode;
private System.Action onDeath;
private float distanceTravelled;

private Vector3 previousPosition;

private float range;
private float angleOfMovement;
/// <summary>
/// Colliders already damaged by this shot, so a target overlapping across several frames is hit
/// once.
/// </summary>
private List<Collider2D> previouslyHit = new List<Collider2D>();
private Collider2D collider2d;
private Rigidbody2D rigidbody2d;
/// <summary>
/// One-slot buffer: each frame considers at most one overlapping collider.
/// </summary>
private Collider2D[] hits = new Collider2D[1];

#endregion


#region MonoBehaviour Functions

private void Start() {
    damageInfo = new DamageInfo();
    // Created once per instance; damage and damageType are overwritten from projectileInfo on
    // every hit.
    damageInfo.attacker = this.gameObject;
    damageInfo.damageType = DamageType.None;

    GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
    collider2d = GetComponent<Collider2D>();
    rigidbody2d = GetComponent<Rigidbody2D>();
}

private void OnDisable() {
    onDeath = null;
    distanceTravelled = 0f;
    previouslyHit.Clear();
}

#endregion


#region Projectile Interface

/// <summary>
/// Initializes the Projectile with variables
/// </summary>
public void InitializeProjectile(ProjectileInfo projectileInfo, CharacterName ppgName, System.Action callbackOnComplete = null) {
    this.projectileInfo = projectileInfo;
    this.setGameMode = GameModeManager.instance.gameMode;
    this.onDeath = callbackOnComplete;
    this.previousPosition = transform.position;
    this.distanceTravelled = 0f;

    animationController.Play("ShotLoop" + ppgName.ToString());
    if (setGameMode == GameMode.Puzzle) {
        // Puzzle range is given in tiles, e.g. 3 tiles at tile width 1.5 give 4.5 world units.
        range = projectileInfo.range_Puzzle * GameGrid.instance.tileSize.x;
        // Atan2(y, x) in degrees, so direction (0, 1) rotates the sprite to 90.
        angleOfMovement = Mathf.Atan2(projectileInfo.direction.y, projectileInfo.direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, angleOfMovement));
        animationController.animator.sortingLayerName = "Effects";
    } else if (setGameMode == GameMode.Action) {
        range = projectileInfo.range_Action;
        float isPositiveValue = Mathf.Sign(projectileInfo.direction.y);
        int directionMultiplier = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;
        // Abs of the scale makes only the direction sign and orientation decide the flip; y = -1
        // outside LandscapeLeft gives -1, so flipped.
        animationController.isFlipped = (Mathf.Abs(animationController.transform.localScale.x) * isPositiveValue * directionMultiplier) < 0;
        animationController.animator.sortingLayerName = "Character";
        // Downward shots use projectileAngleAction (270 by default); upward shots use 90.
        animationController.transform.localRotation = Quaternion.Euler(0, animationController.transform.localRotation.eulerAngles.y, ((isPositiveValue < 0) ? projectileAngleAction : 90));

        if (animationController.isFlipped) {
            angleOfMovement = -90;
        } else if (animationController.isFlipped == false) {
            angleOfMovement = 90;
        }
    }
}
#endregion

#region Protected Functions

private void Update() {
    //This should never be null
    if (!rigidbody2d) {
        rigidbody2d = GetComponent<Rigidbody2D>();
    }

    // Per-frame step is speed × deltaTime × direction, e.g. speed 10 at 0.02s moving (0, 1) moves
    // 0.2 up.
    rigidbody2d.position += (projectileInfo.speed * Time.deltaTime * projectileInfo.direction);
    if (setGameMode != GameMode.Action) {
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, angleOfMovement));
    }

    CheckCollision();
}

private void CheckCollision() {
    for (int i = 0; i < hits.Length; i++) {
        hits[i] = null;
    }

    // The area spans the collider's bounds corners, and layer names are converted to a mask on
    // each call.
    Physics2D.OverlapAreaNonAlloc(collider2d.bounds.max, collider2d.bounds.min, hits, LayerMask.GetMask(damageLayers));
    for (int hitIter = 0; hitIter < hits.Length; hitIter++) {
        Collider2D hit = hits[hitIter];
        if (hit == null) {
            continue;
        }

        if ((previouslyHit.Contains(hit))) {
            continue;
        }

        previouslyHit.Add(hit);
        damageInfo.damage = projectileInfo.damage;
        damageInfo.damageType = projectileInfo.damageType;
        // A ReactToDamage component takes precedence; Health receives damage only when none is
        // found in the hit's parents.
        ReactToDamage reactToDamage = hit.GetComponentInParent<ReactToDamage>();
        if (reactToDamage != null) {
            reactToDamage.React(damageInfo);
        } else {
            Health health = hit.GetComponentInParent<Health>();
            if (health != null) {
                health.TakeDamage(damageInfo);
            }
        }

        if (dieOnImpact) {
            Die();
        }
    }
}

private void Die() {
    StopAllCoroutines();
    // An empty path skips the hit effect; the particle's x rotation mirrors the projectile's z
    // angle.
    if (hitParticleFilePath != string.Empty) {
        GameObject hitParticle = ObjectPool.GetObjectFromResource(hitParticleFilePath, transform.position, true);
        hitParticle.transform.rotation = Quaternion.Euler(new Vector3(-transform.eulerAngles.z, hitParticle.transform.eulerAngles.y, hitParticle.transform.eulerAngles.z));
    }
    if (onDeath != null) {
        onDeath();
    }
    ObjectPool.PoolObject(this.gameObject);
}

private void LateUpdate() {
    // Travel accumulates frame by frame from the last recorded position, not as a straight line
    // from the spawn point.
    distanceTravelled += Vector3.Distance(transform.position, previousPosition);
    if (distanceTravelled >= range) {
        Die();
    }

    previousPosition = transform.position;
}

public virtual void SetSortingOrder(int sortingOrder) {
    animationController.animator.sortingOrder = sortingOrder;
}

#endregion
}

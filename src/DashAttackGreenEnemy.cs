/*
 * Drives a green enemy's dash attack. Entering the behavior picks a direction from the actor's
 * move type, faces it, and plays a charge-up animation and sound. It waits out the intro clip and
 * then alertDuration, then waits for frame 3 of the outro before setting a fixed velocity. While
 * dashing, each update checks for overlapping players and, on entering a new grid cell, checks for
 * being out of bounds or on a static object. Any of these makes the enemy kill itself with a
 * max-health hit flagged as suicide. Start must run before entry, because it caches the cast actor
 * and its Rigidbody2D.
 */
using UnityEngine;
using System.Collections;
using System;

public class DashAttackGreenEnemy : AIBehavior
{
    /// <summary>
    /// The x extent of its bounds is used as the player-overlap radius.
    /// </summary>
    public CircleCollider2D hitBox;
    public DamageInfo damageInfo;

    public float alertDuration = 1f;
    public float speed = 300;
    public float collisionRadius = 70f;

    private bool dashing;
    private EnemyGreenActor greenActor;
    private Rigidbody2D rigidbody2d;
    /// <summary>
    /// Fixed buffer, so at most three player colliders are handled per check.
    /// </summary>
    private Collider2D[] playerHits = new Collider2D[3];
    /// <summary>
    /// Holds the last cell checked, so obstacle checks run once per cell entered rather than every
    /// frame.
    /// </summary>
    private Point lastGridPoint;

    public DashAttackGreenEnemy() { }

    protected override void Start()
    {
        base.Start();

        // Throws InvalidCastException if the parent Actor is not an EnemyGreenActor.
        greenActor = (EnemyGreenActor)actor;
        rigidbody2d = greenActor.GetComponent<Rigidbody2D>();
    }

    protected override void EnterBehavior(params object[] parameters)
    {
        // Reset so UpdateBehavior skips all checks during the wind-up.
        dashing = false;
        StartCoroutine(AttackSequence());
    }

    IEnumerator AttackSequence()
    {
        // Picks the clip-name stem. For example, Left in LandscapeLeft plays DashDownIntro,
        // DashDownIntroLoop, DashDownIntroOutro and then DashDown. Up and the diagonals keep
        // Forward.
        string moveDirType = "Forward";

        Vector2 direction = Vector2.down;
        switch (greenActor.moveType)
        {
            case EnemyGreenActor.MoveType.Down:
                direction = Vector2.down;
                moveDirType = "Forward";
                break;
            case EnemyGreenActor.MoveType.Up:
                direction = Vector2.up;
                break;
            case EnemyGreenActor.MoveType.Left:
                direction = Vector2.left;
                moveDirType = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? "Down" : "Up";
                break;
            case EnemyGreenActor.MoveType.Right:
                direction = Vector2.right;
                moveDirType = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? "Up" : "Down";
                break;
            case EnemyGreenActor.MoveType.UpLeft:
                // Diagonals are not normalized, so their length is about 1.414; with speed 300 the
                // dash moves at about 424.
                direction = Vector2.up + Vector2.left;
                break;
            case EnemyGreenActor.MoveType.UpRight:
                direction = Vector2.up + Vector2.right;
                break;
            case EnemyGreenActor.MoveType.DownLeft:
                direction = Vector2.down + Vector2.left;
                break;
            case EnemyGreenActor.MoveType.DownRight:
                direction = Vector2.down + Vector2.right;
                break;
        }

        greenActor.FacePosition(greenActor.transform.position + (Vector3)direction);

        greenActor.animationController.Play("Dash" + moveDirType + "Intro", true);
        greenActor.animationController.AddToQueue("Dash" + moveDirType + "IntroLoop");

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_green_chargeup", GFAudioManager.SFX_GROUP, string.Empty, 1f);

        // Waits until the queued loop clip replaces the intro clip.
        while (greenActor.animationController.currentClip.name.Equals("Dash" + moveDirType + "Intro"))
        {
            yield return null;
        }

        yield return new WaitForSeconds(alertDuration);

        greenActor.animationController.Play("Dash" + moveDirType + "IntroOutro", true);
        greenActor.animationController.AddToQueue("Dash" + moveDirType);

        // Moves on at frame 3 of the outro, or sooner if another clip has replaced it.
        while (greenActor.animationController.animator.currentFrame < 3 && greenActor.animationController.currentClip.name.Equals("Dash" + moveDirType + "IntroOutro"))
        {
            yield return null;
        }

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_green_dash", GFAudioManager.SFX_GROUP, string.Empty, 1f);

        // Velocity is set once here and never changed again during the dash.
        rigidbody2d.velocity = direction * speed;
        dashing = true;
    }

    protected override void UpdateBehavior()
    {
        if (dashing)
        {
            CheckForCollision();

            Point curGridPos = GameGrid.instance.grid.WorldToGridPosition(greenActor.transform.position);
            if (lastGridPoint != curGridPos)
            {
                lastGridPoint = curGridPos;
                CheckForGridObstacles();
            }
        }
    }

    private void CheckForCollision()
    {
        // OverlapCircleNonAlloc writes only as many slots as it finds, so earlier hits would
        // otherwise be processed again.
        for (int i = 0; i < playerHits.Length; ++i)
        {
            playerHits[i] = null;
        }

        Physics2D.OverlapCircleNonAlloc(greenActor.transform.position, hitBox.bounds.extents.x, playerHits, LayerMask.GetMask("Player"));
        foreach (Collider2D coll in playerHits)
        {
            if (coll != null)
            {
                ReactToDamage reactToDmg = coll.GetComponent<ReactToDamage>();
                if (reactToDmg != null)
                {
                    // Assumes each hit player also has an Actor. It applies the slow, then the
                    // damage, then destroys this enemy.
                    coll.GetComponent<Actor>().AddStatusEffect(StatusEffectType.GreenSlow);
                    reactToDmg.React(damageInfo);
                    greenActor.destroyedBySuicide = true;
                    greenActor.health.TakeDamage(greenActor.health.MaxHealth);
                }
            }
        }
    }

    private void CheckForGridObstacles()
    {
        // Leaving the grid counts as a crash.
        if (GameGrid.instance.IsGridPositionInBounds(lastGridPoint) == false)
        {
            greenActor.destroyedBySuicide = true;
            greenActor.health.TakeDamage(greenActor.health.MaxHealth);
        }
        else
        {
            GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(lastGridPoint);
            if (tileData != null)
            {
                foreach (GameGridObject gridObject in tileData.gridObjects)
                {
                    // Any static object in the new cell ends the dash the same way.
                    if (gridObject.isStatic)
                    {
                        greenActor.destroyedBySuicide = true;
                        greenActor.health.TakeDamage(greenActor.health.MaxHealth);
                    }
                }
            }
        }
    }

    protected override void ExitBehavior()
    {
        // Cancels an unfinished wind-up so it cannot set the velocity after exit.
        StopAllCoroutines();
        rigidbody2d.velocity = Vector2.zero;
    }

    protected override void LateUpdateBehavior()
    {
    }
}

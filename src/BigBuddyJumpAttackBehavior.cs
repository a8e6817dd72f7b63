/*
 * Runs a boss's jump-and-slam attack as a chain of coroutines. The boss winds up, rises along z,
 * and holds in the air while a shadow grows and chases a living player character. It then drops
 * onto the shadow's spot, deals area damage and switches to the Idle behavior. The actor's
 * jumpAttackStage records progress, so EnterBehavior can resume partway, and ExitBehavior resets
 * it to None along with colliders, camera target and the pooled shadow. Shadow movement runs in
 * LateUpdateBehavior, gated by isShadowFollowing, which CreateShadow sets and HoldAtTop clears
 * before the fall.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BigBuddyJumpAttackBehavior : AIBehavior
{
    [Header("General")]
    public DamageInfo slamDamageInfo;

    [Header("Jump Settings")]
public float alertDuration = 2.0f;

    [Header("Shadow Mechanics")]
public float delayBeforeShadow = 2.0f;
public float shadowGrowDuration = 5.0f;
public float delayAfterShadow = 2.0f;
/// <summary>
/// Radius around the shadow that CheckForTargetSwitch searches for other player characters to
/// retarget to.
/// </summary>
public float shadowDetectionRadius = 60.0f;
/// <summary>
/// Units per second, scaled by Time.deltaTime in LateUpdateBehavior.
/// </summary>
public float shadowMoveSpeed = 500;

    [Header("Land Damage")]
public float damageRadius = 100.0f;
/// <summary>
/// Swapped into slamDamageInfo only for colliders on the Enemy layer; player hits keep
/// slamDamageInfo's own damage.
/// </summary>
public float damageToEnemies = 40.0f;

	/// <summary>
	/// LateUpdateBehavior treats x and y as the centre and width and height as full extents, so x=0
	/// and width=400 clamp the shadow's x to -200..200.
	/// </summary>
	[Tooltip("The boundaries of this attack.")]
	public Rect attackBounds = new Rect();

	private BigBuddyActor bbActor;
    private Collider2D bbCollider;
    private GameObject shadowObj;
    private Transform shadowTargetPPG;
    private bool isShadowFollowing;
	/// <summary>
	/// Set when the shadow switches targets and cleared by a timer callback.
	/// </summary>
	private bool targetSwitchOnCooldown;
	/// <summary>
	/// Fixed buffer of three, so each check considers at most three player colliders.
	/// </summary>
	private Collider2D[] playerHits = new Collider2D[3];

	[HideInInspector]
    Color darkCyan = new Color(0, 0.6f, 0.6f, 1);
    [HideInInspector]
    Vector3 labelOffset = new Vector3(10, 0);

    protected override void Start()
    {
        base.Start();
        // The cast throws if the actor is not a BigBuddyActor.
        bbActor = (BigBuddyActor)actor;
        bbCollider = bbActor.GetComponent<Collider2D>();
    }

    protected override void EnterBehavior(params object[] parameters)
    {
        // Resumes from the recorded stage; stages not listed here, such as Outro, start nothing.
        switch (bbActor.jumpAttackStage)
        {
            case BigBuddyActor.JumpAttackStage.None:
                StartCoroutine(StartAttack());
                break;
            case BigBuddyActor.JumpAttackStage.ReadyingJump:
                StartCoroutine(JumpOut());
                break;
            case BigBuddyActor.JumpAttackStage.JumpingUp:
                // A boss caught mid-launch is placed at the top instead of replaying the launch.
                JumpUpTransitionFromAction();
                break;
            case BigBuddyActor.JumpAttackStage.HoldingAtTop:
                StartCoroutine(HoldAtTop());
                break;
            case BigBuddyActor.JumpAttackStage.FallingDown:
                StartCoroutine(FallDown());
                break;
        }
    }

    private IEnumerator StartAttack()
    {
        bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.ReadyingJump;
        // A new attack starts on the ground, even when the last one was cut short in the air.
        bbActor.transform.position = new Vector3(bbActor.transform.position.x, bbActor.transform.position.y, 0);

        bbActor.animationController.Play("JumpIntroAction");
        bbActor.animationController.AddToQueue("JumpIntroLoopAction");
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_bigbuddyboss_jumpanticipation", GFAudioManager.SFX_GROUP, string.Empty, 1);
        yield return new WaitForSeconds(alertDuration);

        StartCoroutine(JumpOut());
    }

    private IEnumerator JumpOut()
    {
        bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.JumpingUp;

        bbActor.animationController.Play("JumpOutroAction");
        // Colliders stay off for the whole airborne phase and are restored only in ExitBehavior.
        bbActor.SetTargetingColliderActive(false);
        bbActor.SetCounterColliderActive(false);
        bbActor.SetRootColliderActive(false);
        CameraShake.instance.SetPositionIntensity(0f, 0f, 40f, 0.85f, new Vector3(0f, 0f, 5f));
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_bigbuddyboss_jump", GFAudioManager.SFX_GROUP, string.Empty, 1);
        // Holds the launch until frame 5 of the outro clip, or until another clip has replaced it.
        while (bbActor.animationController.animator.currentFrame < 5 && bbActor.animationController.currentClip.name.Equals("JumpOutroAction"))
        {
            yield return null;
        }

        Vector3 launchEndPos = bbActor.transform.position;
        launchEndPos.z = -1000;
        // Speed-based at 700 units per second, so the rise from z=0 to -1000 takes about 1.43 s.
        Tweener launchTween = bbActor.transform.DOMove(launchEndPos, 700).SetSpeedBased().SetEase(Ease.Linear);
        yield return launchTween.WaitForCompletion();

        StartCoroutine(HoldAtTop());
    }

    private IEnumerator HoldAtTop()
    {
        bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.HoldingAtTop;
        // Repeated here because EnterBehavior can start at this stage without going through
        // JumpOut.
        bbActor.SetTargetingColliderActive(false);
        bbActor.SetCounterColliderActive(false);
        bbActor.SetRootColliderActive(false);
        GameCamera.instance.RemoveActionCameraTarget(bbActor.gameObject);

        // With defaults this is 2 + 5 + 2 = 9 s in the air before the fall begins.
        yield return new WaitForSeconds(delayBeforeShadow);
        CreateShadow();
        yield return new WaitForSeconds(shadowGrowDuration);

        // The shadow stops chasing and stays put for delayAfterShadow, so the landing spot is
        // fixed before the drop.
        isShadowFollowing = false;
        yield return new WaitForSeconds(delayAfterShadow);

        StartCoroutine(FallDown());
    }

    private IEnumerator FallDown()
    {
        bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.FallingDown;

        // Freezes the first stomp frame during the fall; the Play call after landing resumes it.
        bbActor.animationController.PlayFromFrame("StompAction", 1);
        bbActor.animationController.Stop();
        bbActor.SetTargetingColliderActive(false);
        bbActor.SetCounterColliderActive(false);
        bbActor.SetRootColliderActive(false);

        // The landing point comes from the shadow, so CreateShadow must have run during HoldAtTop.
        Vector3 landEndPos = shadowObj.transform.position;
        landEndPos.z = 0;
        // Starts 1500 above the landing spot; at 700 per second the fall takes about 2.14 s.
        bbActor.transform.position = landEndPos + new Vector3(0, 0, -1500);

        Tweener landTween = bbActor.transform.DOMove(landEndPos, 700).SetSpeedBased().SetEase(Ease.Linear);
        yield return landTween.WaitForCompletion();

        GameCamera.instance.AddActionCameraTarget(bbActor.gameObject);
        ObjectPool.PoolObject(shadowObj);
        bbActor.animationController.Play();
        bbActor.animationController.AddToQueue("IdleAction");
        // Sound, shake and damage wait for frame 6 of the stomp, or for the clip to change.
        while (bbActor.animationController.animator.currentFrame < 6 && bbActor.animationController.currentClip.name.Equals("StompAction"))
        {
            yield return null;
        }
        // Integer Random.Range excludes its upper bound, so the suffix is 0 to 4.
        GFAudioManager.instance.PlayClipFromResources($"Audio/Sound/sfx_npc_bigbuddyboss_stomp_{UnityEngine.Random.Range(0, 5)}", GFAudioManager.SFX_GROUP, string.Empty, 1);

        CameraShake.instance.SetPositionIntensity(15f, 15f, 15f, 0.95f, new Vector3(0f, 0f, -5f));
        // Outro ranks above HoldingAtTop, so the ground-snap check in ExitBehavior applies after a
        // landing.
        bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.Outro;
        DealAreaDamage();
        bbActor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
    }

    private void CreateShadow()
    {
        shadowObj = ObjectPool.GetObjectFromResource("Prefabs/FX/BigBuddyShadow", default, true);
        shadowObj.transform.localScale = Vector3.zero;
        // Grows from zero to the boss's visual scale over the same time HoldAtTop waits.
        shadowObj.transform.DOScale(bbActor.animationController.transform.localScale, shadowGrowDuration).SetEase(Ease.Linear);

        List<Transform> activePPGPositions = new List<Transform>();
        foreach (PPGirl girl in GameController.instance.ppGirls)
        {
            // Dead or inactive characters are skipped; if none remain, the shadow stays where it
            // spawned and never follows.
            if (girl.isDead || !girl.gameObject.activeInHierarchy)
            {
                continue;
            }
            activePPGPositions.Add(girl.transform);
        }

        if (activePPGPositions.Count > 0)
        {
            shadowTargetPPG = activePPGPositions[UnityEngine.Random.Range(0, activePPGPositions.Count)];
            isShadowFollowing = true;
        }
    }

    private void DealAreaDamage()
    {
        // Centred on the boss's landed position, which equals the shadow's final spot.
        Collider2D[] hits = Physics2D.OverlapCircleAll(bbActor.transform.position, damageRadius, LayerMask.GetMask("Player", "Enemy"));

        foreach (Collider2D hit in hits)
        {
            if (hit != null && hit.gameObject != actor.gameObject)
            {
                ReactToDamage reactor = hit.GetComponent<ReactToDamage>();
                if (reactor != null)
                {
                    // slamDamageInfo is overwritten per enemy hit and restored right after, so
                    // later player hits still get the original damage.
                    float curDamage = slamDamageInfo.damage;
                    if (hit.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                    {
                        slamDamageInfo.damage = damageToEnemies;
                    }
                    reactor.React(slamDamageInfo);
                    slamDamageInfo.damage = curDamage;
                }
            }
        }
    }

    private void JumpUpTransitionFromAction()
    {
        // Leaves the grid, matches the current screen orientation, and places the boss at the held
        // height of -1500.
        bbActor.RemoveSelfFromGrid();
        bbActor.transformReactor.ForceOrientationChange(ScreenOrientationManager.instance.curOrientation);
        bbActor.transform.position = new Vector3(bbActor.transform.position.x, bbActor.transform.position.y, -1500);
        StartCoroutine(HoldAtTop());
    }

    protected override void UpdateBehavior()
    {

    }

    protected override void LateUpdateBehavior()
    {
		// Moves only while following and while both the target and the shadow exist.
		if (isShadowFollowing && shadowTargetPPG != null && shadowObj != null)
		{
			Vector3 newPosition = Vector3.MoveTowards(shadowObj.transform.position, shadowTargetPPG.position, shadowMoveSpeed * Time.deltaTime);
			// Each axis is clamped separately, so the shadow can slide along an edge of
			// attackBounds.
			if (newPosition.x < attackBounds.x - attackBounds.width / 2f)
			{
				newPosition.x = attackBounds.x - attackBounds.width / 2f;
			}
			else if (newPosition.x > attackBounds.x + attackBounds.width / 2f)
			{
				newPosition.x = attackBounds.x + attackBounds.width / 2f;
			}

			if (newPosition.y < attackBounds.y - attackBounds.height / 2f)
			{
				newPosition.y = attackBounds.y - attackBounds.height / 2f;
			}
			else if (newPosition.y > attackBounds.y + attackBounds.height / 2f)
			{
				newPosition.y = attackBounds.y + attackBounds.height / 2f;
			}

            shadowObj.transform.position = newPosition;
			// Runs after the move, so detection uses the shadow's new position.
			CheckForTargetSwitch();
		}
	}

	private void CheckForTargetSwitch()
	{
		if (targetSwitchOnCooldown)
		{
			return;
		}

		// The non-alloc query writes only the colliders it finds, so stale entries from earlier
		// frames are cleared first.
		for (int i = 0; i < playerHits.Length; i++)
		{
			playerHits[i] = null;
		}
		Physics2D.OverlapCircleNonAlloc(shadowObj.transform.position, shadowDetectionRadius, playerHits, LayerMask.GetMask("Player"));

		foreach (Collider2D hit in playerHits)
		{
			// Each other player character under the shadow has a 50% chance of becoming the new
			// target.
			if (hit != null && hit.transform != shadowTargetPPG && hit.GetComponent<PPGirl>() != null && UnityEngine.Random.value < 0.5f)
			{
				shadowTargetPPG = hit.transform;
				targetSwitchOnCooldown = true;

				TimerManager.StartTimer(2, () =>
				{
					targetSwitchOnCooldown = false;
				});
			}
		}
	}

    protected override void ExitBehavior()
    {
        GameCamera.instance.AddActionCameraTarget(bbActor.gameObject);
        // Stops pending stage coroutines and tweens so no part of the attack runs after exit.
        StopAllCoroutines();
        bbActor.transform.DOKill();
        // A landing cut short ends on the ground; a boss still going up stays in the air for the other mode.
        if (bbActor.jumpAttackStage > BigBuddyActor.JumpAttackStage.HoldingAtTop)
        {
            bbActor.transform.position = new Vector3(bbActor.transform.position.x, bbActor.transform.position.y, 0);
        }
        bbActor.TimesStunned = 0;
        bbActor.jumpAttackStage = BigBuddyActor.JumpAttackStage.None;
        bbActor.SetTargetingColliderActive(true);
        bbActor.SetCounterColliderActive(true);
        bbActor.SetRootColliderActive(true);
        // FallDown may have pooled the shadow already, so it is returned only while still active.
        if (shadowObj != null && shadowObj.activeInHierarchy)
        {
            ObjectPool.PoolObject(shadowObj);
        }
    }
}

/*
 * An AI behavior that makes a fist play its slam intro and then hold the loop clip for
 * alertDuration seconds. Early in the outro it damages every player within smashRange and launches
 * four FistProjectiles, and it returns to Idle once the outro ends. EnterBehavior builds per-hand
 * clip names and starts the SlamSequence coroutine, which drives every step by polling the
 * animation controller. ExitBehavior stops that coroutine and sets ignoreSmash, so an interrupted
 * sequence cannot still fire ExecuteSmash.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class FistSmashAttackBehavior : AIBehavior 
{
    public float damage = 1f;
    public float smashRange = 120f;
    public float alertDuration = 2.5f;

    public ProjectileInfo projectileInfo; //Info about projectiles to shoot out

    MojoFist fistActor; //MojoFist-specific copy of actor for easy access
    DG.Tweening.Sequence smashSequence; //Sequence for smashing down
    bool ignoreSmash; //If true, stops smashing down immediately

    /// <summary>
    /// These names are rebuilt on each entry by appending fistActor.HandName, for example
    /// "SlamIntro" followed by the hand's name.
    /// </summary>
    string slamIntroName;
    string slamLoopName;
    string slamOutroName;

    protected override void Start()
    {
        base.Start();

        //Get MojoFist as specific type
        fistActor = (MojoFist)actor;
    }

    protected override void EnterBehavior( params object[] parameters )
    {
        ignoreSmash = false;

        slamIntroName = "SlamIntro" + fistActor.HandName;
        slamLoopName = "SlamLoop" + fistActor.HandName;
        slamOutroName = "SlamOutro" + fistActor.HandName;

        //Start smash sequence
        StartCoroutine(SlamSequence());
    }

    IEnumerator SlamSequence()
    {
        actor.animationController.Play(slamIntroName, true);
        // The loop clip is queued behind the intro, so the wait below ends when the intro hands
        // over to the loop.
        actor.animationController.AddToQueue(slamLoopName);

        //Wait for animation 
        while (actor.animationController.currentClip.name == slamIntroName)
        {
            yield return null;
        }

        yield return new WaitForSeconds(alertDuration);

        actor.animationController.Play(slamOutroName, true);

        // This wait ends at frame 3 of the outro, or sooner if another clip replaces the outro.
        while(actor.animationController.currentClip.name == slamOutroName 
            && actor.animationController.animator.currentFrame < 3)
        {
            yield return null;
        }

        // The smash lands partway through the outro rather than at its end, and the wait below
        // then lets the remaining frames play.
        ExecuteSmash();

        while (actor.animationController.animator.isPlaying && 
            actor.animationController.currentClip.name == slamOutroName)
        {
            yield return null;
        }

        actor.animationController.Play("IdleAction" + fistActor.HandName, true);

        actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
    }

    /*  Attacks player  */
    void ExecuteSmash()
    {
        // Set by ExitBehavior, so a smash reached after the behavior has been left does nothing.
        if (ignoreSmash) return;

        GameObject aura = ObjectPool.GetObjectFromResource("Prefabs/FX/aura_buttercup", Vector3.zero, true);

        aura.transform.parent = this.gameObject.transform.parent;
        aura.transform.position = actor.transform.position;
        aura.transform.localRotation = Quaternion.Euler(new Vector3(325f, 0f, 0f));

        float defaultAuraRadiusValue = 54.5196f;
        // The aura is scaled so its radius matches smashRange. The default range of 120 gives a
        // uniform scale of about 2.2 (120 / 54.5196).
        aura.transform.localScale = new Vector3(smashRange / defaultAuraRadiusValue, smashRange / defaultAuraRadiusValue, smashRange / defaultAuraRadiusValue);

        // perform AOE hit detection
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll (actor.transform.position, smashRange, LayerMask.GetMask ("Player"));
		foreach (Collider2D col in hitColliders) {
			if (col != null) {
				ReactToDamage reactDamage = col.GetComponent<ReactToDamage> ();
				if (reactDamage != null) {
					reactDamage.React (new DamageInfo (damage, actor.gameObject, DamageType.None));
				}
			}
		}			

        //Spawn projectiles in 4 cardinal directions
        for (int i = -1; i < 2; ++i)
        {
            for (int j = -1; j < 2; ++j)
            {
                // Of the nine (i, j) pairs from -1 to 1, this skips the centre and the four
                // diagonals. That leaves (-1,0), (0,-1), (0,1) and (1,0).
                if ((i == 0 && j == 0) || (i != 0 && j != 0)) continue;

                // The same projectileInfo field is rewritten for each direction just before it is
                // handed to InitializeProjectile.
                projectileInfo.direction = new Vector2(i, j);

                GameObject newProjectile = ObjectPool.GetObjectFromResource("Prefabs/Enemies/MojoFistProjectile", Vector3.zero, true);
                // Position is set before InitializeProjectile because that call records the
                // starting point for range tracking.
                newProjectile.transform.position = actor.transform.position;

                FistProjectile projectileScript = newProjectile.GetComponent<FistProjectile>();
                projectileScript.InitializeProjectile(projectileInfo);
            }
        }
    }

    protected override void ExitBehavior()
    {
        StopAllCoroutines();

        // The flag is set after StopAllCoroutines as well, so any remaining path into ExecuteSmash
        // is also blocked.
        ignoreSmash = true;
        smashSequence.Kill(true);
        actor.animationController.transform.localPosition = new Vector3(-9f, 17f, 0f);
    }

    protected override void UpdateBehavior () {}

    protected override void LateUpdateBehavior () {}
}

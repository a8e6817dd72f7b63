/*
 * Runs a giant enemy's laser attack. Start makes one laser sprite from a resource, parents it
 * under laserPosTransform and hides it. Each entry restarts AttackSequence, which faces the
 * target, plays an intro and a hold loop for at least alertDuration, then waits for frame 8 of the
 * shoot clip. It then shows and fires the laser for laserDuration, plays the outro and hands off
 * to PursueNewTarget.
 */
using UnityEngine;
using System.Collections;

public class ProjectileAttackGiantOrangeBehavior : AIBehavior 
{	
	public float alertDuration = 3;
	public float laserDuration = 5;
	public float damage;

	public Transform laserPosTransform;
	
	private Transform targetPPG;
	private bool projectileFired = false;
	private bool holdingLaser = false;
	private float laserTimer = 0;
	
	private GiantEnemyActor giantActor;
	private tk2dSlicedSprite laserSprite;
	
	protected override void Start ()
	{
		base.Start(); 
		
		giantActor = (GiantEnemyActor)actor;

		// A single laser instance is created here and reused by every attack.
		laserSprite = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Enemies/GiantOrangeLaser"))).GetComponent<tk2dSlicedSprite>();
		  
		laserSprite.transform.parent = this.laserPosTransform;
		laserSprite.transform.localPosition = Vector3.zero;
		laserSprite.gameObject.SetActive(false);

	}

	protected override void EnterBehavior (params object[] parameters)
	{
		this.targetPPG = (Transform)parameters[0];

		this.projectileFired = false;

		this.holdingLaser = false;
		this.laserTimer = 0;

		StartCoroutine(AttackSequence());
	}

	IEnumerator AttackSequence()
	{
		actor.FacePosition(targetPPG.position);
		this.actor.animationController.Play("AttackIntro", true);
		this.actor.animationController.AddToQueue("AttackHoldLoop");
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangegiant_roar", GFAudioManager.SFX_GROUP, string.Empty, 1);

		var attackIntroDuration = this.actor.animationController.GetClipByName("AttackIntro").animation.duration;
		var timer = 0f;

		// This loop bound works out to max(intro, alertDuration). Example: with an intro of 1.5 s
		// and alertDuration 3 it waits 3 s; with an intro of 4 s it waits 4 s.
		while (timer < attackIntroDuration + Mathf.Max(alertDuration - attackIntroDuration, 0))
		{
			timer += Time.deltaTime;
			yield return null;
		}

		this.actor.animationController.Play("AttackShootIntro", true);
		this.actor.animationController.AddToQueue("AttackShootLoop");


		// The laser appears only once the shoot clip reaches frame 8.
		while (this.actor.animationController.animator.currentFrame < 8)
		{
			yield return null;
		}

		// The laser is given one sorting level above the actor's animator so it draws in front of
		// the actor.
		this.laserSprite.SortingOrder = this.actor.animationController.animator.sortingOrder + 1;
		this.laserSprite.gameObject.SetActive(true);
		var laser = this.laserSprite.GetComponent<LaserProjectile>();
		laser.FireLaser(this.damage, this.laserDuration, Mathf.Abs(actor.FacingDirection), 0f, 0.2f, null);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangegiant_laser", GFAudioManager.SFX_GROUP, string.Empty, 1);

		// The wait is the laser's duration plus a fixed extra 0.168 s before the outro plays.
		yield return new WaitForSeconds(laserDuration + 0.168f);

		this.actor.animationController.Play("AttackShootOutro", true);
		// The wait lasts exactly the outro clip's length before control passes to PursueNewTarget
		// with a null argument.
		yield return new WaitForSeconds(this.actor.animationController.GetClipByName("AttackShootOutro").animation.duration);
		
		((GiantEnemyActor)actor).PursueNewTarget(null);
	}

	public void DisableLaser()
	{
		// laserSprite is null until Start has run. The width is reset to 75 while the height is
		// kept, then the sprite is hidden.
		if (this.laserSprite != null)
		{
			this.laserSprite.dimensions = new Vector2(75, this.laserSprite.dimensions.y);
			this.laserSprite.gameObject.SetActive(false);
		}
	}

	protected override void UpdateBehavior ()
	{}

	protected override void ExitBehavior ()
	{
		// Exiting only stops the sequence; hiding the laser is left to DisableLaser.
		StopAllCoroutines();
	}

	protected override void LateUpdateBehavior ()
	{}
}

/*
 * Puts a fist into a disabled, invincible state with a red glow and a tap prompt, then returns it
 * to Idle after duration seconds. Entering stops its movement and stops damage from counting
 * toward a malfunction; exiting undoes both and returns the prompt to the pool. The prompt is made
 * only when the fist is not thrown or waiting to be thrown, and CheckForTapEffect can be called
 * again later to make it.
 */
using UnityEngine;
using System.Collections;

public class FistMalfunctionBehavior : AIBehavior
{
	/// <summary>
	/// A value of -1 starts no timer, so the fist stays disabled until something else switches its
	/// behaviour.
	/// </summary>
	public float duration = 5;
	
	private MojoFist fistActor;
	private GameObject tapEffect;
	/// <summary>
	/// Reset on each entry so only one prompt is made per malfunction.
	/// </summary>
	private bool tapEffectCreated;
	private Timer finishTimer;
	
	protected override void Start()
	{
		base.Start();
		fistActor = (MojoFist)actor;
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		actor.animationController.Play("DisabledIntro" + fistActor.HandName);
		actor.animationController.AddToQueue("DisabledLoopAction" + fistActor.HandName);
		actor.StopPhysicsMove();
		fistActor.CountDamageToMalfunction = false;
		actor.health.isInvincible = true;
		
		if (duration != -1)
			finishTimer = TimerManager.StartTimer(duration, FinishMalfunction);

		tapEffectCreated = false;
		CheckForTapEffect();

		fistActor.StartRedGlow();
	}

	// this is used when you want to spawn the tap effect after a delay,
	// because we use partial parenting it will look like the tap effect
	// is spawn in the fist transform, which we want to wait until the 
	// throwing shake is done
	public void CheckForTapEffect()
	{
		if (!fistActor.AlreadyThrown && !fistActor.ThrowDelayed && !tapEffectCreated)
		{
			tapEffectCreated = true;
			StartCoroutine(CreateTapEffect());
		}
	}

	private IEnumerator CreateTapEffect()
	{
		Vector3 tapPos = actor.transform.position;
		// Placed at z -100 in front of the fist.
		tapPos.z = -100f;
		if ( Language.CurrentLanguage() == LanguageCode.EN ) {
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectWorldFlippable", tapPos, true);
		} else {
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectWorldIntlFlippable", tapPos, true);
			tapEffect.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
		}
		
		tapEffect.GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
		// Scaled while parented to the fist, then unparented, so its world scale ends up 1.2 times
		// the fist's.
		tapEffect.transform.parent = actor.transform;
		tapEffect.transform.localScale = Vector3.one * 1.2f;
		tapEffect.transform.parent = null;
		
		// Waits a frame before starting the prompt animation.
		yield return new WaitForEndOfFrame();

		AEControllerTk2d tapAnimController = tapEffect.GetComponent<AEControllerTk2d>();
		tapAnimController.PlayFromFrame("On", 0, true);
	}
	
	private void FinishMalfunction()
	{
		actor.animationController.Play("IdleAction" + fistActor.HandName);
		actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
	}

	protected override void ExitBehavior()
	{
		TimerManager.StopTimer(finishTimer, false);
		fistActor.CountDamageToMalfunction = true;
		actor.health.isInvincible = false;
		
		if (tapEffect != null)
			ObjectPool.PoolObject(tapEffect);
		tapEffect = null;
		
		fistActor.StopRedGlow();
	}

	protected override void UpdateBehavior()
	{

	}
	
	protected override void LateUpdateBehavior()
	{

	}
}

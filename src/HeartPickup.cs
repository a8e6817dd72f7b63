using UnityEngine;

/// <summary>
/// Heart lying on the stage: the heroine who collects it is healed by healAmount; an enemy that
/// reaches it only destroys it.
/// </summary>
public class HeartPickup : Collectible
{
	public float healAmount;
	public AEControllerTk2d animationController;

	protected override void Start()
	{
		base.Start();

		animationController = GetComponentInChildren<AEControllerTk2d>();
	}

	protected override void OnPlayerCollect(Actor actor)
	{
		actor.health.Heal(healAmount);

		GameObject healEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/HealHeartEffect");
		healEffect.transform.parent = actor.transform;
		healEffect.transform.localPosition = Vector3.zero;
		healEffect.transform.localRotation = Quaternion.identity;

		ObjectPool.PoolObject(gameObject);
	}

	protected override void OnEnemyCollect(Actor actor)
	{
		ObjectPool.PoolObject(gameObject);
	}
}

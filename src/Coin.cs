using UnityEngine;

/// <summary>
/// Pickle lying on the stage. A heroine who collects it adds it to the pickle count, two with the
/// Pickle Doubler perk; an enemy that reaches it only destroys it.
/// </summary>
public class Coin : Collectible
{
	public MeshRenderer meshRenderer;

	protected override void Start()
	{
		base.Start();

		meshRenderer = GetComponentInChildren<MeshRenderer>();
	}

	protected override void OnPlayerCollect(Actor actor)
	{
		int pickles = ((PPGirl)actor).HasPerk(PerkType.PickleDoubler) ? 2 : 1;
		ScoreCounter.instance.AddToPickleCount(pickles);

		ObjectPool.PoolObject(gameObject);
	}

	protected override void OnEnemyCollect(Actor actor)
	{
		ObjectPool.PoolObject(gameObject);
	}
}

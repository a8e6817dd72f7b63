using UnityEngine;

public class ReactToDamageGeneric : ReactToDamage
{
	protected override void Awake()
	{
		base.Awake();
	}

	public override void React(DamageInfo damageInfo)
	{
		health.TakeDamage(damageInfo);
	}
}

/*
 * Sends damage to a deflect target while it is active and alive, and otherwise to this object's
 * own Health.
 */
using UnityEngine;

public class ReactToDamageGeneric : ReactToDamage
{
	protected override void Awake()
	{
		base.Awake();
	}

	public override void React(DamageInfo damageInfo)
	{
		if(deflectTarget != null && deflectTarget.gameObject.activeInHierarchy && deflectTarget.IsAlive)
		{
			deflectTarget.TakeDamage(damageInfo);
			return;
		}

		health.TakeDamage(damageInfo);
	}
}

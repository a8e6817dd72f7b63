/*
 * Passes every hit to the deflect target, and ignores the hit entirely when none is set.
 */
using UnityEngine;

public class ReactToDamageElectricBox : ReactToDamage
{
	public override void React(DamageInfo damageInfo)
	{
		if(deflectTarget != null)
			deflectTarget.TakeDamage(damageInfo);
	}
}

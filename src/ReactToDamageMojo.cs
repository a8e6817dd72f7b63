/*
 * Applies damage to Health, cutting ChemicalXProjectile damage to a quarter, so 20 becomes 5.
 */
using UnityEngine;

public class ReactToDamageMojo : ReactToDamage
{
	float chemicalXDamageScale = 0.25f;

	public override void React(DamageInfo damageInfo)
	{
		if (damageInfo.damageType == DamageType.ChemicalXProjectile)
		{
			damageInfo.damage *= chemicalXDamageScale;
		}

		health.TakeDamage(damageInfo);
	}
}

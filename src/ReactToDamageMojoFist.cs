/*
 * Adjusts damage before the enemy reaction: BombPuzzle hits deal exactly 1 and ChemicalXProjectile
 * hits deal a quarter. The base reaction still lets BombPuzzle damage through invincibility.
 */
using UnityEngine;

public class ReactToDamageMojoFist : ReactToDamageEnemy
{
	float chemicalXDamageScale = 0.25f;
	
	public override void React(DamageInfo damageInfo)
	{
		if(damageInfo.damageType == DamageType.BombPuzzle) {
			damageInfo.damage = 1f;
		}
		else if (damageInfo.damageType == DamageType.ChemicalXProjectile)
		{
			damageInfo.damage *= chemicalXDamageScale;
		}

		base.React(damageInfo);
	}
}

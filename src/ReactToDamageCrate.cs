/*
 * Crate reaction to damage: every hit goes straight to Health.TakeDamage.
 */
using UnityEngine;

public class ReactToDamageCrate: ReactToDamage
{
	public ReactToDamageCrate()
	{
		
	}

	protected override void Awake ()
	{
		base.Awake ();
	}

	public override void React (DamageInfo damageInfo)
	{
		health.TakeDamage(damageInfo);
	}
}

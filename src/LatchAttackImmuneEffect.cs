/*
 * Records only its actor and adds no behaviour, so it lasts only as long as the base timers allow.
 */
using UnityEngine;

public class LatchAttackImmuneEffect : StatusEffect {
	public LatchAttackImmuneEffect()
	{
	}

	public override void InitStatusEffect(Actor actor)
	{
	    this.actor = actor;
	}

	public override void OnRemoved(out float extraTime){
	    extraTime = 0;
	}

    public override void NotifyLastTurn()
    {
    }
}

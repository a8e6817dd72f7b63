/*
 * Makes the actor flash with flashColor, using its FlashOnHit component and the set on and off
 * times, from initialisation until removal, with no extra removal time.
 */
using UnityEngine;

public class SuperSpeedFlashEffect : StatusEffect
{
    private FlashOnHit flash;
    public float flashOnTime = 0.1f;
    public float flashOffTime = 0.1f;
    public Color flashColor;

    public override void InitStatusEffect(Actor actor)
    {
        this.actor = actor;

        flash = actor.GetComponent<FlashOnHit>();

        flash.StartFlashInfinite(flashOnTime, flashOffTime, flashColor);
    }

    public override void OnRemoved(out float extraTime)
    {
        flash.StopFlash();
        extraTime = 0.0f;
    }

    public override void NotifyLastTurn()
    {
       
    }
}

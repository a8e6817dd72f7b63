/*
 * Heals each girl in the game controller's list once when she is within healRadius of the actor,
 * and shows a ground ring sized to that radius. InitStatusEffect spawns the ring, parented to the
 * actor, and empties the healed set. Update then checks every girl each frame, so a girl who
 * enters the radius later is still healed, but only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroupHugEffect : StatusEffect {
	public float healRadius;
	public float healAmount;
	private List<PPGirl> healedGirls = new List<PPGirl>();

    public GroupHugEffect()
    {
    }

	public override void InitStatusEffect (Actor actor){
		this.actor = actor;

		//Spawn AOE Ground Effect
		GameObject groundEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/GroupHug_groundEffect");
		float prefabSize = 65f; //Make sure this size matches the SIZE of the prefab.
		groundEffect.transform.parent = actor.transform;
		groundEffect.transform.position = actor.transform.position;
		// Scale is radius over prefab size, so healRadius 130 gives scale 2 and the 65-unit ring
		// covers 130 units.
		groundEffect.transform.localScale = new Vector3(healRadius/prefabSize, healRadius/prefabSize, healRadius/prefabSize);
		groundEffect.GetComponent<TransformOrientationReactor>().ForceOrientationChange(ScreenOrientationManager.instance.curOrientation);

		healedGirls.Clear();
	}

	void Update () {
        foreach (PPGirl ppGirl in GameController.instance.ppGirls)
        {
            // The healed list stops repeat heals, and the distance test is inclusive.
            if (!healedGirls.Contains(ppGirl) && Vector3.Distance(actor.transform.position, ppGirl.transform.position) <= healRadius)
            {
                healedGirls.Add(ppGirl);
                ppGirl.health.Heal(healAmount);
                GameObject obj = ObjectPool.GetObjectFromResource("Prefabs/FX/HealHeartEffect");
                obj.transform.parent = ppGirl.transform;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
            }
        }
	}

    public override void OnRemoved(out float extraTime)
    {
        extraTime = 0;
    }

    public override void NotifyLastTurn()
    {
    }
}

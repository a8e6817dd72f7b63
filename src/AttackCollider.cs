using UnityEngine;
/** 
 * Contains information for an AttackCollider. Each AttackCombo can contain one or more
 * AttackColliders. 
 */
[System.Serializable]
public class AttackCollider
{
	public Vector3 position;
	/// <summary>
	/// Seconds after the attack frame before this collider becomes active, with duration in seconds
	/// after that.
	/// </summary>
	public float delay = 0;
	public float radius = 10;
	public float duration = .1f;
	
	
	/// <summary>
	/// Copies all four fields; AttackCollider holds only value types, so this is a full independent
	/// copy.
	/// </summary>
	public AttackCollider Clone()
	{
		AttackCollider clone = new AttackCollider();
		clone.position = position;
		clone.radius = radius;
		clone.delay = delay;
		clone.duration = duration;
		
		return clone;
	}
}

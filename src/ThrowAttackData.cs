using UnityEngine;

/// <summary>
/// Numbers of an enemy thrown by a counter. Loaded from Resources/Data/ThrowAttackData.
/// </summary>
public class ThrowAttackData : ScriptableObject
{
	[Tooltip("Damage a thrown enemy takes when its flight ends, and each enemy it strikes")]
	public float damageOnThrow;

	[Tooltip("Seconds a flight stops when the thrown enemy strikes another")]
	public float thrownActionPauseDuration;
}

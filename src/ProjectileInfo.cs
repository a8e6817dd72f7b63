using UnityEngine;

/// <summary>
/// Settings a projectile is fired with. Attack behaviors keep one in the inspector and hand the
/// same object to every shot, setting direction just before each.
/// </summary>
[System.Serializable]
public class ProjectileInfo
{
	public float damage;
	public DamageType damageType;
	public float speed;
	public Vector2 direction;

	/// <summary>
	/// Flight distance in Action mode, in world units.
	/// </summary>
	public float range_Action;

	/// <summary>
	/// Flight distance in Puzzle mode, in grid tiles.
	/// </summary>
	public int range_Puzzle;

	/// <summary>
	/// The actor that fired the shot, when the firer sets it.
	/// </summary>
	[HideInInspector]
	public Actor firer;
}

/*
 * Abstract base for damage reactions. Subclasses implement React using the Health and Actor that
 * Awake takes from the same GameObject, plus an optional deflect target set in the inspector or at
 * runtime.
 */
using UnityEngine;

public abstract class ReactToDamage : MonoBehaviour
{
	protected Health health;
	protected Actor actor;
	[SerializeField][Tooltip("If this is set, the deflect target can take damage instead of this object.")]
	protected Health deflectTarget;

	[SerializeField]
	protected HealthBar healthBar;

	protected string[] hurtSoundEffects;
	
	public abstract void React(DamageInfo damageInfo);
	
	/// <summary>
	/// Subclasses that override Awake must call base.Awake, or health and actor stay null.
	/// </summary>
	protected virtual void Awake()
	{
		health = GetComponent<Health>();
		actor = GetComponent<Actor>();
	}

	public void SetDeflectTarget (Health deflectTarget) {
		this.deflectTarget = deflectTarget;
	}

	public void RemoveDeflectTarget () {
		deflectTarget = null;
	}

	public Health DeflectTarget {
		get {
			return deflectTarget;
		}
	}
}

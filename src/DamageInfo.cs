/*
 * Describes a single hit as a serializable value that is passed to damage receivers. It carries
 * the damage amount, the knockback, the screen-shake settings, the attacker and a damage type.
 * Each of the three constructors assigns every field. Any value a constructor does not take as a
 * parameter is set to zero or to DamageType.None.
 */
using UnityEngine;

[System.Serializable]
public struct DamageInfo
{
    public float damage;
    public Vector2 knockbackDistance;
    /// <summary>
    /// Callers in this program fill this with Mathf.Sign of a pushback value, so it is -1 or 1, and
    /// a pushback of zero gives 1.
    /// </summary>
    public int knockbackDirection;
    public float knockbackSpeed;
    public float shakePositionDuration;
    public float shakePositionStrength;
    public int shakePositionVibrato;
    public GameObject attacker;
    public DamageType damageType;

    /// <summary>
    /// A struct constructor must assign every field, so the knockback and shake values are zeroed
    /// here.
    /// </summary>
    public DamageInfo(float damage, GameObject attacker = null, DamageType damageType = DamageType.None)
    {
        this.damage = damage;
        this.attacker = attacker;
        knockbackDistance = Vector2.zero;
        knockbackDirection = 0;
        knockbackSpeed = 0;
        shakePositionDuration = 0;
        shakePositionStrength = 0;
        shakePositionVibrato = 0;
        this.damageType = damageType;
    }

    public DamageInfo(float damage, Vector2 knockback, int knockbackDirection, float knockbackSpeed, GameObject attacker = null, DamageType damageType = DamageType.None)
    {
        this.damage = damage;
        this.attacker = attacker;
        knockbackDistance = knockback;
        this.knockbackDirection = knockbackDirection;
        this.knockbackSpeed = knockbackSpeed;
        shakePositionDuration = 0;
        shakePositionStrength = 0;
        shakePositionVibrato = 0;
        this.damageType = damageType;
    }

    /// <summary>
    /// This overload takes no damage type and always stores None, so callers that need a type
    /// assign damageType afterwards, as HitColliderSCA does for super combo hits.
    /// </summary>
    public DamageInfo(float damage, Vector2 knockback, int knockbackDirection, float knockbackSpeed, float shakePositionDuration, float shakePositionStrength, int shakePositionVibrato, GameObject attacker = null)
    {
        this.damage = damage;
        this.attacker = attacker;
        knockbackDistance = knockback;
        this.knockbackDirection = knockbackDirection;
        this.knockbackSpeed = knockbackSpeed;
        this.shakePositionDuration = shakePositionDuration;
        this.shakePositionStrength = shakePositionStrength;
        this.shakePositionVibrato = shakePositionVibrato;
        damageType = DamageType.None;
    }
}

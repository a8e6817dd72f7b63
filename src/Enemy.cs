/*
 * Declares three void callback signatures; only the damage one passes a DamageInfo.
 */
using UnityEngine;

public delegate void OnDamageTaken(DamageInfo damageInfo);
public delegate void OnDeath();
public delegate void OnHealthChanged();

/// <summary>
/// The kinds of StatusEffect an actor can carry; StatusEffectsManager.InstantiateEffect loads one
/// prefab per kind, and a prefab's StatusEffect names its kind in effectType.
/// </summary>
public enum StatusEffectType
{
	SuperSpeed,
	SuperSpeedAux,
	SuperSpeedFlash,
	OnFireMortar,
	TurtleFlip,
	Attitude,
	SuperComboAttack,
	GroupHug,
	YellowEnemyLatch,
	Frozen,
	FrozenImmunity,
	GreenSlow,
	FireFists,
	IceBreath,
	YellowImmunity,
}

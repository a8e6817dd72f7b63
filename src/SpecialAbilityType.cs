/// <summary>
/// The special abilities a girl can equip. Spice abilities (LaserEyes, SuperShield, GroupHug,
/// Attitude, ChemicalX, UnicornHorn) are AI behaviors used in Action mode; sugar abilities
/// (SuperSpeed, Thunderclap, Organizer, Sing, SuperShieldSugar, GroupHugSugar, DeathBall) are
/// states of her puzzle state machine. None is an empty slot.
/// </summary>
public enum SpecialAbilityType
{
	None,
	LaserEyes,
	SuperSpeed,
	SuperShield,
	SuperShieldSugar,
	GroupHug,
	GroupHugSugar,
	Organizer,
	Attitude,
	ChemicalX,
	DeathBall,
	Sing,
	UnicornHorn,
	Thunderclap,
}

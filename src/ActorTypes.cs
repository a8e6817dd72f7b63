/*
 * Declares shared enums and one result struct for actors: behaviour states, characters,
 * collectibles, damage sources, enemy colors and types, perks and spawn kinds. Each enum member
 * takes its declaration order as its integer value, starting at zero.
 */
using System.Collections.Generic;

/// <summary>
/// default(AIBehaviorType) is Idle, the zero member, because None has value 31, so an unset field
/// reads as Idle rather than None.
/// </summary>
public enum AIBehaviorType
{
    Idle,
    Move,
    Wander,
    MoveToTarget,
    Attack,
    ProjectileAttack,
    Hurt,
    Charge,
    Counter,
    Spawn,
    Faint,
    ManualAttack,
    ChargeAttack,
    SpecialAbility,
    FuseSpawn,
    LaserEyesSpecialAbility,
    LaserEyesSugarSpecial,
    SuperSpeedSpecialAbility,
    SuperShieldSpecialAbility,
    GroupHugSpecialAbility,
    OrganizerSpecialAbility,
    AttitudeSpecialAbility,
    ThrowAttack,
    Thrown,
    Dizzy,
    SmashdownAttack,
    SuperComboAttack,
    FlyUpDeath,
    Defend,
    Intro,
    Trapped,
    None,
    ThunderclapSpecialAbility,
    ExitStage,
    ChemicalXAttack,
    UnicornHornSpecialAttack,
    ChemicalXSpecialAbility,
    DeathBallAbility,
}

/// <summary>
/// A default instance has null enemies and directions lists, and copying the struct copies the list
/// references, so both copies share the same lists.
/// </summary>
public struct BumpCheckResult
{
    public List<Actor> enemies;
    public List<Point> directions;
    public GameGridObject lastTileObject;
}

public enum CharacterName
{
    Blossom,
    Bubbles,
    Buttercup,
}

public enum CollectibleType
{
    Pickle,
    Heart,
    Bomb,
    ChemicalX,
    Citizen,
    Crate,
    EN_Bear,
    EN_RollerBlade,
    EN_Stapler,
    Jello,
}

public enum DamageType
{
    None,
    Laser,
    Smashdown,
    SuperCombo,
    SuperComboFinalHit,
    BombPuzzle,
    BombAction,
    MatchDamage,
    MojoFistThrown,
    Thrown,
    ChemicalXProjectile,
    TapDamage,
}

/// <summary>
/// None has value 8, so a default EnemyColor is Orange rather than None.
/// </summary>
public enum EnemyColor
{
    Orange,
    Purple,
    Yellow,
    Green,
    White,
    Black,
    Blue,
    Bomb,
    None,
}

public enum EnemyType
{
    Black,
    BlueBig,
    BlueFreezeGuy,
    GreenGooeySplitter,
    Purple,
    PurpleBig,
    PurpleSpikeyShield,
    Orange,
    OrangeBig,
    OrangeTurtleHelmet,
    White,
    Yellow,
    YellowSinger,
    MojoFist,
    MojoMech,
    MojoPiecePurple,
    MojoPieceYellow,
    MojoPieceOrange,
    BigBuddy,
    MojoMissile,
}

public enum PerkType
{
    None,
    Swift,
    PickleDoubler,
    FreezeImmunity,
    YellowImmunity,
    SpikeImmunity,
    ShakeItOff,
    BowlBlocker,
    FireFists,
    IceBreath,
    Grumpy,
    OrangeObliterator,
    PurplePounder,
    Boing,
    DoubleTrouble,
    Refresher,
    Magnetizer,
}

/// <summary>
/// Unity stores serialized enum fields as integers, so reordering or inserting members changes what
/// existing data maps to.
/// </summary>
[System.Serializable]
public enum SpawnType
{
    Enemy,
    Collectible,
    Portal,
}

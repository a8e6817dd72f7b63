/*
 * String keys for puzzle state machine states. They are passed to ChangeState and compared by
 * value with activeStateName. They are static fields rather than constants, so assigning one
 * changes the key for every user.
 */
using UnityEngine;

public static class PPGirlAIStateNames
{
	public static string NULL = "null";
	public static string IDLE = "idle";
	public static string ATTACKING = "attacking";
	public static string CHASING = "chasing";
	public static string MOVING = "moving";
	public static string MOVING_LOOP = "movingLoop";
	public static string WAITING = "waiting";
	public static string CHARGE = "charge";
	public static string MATRIX_ATTACK = "matrixAttack";
	public static string THROWN = "thrown";
	public static string THROWN_LOOP = "thrownLoop";
	public static string CAUGHT = "caught";
	public static string CHECK_MATCH = "checkMatch";
	public static string MATCH = "match";
	public static string MATCH_BEAM = "matchBeam";
	public static string BUMP = "bump";
	public static string ALERT = "alert";
	public static string SPAWN = "spawn";
	public static string SPAWN_IN = "spawnIn";
	public static string HURT = "hurt";
	public static string FAINT = "faint";
	/// <summary>
	/// The death ball states also compare against the literal "detonate", which matches this value.
	/// </summary>
	public static string DETONATE = "detonate";
	public static string BREAKOPEN = "breakOpen";
	/// <summary>
	/// Lookups use the string value, which differs from the field name.
	/// </summary>
	public static string MATCH_DAMAGED = "matchedDamage";
	public static string DIZZY = "dizzy";
}

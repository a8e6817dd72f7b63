using UnityEngine;

/// <summary>
/// Serializable, so Unity stores these puzzle-mode attack settings with the owning asset.
/// </summary>
[System.Serializable]
public struct BigBuddyIdlePuzzleData
{
    // attack on each nth puzzle turn (0 == disable attack when puzzling)
    public int attackTurnCooldown;


    // threshold value when spawning an attacking enemy (depend the remaining enemy in scene)
    public BigBuddyActor.ChargeAttackThresholdData[] spawnAttackEnemyThreshold;
}

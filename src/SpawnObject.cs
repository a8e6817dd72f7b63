using System;
using UnityEngine;

/// <summary>
/// One thing a stage spawns: an enemy of a type or a collectible, at a grid cell (x column, y row).
/// </summary>
[Serializable]
public class SpawnObject
{
    public SpawnType spawnType;
    public Vector2 location;
    public EnemyType type;
    public CollectibleType collectible;
    /// <summary>
    /// How many are spawned; those that do not fit on location take the nearest free cells.
    /// </summary>
    public int count = 1;

    public SpawnObject()
    {
    }

    public SpawnObject(EnemyType type, Vector2 location, int count)
    {
        this.spawnType = SpawnType.Enemy;
        this.type = type;
        this.location = location;
        this.count = count;
    }

    public SpawnObject(CollectibleType collectible, Vector2 location)
    {
        this.spawnType = SpawnType.Collectible;
        this.collectible = collectible;
        this.location = location;
    }
}

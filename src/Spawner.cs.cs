using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Spawner : ScriptableObject
{
    [SerializeField]
    public int numOfEnemiesToAttackPuzzle = 2;
    [SerializeField]
    public int numOfEnemiesToAttackAction = 6;
    [SerializeField]
    public int turnNumber = 0;
    [SerializeField]
    public int gridX = 0;
    [SerializeField]
    public int gridY = 0;
    [SerializeField]
    public int targetDensityTurns = 0;
    [SerializeField]
    public int targetDensityTurnsPerSecond = 60;
    [SerializeField]
    public int spawnsRandomIndex = 0;
    [SerializeField]
    public int spawnsRandomActionIndex = 0;
    [SerializeField]
    public int lastGridX = 0;
    [SerializeField]
    public int lastGridY = 0;

    [SerializeField]
    public int editSpawnerType = 0;

    [SerializeField]
    public bool overrideNumOfEnemiesToAttackPuzzle = false;
    [SerializeField]
    public bool overrideNumOfEnemiesToAttackAction = false;
    [SerializeField]
    public bool overrideNumOfMinEnemiesNextTurnAction = false;
    [SerializeField]
    public int numOfMinEnemiesNextTurnAction = 0;
    [SerializeField]
    public bool overrideNumOfMaxEnemiesPuzzleToAction = false;
    [SerializeField]
    public int maxNumOfEnemiesPuzzleToAction = 0;
    [SerializeField]
    public bool overrideNumOfMaxGiantsFused = false;
    [SerializeField]
    public int maxNumOfGiantsFused = 0;
    
    [SerializeField]
    public SpawnPattern spawnPatternAsset;
    [SerializeField]
	public int currentPatternIndex = 0;
    [SerializeField]
    public Vector2 blossomStartPos;
    [SerializeField]
    public Vector2 bubblesStartPos;
    [SerializeField]
    public Vector2 buttercupStartPos;
    [SerializeField]
    public List<Vector2> invalidSpots = new List<Vector2>();
    [SerializeField]
    public List<Spawn> spawns = new List<Spawn>();
    [SerializeField]
    public List<Spawn> spawnsAction = new List<Spawn>();
    [SerializeField]
    public List<Spawn> spawnsRandom = new List<Spawn>();
    [SerializeField]
    public List<Spawn> spawnsRandomAction = new List<Spawn>();

    /// <summary>
    /// Unity ScriptableObjects are normally created through ScriptableObject.CreateInstance rather
    /// than with new.
    /// </summary>
    public Spawner ()
    {

    }

    /// <summary>
    /// Scans spawn.objects in list order and returns true at the first object whose location equals
    /// loc; if the list is empty or nothing matches, it returns false.
    /// </summary>
    public bool ContainsEnemyAt(Spawn spawn, Vector2 loc){
        foreach (SpawnObject obj in spawn.objects) {
            // Both components use exact float equality, so an object at (2,3) matches loc (2,3)
            // but not (2,3.0001); only identical values count as the same spot.
            if(obj.location.x == loc.x && obj.location.y == loc.y)
                return true;
        }

        return false;
    }
}

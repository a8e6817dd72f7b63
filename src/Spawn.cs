using System;
using System.Collections.Generic;

/// <summary>
/// What a stage spawns on one turn: its objects, plus one pattern picked at random from each of
/// its groups.
/// </summary>
[Serializable]
public class Spawn
{
    public List<SpawnObject> objects = new List<SpawnObject>();
    public List<SpawnGroup> groups = new List<SpawnGroup>();
}

/// <summary>
/// Patterns to choose one from, named by guid; the objects themselves are in the Spawner's
/// SpawnPattern asset.
/// </summary>
[Serializable]
public class SpawnGroup
{
    public List<SpawnPatternList> spawnPatterns = new List<SpawnPatternList>();
}

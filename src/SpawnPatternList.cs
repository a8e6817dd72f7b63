using System;
using System.Collections.Generic;

/// <summary>
/// A named arrangement of objects spawned together. Spawn groups refer to it by guid.
/// </summary>
[Serializable]
public class SpawnPatternList
{
    public string guid;
    public List<SpawnObject> objects = new List<SpawnObject>();
}

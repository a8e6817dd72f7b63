using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An asset holding the spawn patterns a Spawner's groups pick from.
/// </summary>
public class SpawnPattern : ScriptableObject
{
    public List<SpawnPatternList> patterns = new List<SpawnPatternList>();
}

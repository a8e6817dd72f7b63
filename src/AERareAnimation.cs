using UnityEngine;

/// <summary>
/// A character's rare idle clips; no prefab here holds one. The game only finds it and switches it
/// off and on: a super speed effect silences it while it runs.
/// </summary>
public class AERareAnimation : MonoBehaviour
{
}

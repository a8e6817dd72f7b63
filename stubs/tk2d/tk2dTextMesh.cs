// Stand-in for the 2D Toolkit plugin: tk2dTextMesh, named by the game (as an alias) but given no settings by it.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour { }

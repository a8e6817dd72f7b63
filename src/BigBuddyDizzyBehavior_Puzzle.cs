/*
 * MonoBehaviour whose Start and Update are empty, so attaching it changes nothing.
 */
using UnityEngine;

public class BigBuddyDizzyBehavior_Puzzle: MonoBehaviour {

	void Start() {}
	void Update() {}
}

/*
 * Zeroes its own world rotation once at start, so it does not follow its parent's rotation.
 */
using UnityEngine;
public class ElectricBox2DCollider : MonoBehaviour {

	void Start () {
		transform.eulerAngles = Vector3.zero;
	}
	
	void Update () {
	}
}

using UnityEngine;

/// <summary>
/// Keeps this object turned the way the linked transform is turned, so a sprite in the world stays
/// upright on the screen as the camera holder turns with the device.
/// </summary>
public class TransformLink : MonoBehaviour
{
	public Transform linkTo;

	void LateUpdate()
	{
		if(linkTo != null)
		{
			transform.rotation = linkTo.rotation;
		}
	}
}

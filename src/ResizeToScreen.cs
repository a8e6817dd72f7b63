using UnityEngine;

/// <summary>
/// Scales this object to the target camera's screen: its scale is the screen's size in pixels
/// times the width and height factors. Screens of 16:9 or so use the 16_9 factors, unless those are
/// 0. SetXDirection mirrors it, so a backdrop's streaks run the way a heroine faces.
/// </summary>
public class ResizeToScreen : MonoBehaviour
{
	public Camera targetCamera;

	public float widthFactor;
	public float heightFactor;
	public float widthFactor16_9;
	public float heightFactor16_9;

	/// <summary>
	/// Long side over short side above which a screen counts as 16:9 rather than 4:3.
	/// </summary>
	private const float wideScreenAspect = 1.5f;

	private int xDirection = 1;

	public void SetXDirection(int direction)
	{
		xDirection = direction;
	}

	void LateUpdate()
	{
		float width = targetCamera.pixelWidth;
		float height = targetCamera.pixelHeight;
		bool wideScreen = Mathf.Max(width, height) / Mathf.Min(width, height) > wideScreenAspect;

		float xFactor = wideScreen && widthFactor16_9 != 0f ? widthFactor16_9 : widthFactor;
		float yFactor = wideScreen && heightFactor16_9 != 0f ? heightFactor16_9 : heightFactor;

		transform.localScale = new Vector3(width * xFactor * xDirection, height * yFactor, transform.localScale.z);
	}
}

using UnityEngine;

/// <summary>
/// Debug drawing helpers beyond Debug.DrawLine; seen only in the editor's scene view.
/// </summary>
public static class DebugExtension
{
	/// <summary>
	/// Draws a circle of the given radius around position, in the plane facing up, as 36 line
	/// segments shown for duration seconds.
	/// </summary>
	public static void DebugCircle(Vector3 position, Vector3 up, Color color, float radius = 1.0f, float duration = 0, bool depthTest = true)
	{
		Vector3 normal = up.normalized;
		// Any vector not parallel to the normal gives a first radius lying in the circle's plane.
		Vector3 side = Vector3.Cross(normal, (Mathf.Abs(normal.x) < 0.9f) ? Vector3.right : Vector3.up).normalized * radius;

		int segments = 36;
		Vector3 lastPoint = position + side;
		for (int i = 1; i <= segments; i++)
		{
			Vector3 nextPoint = position + Quaternion.AngleAxis(360f * i / segments, normal) * side;
			Debug.DrawLine(lastPoint, nextPoint, color, duration, depthTest);
			lastPoint = nextPoint;
		}
	}
}

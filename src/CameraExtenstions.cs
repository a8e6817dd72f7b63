/*
 * Maps a world point seen by this camera to the world point under the same screen position in
 * another camera.
 */
using UnityEngine;

public static class CameraExtenstions
{
	public static Vector3 WorldToOtherCameraWorldPoint(this Camera camera, Camera otherCamera, Vector3 worldPosition)
	{
		Vector3 screenPoint = camera.WorldToScreenPoint(worldPosition);
		Vector3 otherCameraWorldPosition = otherCamera.ScreenToWorldPoint(screenPoint);
		return otherCameraWorldPosition;
	}

}

using UnityEngine;

/// <summary>
/// What SwipeManager reports for one swipe: its direction on the screen and in the world, its
/// length, and the heroine it started on, if any.
/// </summary>
public class SwipeResult
{
	/// <summary>
	/// Normalized direction of the swipe on the screen (x right, y up).
	/// </summary>
	public Vector3 direction;

	/// <summary>
	/// Normalized direction of the swipe on the game's plane, as the camera shows it.
	/// </summary>
	public Vector3 worldDirection;

	/// <summary>
	/// Length of the swipe in pixels of the 1024x768 screen the game is made for.
	/// </summary>
	public float magnitude;

	public bool startedOnPPGirl;

	/// <summary>
	/// The heroine under the finger where the swipe started; null when it started elsewhere.
	/// </summary>
	public PPGirl ppGirl;
}

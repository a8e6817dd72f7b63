using UnityEngine;

/// <summary>
/// Reads the player's pointer the way the game runs on a device: the touches when there are any,
/// else the mouse. Button 0 is the first finger (or the left mouse button) and button 1 the second
/// finger (or the right mouse button). Positions are in screen pixels.
/// </summary>
public class InputHelper : MonoBehaviour
{
	public enum Button
	{
		Left = 0,
		Right = 1,
	}

	public static InputHelper instance;

	/// <summary>
	/// The short side of the screen the game's art is made for (1024x768). Pixel distances are
	/// measured against it.
	/// </summary>
	private const float referenceScreenSize = 768f;

	#region Unity Functions

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	#endregion

	#region Buttons

	/// <summary>
	/// True on the frame the button goes down. While the game is paused the pause menu takes the
	/// taps, so game input reads nothing unless ignoreWhenPaused is false.
	/// </summary>
	public static bool GetButtonDown(int button = 0, bool ignoreWhenPaused = true)
	{
		if(ignoreWhenPaused && IsPaused())
		{
			return false;
		}

		if(Input.touchCount > 0)
		{
			return Input.touchCount > button && Input.GetTouch(button).phase == TouchPhase.Began;
		}

		return Input.GetMouseButtonDown(button);
	}

	public static bool GetButtonDown(Button button, bool ignoreWhenPaused = true)
	{
		return GetButtonDown((int)button, ignoreWhenPaused);
	}

	/// <summary>
	/// True on the frame the button is released; a touch cancelled by the system counts as
	/// released.
	/// </summary>
	public static bool GetButtonUp(int button = 0, bool ignoreWhenPaused = true)
	{
		if(ignoreWhenPaused && IsPaused())
		{
			return false;
		}

		if(Input.touchCount > 0)
		{
			if(Input.touchCount <= button)
			{
				return false;
			}

			TouchPhase phase = Input.GetTouch(button).phase;
			return phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
		}

		return Input.GetMouseButtonUp(button);
	}

	public static bool GetButtonUp(Button button, bool ignoreWhenPaused = true)
	{
		return GetButtonUp((int)button, ignoreWhenPaused);
	}

	#endregion

	#region Positions

	/// <summary>
	/// The screen position of the given finger, or of the mouse when that finger is not down.
	/// </summary>
	public static Vector3 GetPosition(int index = 0)
	{
		if(Input.touchCount > index)
		{
			return Input.GetTouch(index).position;
		}

		return Input.mousePosition;
	}

	/// <summary>
	/// How many screen pixels this device has for one pixel of the 1024x768 screen the game is made
	/// for, so finger distances mean the same on every screen. 2 on a 2048x1536 screen.
	/// </summary>
	public static float GetInputScale()
	{
		return Mathf.Min(Screen.width, Screen.height) / referenceScreenSize;
	}

	/// <summary>
	/// The point of the game's plane (world z = 0) drawn under the given screen position, as the
	/// main camera sees it.
	/// </summary>
	public Vector3 ScreenToWorldPoint(Vector3 screenPosition)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPosition);
		float distance = -ray.origin.z / ray.direction.z;
		Vector3 worldPoint = ray.GetPoint(distance);
		worldPoint.z = 0f;
		return worldPoint;
	}

	#endregion

	private static bool IsPaused()
	{
		return Pause.instance != null && Pause.instance.isPaused;
	}
}

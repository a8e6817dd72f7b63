using UnityEngine;

/// <summary>
/// The on-screen stick of the joystick control mode: a press sets its centre and dragging the
/// finger away from it pushes the stick. Off when the game settings do not use the joystick.
/// </summary>
public class Joystick : MonoBehaviour
{
	public static Joystick instance;

	[Tooltip("Pixels of the 1024x768 screen the stick must be pushed before it counts as moving")]
	public float deadZone;

	private bool held;
	private Vector3 centre;
	private Vector3 offset;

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

	void Update()
	{
		if(!GameSettings.instance.joystickMode)
		{
			held = false;
			return;
		}

		if(InputHelper.GetButtonDown(0))
		{
			held = true;
			centre = InputHelper.GetPosition(0);
		}

		if(held)
		{
			offset = InputHelper.GetPosition(0) - centre;
		}

		if(InputHelper.GetButtonUp(0))
		{
			held = false;
		}
	}

	#endregion

	/// <summary>
	/// True while the stick is held pushed past its dead zone.
	/// </summary>
	public bool IsMoving()
	{
		return held && offset.magnitude > deadZone * InputHelper.GetInputScale();
	}
}

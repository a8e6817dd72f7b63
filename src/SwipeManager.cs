using UnityEngine;

/// <summary>
/// Watches the first finger from press to release and reports a swipe to SwipeOccurred when it
/// travelled at least minSwipeDistance; a shorter press is a tap and reports nothing. The swipe is
/// reported on the frame of the release, during Update.
/// </summary>
public class SwipeManager : MonoBehaviour
{
	public static SwipeManager instance;

	public event System.Action<SwipeResult> SwipeOccurred;

	[Tooltip("Shortest finger travel, in pixels of the 1024x768 screen, that counts as a swipe")]
	public float minSwipeDistance;

	private bool tracking;
	private Vector3 startPosition;
	private PPGirl startGirl;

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
		if(InputHelper.GetButtonDown(0) && tk2dUIManager.Instance.PressedUIItem == null)
		{
			tracking = true;
			startPosition = InputHelper.GetPosition(0);
			startGirl = PPGirlSelector.GirlAtScreenPosition(startPosition);
		}

		if(tracking && InputHelper.GetButtonUp(0))
		{
			tracking = false;

			Vector3 endPosition = InputHelper.GetPosition(0);
			if(IsSwipe(startPosition, endPosition))
			{
				ReportSwipe(endPosition);
			}
		}
	}

	#endregion

	/// <summary>
	/// Whether a finger that went from one screen position to the other has swiped rather than
	/// tapped.
	/// </summary>
	public bool IsSwipe(Vector3 fromScreenPosition, Vector3 toScreenPosition)
	{
		return Vector3.Distance(fromScreenPosition, toScreenPosition) >= minSwipeDistance * InputHelper.GetInputScale();
	}

	private void ReportSwipe(Vector3 endPosition)
	{
		Vector3 screenDelta = endPosition - startPosition;
		screenDelta.z = 0f;

		SwipeResult result = new SwipeResult();
		result.direction = screenDelta.normalized;
		result.worldDirection = (InputHelper.instance.ScreenToWorldPoint(endPosition) - InputHelper.instance.ScreenToWorldPoint(startPosition)).normalized;
		result.magnitude = screenDelta.magnitude / InputHelper.GetInputScale();
		result.startedOnPPGirl = startGirl != null;
		result.ppGirl = startGirl;

		if(SwipeOccurred != null)
		{
			SwipeOccurred(result);
		}
	}
}

using UnityEngine;

/// <summary>
/// Now and then, every minDelay to maxDelay seconds, plays a rare clip on the animation controller
/// beside it while it is showing its idle clip, then goes back to the idle clip. Disabling the
/// component stops the rare clips.
/// </summary>
public class AERareAnimation : MonoBehaviour
{
	public AEController animationController;
	public string idleClipName;
	public string rareClipName;
	public float minDelay;
	public float maxDelay;

	private float nextPlayTime;

	void OnEnable()
	{
		nextPlayTime = Time.time + Random.Range(minDelay, maxDelay);
	}

	void Update()
	{
		if (Time.time < nextPlayTime)
		{
			return;
		}

		nextPlayTime = Time.time + Random.Range(minDelay, maxDelay);

		// Only an idling controller is interrupted, so no other clip is cut short.
		if (animationController.currentClip != null && animationController.currentClip.name == idleClipName)
		{
			animationController.Play(rareClipName, true);
			animationController.AddToQueue(idleClipName);
		}
	}
}

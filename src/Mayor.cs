/*
 * Switches the mayor's animator between mood clips. Each Play method starts a mood's enable clip
 * and queues its loop, and each Disable method plays that mood's disable clip and queues idle.
 * Update plays the rare idle sequence through to its end.
 */
using UnityEngine;

public class Mayor : MonoBehaviour {
	public AEControllerTk2d mayorAnimator;
	
	public void PlaySad()
	{
		mayorAnimator.Play("sad_enable", true);
		mayorAnimator.AddToQueue("sad_loop");
	}
	public void PlayExcited()
	{
		mayorAnimator.Play("excited_enable", true);
		mayorAnimator.AddToQueue("excited_loop");
	}
	public void PlayClap()
	{
		mayorAnimator.Play("clap_enable", true);
		mayorAnimator.AddToQueue("clap_loop");
	}
	public void DisableSad()
	{
		mayorAnimator.Play("sad_disable", true);
		mayorAnimator.AddToQueue("idle");
	}
	public void DisableExcited()
	{
		mayorAnimator.Play("excited_disable", true);
		mayorAnimator.AddToQueue("idle");
	}
	public void DisableClap()
	{
		mayorAnimator.Play("clap_disable", true);
		mayorAnimator.AddToQueue("idle");
	}
	void Update()
	{
		// After the enable clip's frame passes lastFrame minus one, the loop starts. Once the loop
		// is current, it is swapped for the disable clip, with idle queued after it.
		if (mayorAnimator.currentClip.name.Equals("idle_rare_enable") && mayorAnimator.animatorTk2d.currentFrame > mayorAnimator.currentClip.animation.lastFrame - 1)
		{
			mayorAnimator.Play("idle_rare_loop");
		}
		if (mayorAnimator.currentClip.name.Equals("idle_rare_loop"))
		{
			mayorAnimator.Play("idle_rare_disable");
			mayorAnimator.AddToQueue("idle");
		}
	}
}

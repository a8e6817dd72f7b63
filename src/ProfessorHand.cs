/*
 * Drives an animated pointing hand used as an on-screen hint. Each Point or Play method places it
 * through its tk2dCameraAnchor, turns it, activates it and starts an animator state. PlayOutro
 * sets the Outro flag and hides the hand a second later. The Setup and Position methods only
 * change pose and anchor and never activate the hand, so they work together with a Play or Point
 * call. Scale, rotation and anchor persist between calls, and only some methods reset them.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ProfessorHand : MonoBehaviour {

	public Animator animator;
	public Transform trailRendererTrans;

	/// <summary>
	/// A pending DelayDeActivate is cancelled first, or an outro started just before would hide the
	/// hand about a second after it reappears. Outro is cleared so a value left true by PlayOutro
	/// does not carry over.
	/// </summary>
	public void PlaySwipeIntro() {
		StopCoroutine("DelayDeActivate");
		gameObject.SetActive(true);

		animator.SetBool("Outro", false);
		animator.Play("gui_professorhand_swipe_intro");
	}

	/// <summary>
	/// Anchors the hand to the upper centre, turned 90 degrees and offset 25 px right and 188 px
	/// down. The scale is left as an earlier call set it.
	/// </summary>
	public void PointToComboMeter() {
		gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(25f, -188f);
		StopCoroutine("DelayDeActivate");
		gameObject.SetActive(true);
		animator.SetBool("Outro", false);
		animator.Play("gui_professorhand_point_loop");
	}

	public void PointToComboMeterPuzzle() {
		gameObject.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.UpperCenter;
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(-50f, -145f);
		StopCoroutine("DelayDeActivate");
		gameObject.SetActive(true);
		animator.SetBool("Outro", false);
		animator.Play("gui_professorhand_point_loop");
	}

	public void PointToAbilityBarAction() {
		gameObject.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.UpperRight;
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(-80f, -160f);
		StopCoroutine("DelayDeActivate");
		gameObject.SetActive(true);
		animator.SetBool("Outro", false);
		animator.Play("gui_professorhand_point_loop");
	}

	/// <summary>
	/// The only Point method that also shrinks the hand to 0.7. Just SwipeLeftSetup and
	/// SwipeRightSetup set the scale back to full size.
	/// </summary>
	public void PointToAbilityBarPuzzle() {
		gameObject.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
		gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.UpperRight;
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(-60f, -130f);
		StopCoroutine("DelayDeActivate");
		gameObject.SetActive(true);
		animator.SetBool("Outro", false);
		animator.Play("gui_professorhand_point_loop");
	}

	/// <summary>
	/// StartCoroutine cannot run on an inactive GameObject, so an already hidden hand returns
	/// before the delay is started.
	/// </summary>
	public void PlayOutro() {

		//check if professorhand is already gone

		if(!gameObject.activeInHierarchy)		
			return;

		//play outro
		animator.SetBool("Outro", true);

		//deactivate
		StopCoroutine("DelayDeActivate");
		// Starting the coroutine by its string name is what lets the other methods cancel it with
		// StopCoroutine by name.
		StartCoroutine("DelayDeActivate");
	}

	/// <summary>
	/// The one-second wait gives the outro time to play. Outro is cleared before hiding so the next
	/// activation starts clean.
	/// </summary>
	IEnumerator DelayDeActivate () {
		yield return new WaitForSeconds(1f);
		animator.SetBool("Outro", false);
		gameObject.SetActive(false);
	}

	public void SwipeUpPuzzleModeSetup() {
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
		gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 1f);

		// Only the two portrait orientations are handled here and in SwipeRightPuzzleModeSetup. In
		// any other orientation the offset and rotation from earlier calls stay.
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait) {
			gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(60f, 10f);
			gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
		}
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) {
			gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(-60f, 10f);
			gameObject.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
		}
	}

	public void SwipeRightPuzzleModeSetup() {
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
		gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 1f);

		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait) {
			gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(0f, 0f);
		}
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) {
			gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
			gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(0f, 20f);
		}
	}

	/// <summary>
	/// Mirrors the hand and its trail with a negative x scale, and in LandscapeRight also turns the
	/// hand 180 degrees about y.
	/// </summary>
	public void SwipeLeftSetup() {
		gameObject.transform.localScale = new Vector3(-1f, 1f, 1f);
		trailRendererTrans.localScale = new Vector3(-1f, 1f, 1f);

		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft)
			gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight)
			gameObject.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
	}

	/// <summary>
	/// Undoes SwipeLeftSetup's mirroring and any 0.7 scale, but leaves the rotation as it was.
	/// </summary>
	public void SwipeRightSetup() {
		gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		trailRendererTrans.localScale = new Vector3(1f, 1f, 1f);
	}

	public void PositionCenterSwipe() {
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(0f, -150f);
	}

	public void PlayTapSuperCombo() {
		StopCoroutine("DelayDeActivate");
		gameObject.SetActive(true);
		gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.LowerRight;
		gameObject.GetComponent<tk2dCameraAnchor>().AnchorOffsetPixels = new Vector2(-100f, 160f);

		animator.SetBool("Outro", false);
		animator.Play("gui_professorhand_combotap_loop");
	}
}

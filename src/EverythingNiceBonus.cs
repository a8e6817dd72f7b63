/*
 * Shows a bonus score over a game-world object on the UI camera, then flies it to a target and
 * reports the score to the bar. Initialize must run first: it fills the text, starts following
 * parentTransform and can hide the object for a delay. LateUpdate re-projects the followed
 * position every frame until AnimationFinished stops following and tweens toward the target.
 * ExitTweenComplete then hides the text, raises the finished flag and passes the score to the bar.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class EverythingNiceBonus : MonoBehaviour {

    private EverythingNiceBar enBar;
    private TextMeshPro[] textMeshes;
    private int scoreToAdd;
    private Transform target;
    private bool trackingTarget;
    private Transform tweenToTarget;
    private Vector3 tweenTargetOffset;
    private bool finishedAllAction;
    public float tweenSpeed = 500;
    private Vector3 uiCamWorldPoint = new Vector3();

    public void Initialize( EverythingNiceBar enBar, int scoreToDisplay, float animationDelay, Transform parentTransform, Transform tweenToTarget, Vector3 tweenTargetOffset = new Vector3() ) {
		this.enBar = enBar;
		// Child text meshes are looked up once and reused by later Initialize calls.
		if( textMeshes == null ) {
			textMeshes = GetComponentsInChildren<TextMeshPro>();
		}
		foreach( var t in textMeshes ) {
			t.text = scoreToDisplay.ToString();
		}
		scoreToAdd = scoreToDisplay;
		target = parentTransform;
		trackingTarget = true;
		// Placing it at once means the first visible frame already sits over the target.
		TrackTarget();
        this.tweenToTarget = tweenToTarget;
        this.tweenTargetOffset = tweenTargetOffset;

		if( animationDelay > 0 ) {
			// Start Hidden
			gameObject.SetActive( false );
            TimerManager.StartTimer( animationDelay, () => {
				gameObject.SetActive( true );
			});
		}
    }

    private void AnimationFinished() {
        trackingTarget = false;
        // Subtracting the first child's local position offsets the root so the child ends near the
        // target point; the move runs at tweenSpeed units per second and eases in.
        transform.DOMove( tweenToTarget.position + tweenTargetOffset - transform.GetChild( 0 ).localPosition, tweenSpeed ).SetSpeedBased().SetEase( Ease.InCubic ).OnComplete( ExitTweenComplete );
    }

    private void ExitTweenComplete() {
        foreach( var t in textMeshes ) {
            t.gameObject.SetActive( false );
        }
        finishedAllAction = true;
        enBar.UpdateBonusTotalText(scoreToAdd);
    }

	private void TrackTarget() {
        // When the target is missing, inactive or at an invalid position, tracking is skipped and
        // the last position stays.
        if( target != null && target.gameObject.activeInHierarchy && trackingTarget ) {
            if( !GameController.IsValidTargetingPosition( target.position ) ) {
                return;
            }
            uiCamWorldPoint = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint( GameUI.instance.cameraUnity, target.position );
            // Z is flattened to 0 so the bonus sits on the UI plane.
            uiCamWorldPoint.z = 0;
            transform.position = uiCamWorldPoint;
        }
	}

	void LateUpdate() {
		TrackTarget();
	}

    /// <summary>
    /// Callers can poll this to learn when the exit tween has finished and the score has been
    /// passed to the bar.
    /// </summary>
    public bool FinishedAllAction {
        get {
            return finishedAllAction;
        }
    }
}

/*
 * Shows a flip bonus score over a game-world object, then flies it into the score counter and adds
 * the score there. Initialize fills the text, follows the parent through the UI camera, moves the
 * object to the UI layer and hides it until the delay timer shows it. AnimationFinished stops
 * following and tweens toward the counter. ExitTweenComplete adds the score, enlarges and fades
 * the text, then restores layer, colors and scales.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class FlipBonus : MonoBehaviour {

    private TextMeshPro[] textMeshes;
    private int scoreBonus;
    private Transform target;
    private bool trackingTarget;

    private Vector3 uiCamWorldPoint = new Vector3();

	public void Initialize( int scoreToAdd, float animationDelay, Transform parent ) {
        if( textMeshes == null ) {
            textMeshes = GetComponentsInChildren<TextMeshPro>();
        }
        foreach( var t in textMeshes ) {
            t.text = scoreToAdd.ToString();
        }
        scoreBonus = scoreToAdd;
		target = parent;
		trackingTarget = true;
		TrackTarget();
        GameObjectExtensions.SetLayerRecursively( gameObject, LayerMask.NameToLayer( "UI" ) );

		// Start Hidden
		gameObject.SetActive( false );
		TimerManager.StartTimer( animationDelay, () => {
			gameObject.SetActive( true );
		});
    }

    private void AnimationFinished() {
		trackingTarget = false;
        // The target is the counter's position shifted by a fixed offset, reached at 500 units per
        // second with an ease-in.
        transform.DOMove( ScoreCounter.instance.transform.position + new Vector3(50, -111.77f), 500).SetSpeedBased().SetEase( Ease.InCubic ).OnComplete( ExitTweenComplete );
    }

    private void ExitTweenComplete() {
        ScoreCounter.instance.AddToScore( scoreBonus, false );

        float time = 0.35f;
        float scale = 3f;
        // Indexes 0 and 1 require at least two child text meshes.
        textMeshes[0].transform.DOScale( Vector3.one * scale, time ).SetEase( Ease.OutQuad );
        textMeshes[1].transform.DOScale( Vector3.one * scale, time ).SetEase( Ease.OutQuad );
        // Only this fade's completion runs the reset to Default layer, white color and unit
        // scales, undoing what Initialize and this method changed.
        DOTween.ToAlpha( () => textMeshes[0].color, x => textMeshes[0].color = x, 0f, time ).SetEase(Ease.OutQuad).OnComplete( () => {
            GameObjectExtensions.SetLayerRecursively( gameObject, LayerMask.NameToLayer( "Default" ) );
            textMeshes[0].color = Color.white;
            textMeshes[1].color = Color.white;
            transform.localScale = Vector3.one;
            textMeshes[0].transform.localScale = Vector3.one;
            textMeshes[1].transform.localScale = Vector3.one;
        });
        DOTween.ToAlpha( () => textMeshes[1].color, x => textMeshes[1].color = x, 0f, time ).SetEase(Ease.OutQuad);
    }

	private void TrackTarget() {
        if( target != null && target.gameObject.activeInHierarchy && trackingTarget ) {
            // An invalid position skips the update and keeps the last placement.
            if( !GameController.IsValidTargetingPosition( target.position ) ) {
                return;
            }
			uiCamWorldPoint = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint( GameUI.instance.cameraUnity, target.position );
			uiCamWorldPoint.z = 0;
            transform.position = uiCamWorldPoint;
		}
	}

	void LateUpdate() {
		TrackTarget();
	}
}

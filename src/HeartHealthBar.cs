/*
 * Shows one character's health as a heart whose clipped fill height animates to the health ratio,
 * with the number as text. Start finds that character's Health when none is set, subscribes to its
 * changes and draws once.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using TextMesh = tk2dTextMesh;
using TMPro;

public class HeartHealthBar : MonoBehaviour {
    public CharacterName selectedCharacter;
    public tk2dClippedSprite heartFill;
    public TextMeshPro textMesh;

    protected Health ppgHealth;
    protected IEnumerator fillCoroutine;

    protected virtual void Start() {
        if( ppgHealth == null ) {
            // If several entries match, the last one wins.
            foreach( var ppg in GameController.instance.ppGirls ) {
                if( ppg.characterName == selectedCharacter ) {
                    ppgHealth = ppg.health;
                }
            }
        }
        ppgHealth.onHealthChanged += HandleOnHealthChanged;
        HandleOnHealthChanged();
    }

    protected virtual void HandleOnHealthChanged() {
        if( fillCoroutine != null ) {
            StopCoroutine( fillCoroutine );
        }
        // E.g. 3 of 5 health targets a fill of 0.6; any running fill animation is stopped first.
        fillCoroutine = AnimateFillTo( (float) ppgHealth.CurrentHealth / (float) ppgHealth.MaxHealth );
        StartCoroutine( fillCoroutine );
        textMesh.text = ppgHealth.CurrentHealth.ToString();
    }

    protected IEnumerator AnimateFillTo( float targetFill ) {
        float fill = heartFill.ClipRect.height;
        // Speed-based at 1 unit per second, so going from 1 to 0.6 takes 0.4 s; the loop copies
        // the tweened value into the clip rect each frame until it equals the target.
        Tweener fillTween = DOTween.To( x => fill = x, heartFill.ClipRect.height, targetFill, 1f ).SetSpeedBased();
        while( fill != targetFill ) {
            heartFill.ClipRect = new Rect( 0, 0, 1f, fill );
            yield return null;
        }
    }
}

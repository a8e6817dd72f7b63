/*
 * A heart health display above a character that appears when health changes and hides again later.
 * Start runs the base setup, makes every part transparent and hooks super-combo start and finish
 * events, which hide and show the heart parts; OnDestroy unhooks them. A change while not fully
 * opaque starts a fade-in and a timer that fades to transparent after visibleDuration. Both fades
 * share fadeCoroutine, so the fade-out replaces any fade still running.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;

public class HeartHealthBarOverhead : HeartHealthBar {
    public tk2dSprite heartBackingSprite;
    public TextMeshPro xTextMesh;
    
    private IEnumerator fadeCoroutine;
    private IEnumerator waitCoroutine;

    [Range( 0, 1 )]
    public float targetFadeInAlpha = 1;
    public float fadeInTime = 0.5f;
    public float fadeOutTime = 3f;
    public float visibleDuration = 6;

    protected override void Start() {
        base.Start();
        // Applied after base.Start, so the display begins hidden.
        Color newColor = new Color( 1, 1, 1, 0 );
        heartBackingSprite.color = newColor;
        xTextMesh.color = newColor;
        heartFill.color = newColor;
        textMesh.color = newColor;
        GameController.instance.StartedSuperCombo += StartedSuperCombo;
        GameController.instance.FinishedSuperCombo += FinishedSuperCombo;
    }

    private void OnDestroy() {
        if( GameController.instance != null ) {
            GameController.instance.StartedSuperCombo -= StartedSuperCombo;
            GameController.instance.FinishedSuperCombo -= FinishedSuperCombo;
        }
    }

    private void StartedSuperCombo() {
        heartFill.gameObject.SetActive( false );
        heartBackingSprite.gameObject.SetActive( false );
        xTextMesh.transform.parent.gameObject.SetActive( false );
    }

    private void FinishedSuperCombo() {
        heartFill.gameObject.SetActive( true );
        heartBackingSprite.gameObject.SetActive( true );
        xTextMesh.transform.parent.gameObject.SetActive( true );
    }

    protected override void HandleOnHealthChanged() {
        // Visible means alpha exactly 1; while fully shown, new changes don't restart the timer,
        // so it fades visibleDuration seconds after the fade-in began, fadeInTime included.
        if( !IsVisible ) {
            if( fadeCoroutine != null ) {
                StopCoroutine( fadeCoroutine );
            }
            fadeCoroutine = FadeHealth( targetFadeInAlpha, fadeInTime );
            StartCoroutine( fadeCoroutine );

            if( waitCoroutine != null ) {
                StopCoroutine( waitCoroutine );
            }
            waitCoroutine = WaitToFadeOut( visibleDuration, 0, fadeOutTime );
            StartCoroutine( waitCoroutine );
        }
        base.HandleOnHealthChanged();
    }

    private IEnumerator FadeHealth( float targetAlpha, float fadeTime ) {
        // Until spawning has finished loading no fade runs and colors stay as they are.
        if( !SpawnerManager.instance.finishedLoading ) {
            yield break;
        }

        float currentTime = 0;
        float t = 0;

        // Fades start from heartFill's current color and all four parts copy it, so a fade
        // interrupted midway continues from where it stopped; e.g. fadeTime 0.5 after 0.25 s gives
        // t 0.5.
        Color startingColor = heartFill.color;
        Color endColor = startingColor;
        endColor.a = targetAlpha;

        while( t < 1 ) {
            currentTime += Time.deltaTime;
            currentTime = Mathf.Min( currentTime, fadeTime );
            t = currentTime / fadeTime;

            heartFill.color = Color.Lerp( startingColor, endColor, t );
            heartBackingSprite.color = heartFill.color;
            textMesh.color = heartFill.color;
            xTextMesh.color = heartFill.color;
            yield return null;
        }
    }

    private IEnumerator WaitToFadeOut( float waitTime, float targetAlpha, float fadeTime ) {
        yield return new WaitForSeconds( waitTime );
        if( fadeCoroutine != null ) {
            StopCoroutine( fadeCoroutine );
        }
        fadeCoroutine = FadeHealth( targetAlpha, fadeTime );
        StartCoroutine( fadeCoroutine );
    }

    private bool IsVisible {
        get {
            return heartFill.color.a == 1;
        }
    }
}

/*
 * Drives a sprite health bar that fades in when health changes, shows the health ratio as fill
 * width and fades out after ten idle seconds. Awake subscribes to the Health's change event and
 * records the full fill size; OnEnable resets the bar to hidden. Each change runs UpdatingHealth,
 * which fades in or sets alpha, resizes, raises the fill's sorting order for four seconds and
 * restarts the ten-second fade-out timer. The fade coroutine turns the MeshRenderer on when fading
 * in and off once fully faded out.
 */
using UnityEngine;
using System.Collections;

public class HealthBar : MonoBehaviour {
	public Health targetHealth;
	public tk2dBaseSprite barBorder;
	public tk2dSlicedSprite barFill;
	public float targetAlpha = 0.5725f;

	protected Vector2 maxDimensions;
	protected AEControllerTk2d animationController;
	protected bool fadedIn;
	protected IEnumerator sortingOrderCoroutine;

    MeshRenderer renderer;

	protected virtual void Awake () {
		targetHealth.onHealthChanged += UpdateHealthBar;
		// The fill's starting dimensions count as the full-health size.
		maxDimensions = barFill.dimensions;
		animationController = targetHealth.GetComponentInChildren<AEControllerTk2d>();
		// The added reactor fades this bar out when device orientation changes.
		gameObject.AddComponent<HealthBarOrientationReactor>().healthBar = this;
        renderer = GetComponent<MeshRenderer>();
    }

    protected virtual void OnEnable () {
		fadedIn = false;
		// One above the character animator's sorting order, so the fill draws over the character.
		barFill.SortingOrder = animationController.animator.sortingOrder + 1;
		barFill.color = new Color( barFill.color.r, barFill.color.g, barFill.color.b, 0 );
        if( renderer != null ) {
            renderer.enabled = false;
        }
        UpdateBarFill();
	}

	protected virtual void UpdateHealthBar () {
		// Coroutines can't start on an inactive object, so only the width is updated then.
		if (gameObject.activeInHierarchy) {
			StartCoroutine(UpdatingHealth());
		} else {
			UpdateBarFill();
		}
	}

	protected virtual void UpdateBarFill () {
		Vector2 dimensions = Vector2.one;
		// Width is the health ratio times full width, clamped between zero and the full width.
		dimensions.x = Mathf.Clamp( targetHealth.CurrentHealth / targetHealth.MaxHealth * maxDimensions.x, 0, maxDimensions.x );
		dimensions.y = maxDimensions.y;
		barFill.dimensions = dimensions;
	}

	protected virtual IEnumerator UpdatingHealth () {
		// Cancels a pending fade-out so it can't hide the bar mid-update; it is started by name,
		// so it must be stopped by name.
		StopCoroutine("DelayThenFadeOutBar");

		if (!fadedIn) {
			// When not yet shown, the resize waits for the 0.2 s fade-in to complete.
			yield return StartCoroutine(FadeHealthBar(true));
		} else {
			Color finalBarColor = barFill.color;
			finalBarColor.a = targetAlpha;
			barFill.color = finalBarColor;
		}

		UpdateBarFill();

		// Sometimes fill is cutoff (would diaplay above health bar boarder) sort fill to render first
		barFill.SortingOrder = 200;
		// Restarting the reset timer makes the raised order last four seconds after the latest
		// change.
		if (sortingOrderCoroutine != null) {
			StopCoroutine(sortingOrderCoroutine);
		}

		sortingOrderCoroutine = SortingOrderResetDelay();
		StartCoroutine(sortingOrderCoroutine);

		StartCoroutine("DelayThenFadeOutBar");
	}

    public virtual void FadeBar (bool fadeInOut, bool fadeOutBarAfterDelay = false) {
        StartCoroutine(FadeHealthBar(fadeInOut));
        if( fadeOutBarAfterDelay ) {
	        // Restarting gives a fresh ten-second delay before fading out.
	        StopCoroutine( "DelayThenFadeOutBar" );
	        StartCoroutine( "DelayThenFadeOutBar" );
        }
    }

    private IEnumerator FadeHealthBar (bool fadeInOut) {
		float currentLerp = 0;
		float lerpTime = fadeInOut ? 0.2f : 1.5f;
        float t = 0;
        float start = barFill.color.a;
        float end = fadeInOut ? targetAlpha : 0;
		// Set before the fade runs, so a change during a fade-out finds fadedIn false and fades in
		// again.
		fadedIn = fadeInOut;

        if( end > 0 && renderer != null ) {
            renderer.enabled = true;
        }

		// t rises from 0 to 1 over lerpTime; fading in from 0 to 0.5725, after 0.1 s t is 0.5 and
		// alpha about 0.286. The border fades between the fill's start and end alpha.
		while (t < 1) {
			currentLerp += Time.deltaTime;
			if (currentLerp > lerpTime) {
				currentLerp = lerpTime;
			}

			t = currentLerp / lerpTime;

			if (barBorder != null) {
				Color borderColor = barBorder.color;
				borderColor.a = Mathf.Lerp(start, end, t);
				barBorder.color = borderColor;
			}

			Color barColor = barFill.color;
			barColor.a = Mathf.Lerp(start, end, t);
			barFill.color = barColor;

			yield return null;
		}

		Color finalBarColor = barFill.color;
		finalBarColor.a = end;
		barFill.color = finalBarColor;

        if( end <= 0 && renderer != null ) {
            renderer.enabled = false;
        }
	}

    public void SetBarColor( Color newColor ) {
        // Keeping the current alpha means a color change never shows or hides the bar by itself.
        newColor.a = barFill.color.a;
        barFill.color = newColor;

        if( renderer != null && newColor.a > 0 ) {
            renderer.enabled = true;
        }
    }

	private IEnumerator DelayThenFadeOutBar () {
		yield return new WaitForSeconds(10f);
		// Running the fade inline instead of through StartCoroutine lets stopping this coroutine
		// by name also halt the fade.
		IEnumerator fade = FadeHealthBar(false);
		while (fade.MoveNext()) {
			yield return fade.Current;
		}
	}

	private IEnumerator SortingOrderResetDelay () {
		yield return new WaitForSeconds(4f);
		barFill.SortingOrder = animationController.animator.sortingOrder + 1;
	}
}

/*
 * Extends the health bar to show a separate interval that drops with health lost and rises with
 * health gained, refilled per game mode. Its own handler adds each health change to
 * currentHealthInterval before the base handler redraws. The fill width is the interval over
 * healthIntervalMax, and onEmptied fires once on reaching zero until ResetInterval rearms it.
 * alwaysInvisible keeps the fill transparent and skips every fade.
 */
using UnityEngine;
using System.Collections;

public class HealthBarInterval : HealthBar {
    // Can be set in Unity
    [SerializeField]
    private float healthIntervalMax;
    [SerializeField]
    private float healthIntervalMaxAction;

    public bool alwaysInvisible;

	public event System.Action onEmptied;

	public float currentHealthInterval;

	private float previousHealth;
	private bool alreadyEmptied;

	private GameMode setGameMode;
    private float curMaxHealthInterval;

    protected override void Awake () {
		// Subscribed before base.Awake adds UpdateHealthBar, so delegates run in this order and
		// the redraw sees the updated interval.
		targetHealth.onHealthChanged += UpdateHealthBarInterval;
		base.Awake();
		currentHealthInterval = healthIntervalMax;
		previousHealth = targetHealth.CurrentHealth;
		alreadyEmptied = false;
	}

    protected override void OnEnable () {
        base.OnEnable();
        if( alwaysInvisible ) {
            barFill.color = new Color(barFill.color.r, barFill.color.g, barFill.color.b, 0);
        }
    }

    private void UpdateHealthBarInterval () {
        // E.g. health falling from 80 to 70 gives -10, so an interval of 40 becomes 30.
        float healthDifference = targetHealth.CurrentHealth - previousHealth;
		currentHealthInterval += healthDifference;
		previousHealth = targetHealth.CurrentHealth;
	}

	protected override void UpdateHealthBar () {
        if( alwaysInvisible ) {
            barFill.color = new Color( barFill.color.r, barFill.color.g, barFill.color.b, 0 );
            UpdateBarFill();
        }
        else {
            base.UpdateHealthBar();            
        }
    }

	protected override void UpdateBarFill () {
		Vector2 dimensions = Vector2.one;
        // Full width means healthIntervalMax, even in Action mode. The clamp's upper bound is
        // the full width.
        dimensions.x = Mathf.Clamp(currentHealthInterval / healthIntervalMax * maxDimensions.x, 0, maxDimensions.x);
		dimensions.y = maxDimensions.y;
		barFill.dimensions = dimensions;

		// With healthIntervalMax 50 and interval 30 the width is 60% of full; at zero or below it
		// clamps to 0 and onEmptied runs once.
		if (dimensions.x <= 0 && onEmptied != null && !alreadyEmptied) {
			alreadyEmptied = true;
			onEmptied();
		}
	}

	protected override IEnumerator UpdatingHealth () {
        if( alwaysInvisible ) {
            yield break;
        }
        yield return StartCoroutine( base.UpdatingHealth() );
    }

    public override void FadeBar(bool fadeInOut, bool fadeOutBarAfterDelay) {
        if( alwaysInvisible ) {
            barFill.color = new Color( barFill.color.r, barFill.color.g, barFill.color.b, 0 );
        } else {
            base.FadeBar(fadeInOut, fadeOutBarAfterDelay);
        }
    }

	public void ResetInterval (GameMode gameMode) {
		setGameMode = gameMode;
		// Puzzle starts at healthIntervalMax, every other mode at healthIntervalMaxAction.
		currentHealthInterval = gameMode == GameMode.Puzzle ? healthIntervalMax : healthIntervalMaxAction;
		curMaxHealthInterval = MaxHealthInterval;
		alreadyEmptied = false;
	}

	public float CurrentHealthInterval {
		get {
			return currentHealthInterval;
		}
	}

    public float MaxHealthInterval {
        get {
            // Action reports healthIntervalMaxAction and any other mode healthIntervalMax, also
            // storing it in curMaxHealthInterval.
            if( setGameMode == GameMode.Action ) {
                curMaxHealthInterval = healthIntervalMaxAction;
            }
            else {
                curMaxHealthInterval = healthIntervalMax;
            }
            return curMaxHealthInterval;
        }
    }
}

/*
 * Drives a segmented health bar: it slides the bar between on-screen and off-screen local
 * positions, plays the open and close animator states, and recolors or grays tk2d notch sprites to
 * match healthInterval. Start subscribes to game-mode changes and damage events. Each damage event
 * restarts the one UpdateHealthNotches coroutine held in updateHealthCoroutine, and thrown-fist
 * damage also plays a scale and cap-shake sequence. Showing with animateOpen holds the open
 * animation until the slide-in ends, and only then refills the notches.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class MojoHealthBar : MonoBehaviour
{
	public Animator animator;

	public Health mojoHealth;

	public HealthBarInterval healthInterval;

	public Transform topCap;

	public Transform botCap;

	public string grayedOutSprite;

	public string greenNotchSprite;

	public string yellowNotchSprite;

	public string redNotchSprite;

	public List<tk2dBaseSprite> notches = new List<tk2dBaseSprite>();

	public float introFillDuration = 0.5f;

	public string openAnimationState = "MojoHealthBarOpen";

	public string closeAnimationState = "MojoHealthBarOpenBackwards";

	private bool onScreen;

	private Vector3 onScreenLocalPos = new Vector3(33f, -103f, 10.125f);

	private Vector3 offScreenLocalPos = new Vector3(-33f, -103f, 10.125f);

	private Vector3 onScreenLocalPosLandscape = new Vector3(33f, -103f, 10.125f);

	private Vector3 offScreenLocalPosLandscape = new Vector3(-33f, -103f, 10.125f);

	private Vector3 capShakeStrength = new Vector3(0f, 0f, 23f);

	private Vector3 barScaleDrop = new Vector3(0.9f, 0.9f, 0.9f);

	private Vector3 originalBarScale = new Vector3(0.8f, 0.8f, 0.8f);

	private Sequence damageTakenSequence;

	private IEnumerator updateHealthCoroutine;

	/// <summary>
	/// Notches lost to damage that have not been shown yet. It returns to zero only when a pass
	/// gets through its coloring loop, so counts from passes stopped before that point add up into
	/// the next pass.
	/// </summary>
	private int numOfNotchesToChange;

	private IEnumerator Start()
	{
		GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
		mojoHealth.onDamageTaken += HandleonDamageTaken;
		// With speed zero the animator holds still until AnimateDelay sets it to 1.2.
		animator.speed = 0f;
		yield return new WaitForSeconds(0.01f);
	}

	private void OnDisable()
	{
		if (GameModeManager.instance != null)
		{
			GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
		}
		if (mojoHealth != null)
		{
			mojoHealth.onDamageTaken -= HandleonDamageTaken;
		}
	}

	private void OnDestroy()
	{
		if (GameModeManager.instance != null)
		{
			GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
		}
		if (mojoHealth != null)
		{
			mojoHealth.onDamageTaken -= HandleonDamageTaken;
		}
	}

	/// <summary>
	/// Action uses the landscape positions and Puzzle the portrait ones. Any other mode leaves the
	/// bar where it is.
	/// </summary>
	private void HandleGameModeChanged(GameMode gameMode)
	{
		if (gameMode == GameMode.Action)
		{
			if (onScreen)
			{
				base.transform.DOLocalMove(onScreenLocalPosLandscape, 0.5f);
			}
			else
			{
				base.transform.DOLocalMove(offScreenLocalPosLandscape, 0.5f);
			}
		}
		else if (gameMode == GameMode.Puzzle)
		{
			if (onScreen)
			{
				base.transform.DOLocalMove(onScreenLocalPos, 0.5f);
			}
			else
			{
				base.transform.DOLocalMove(offScreenLocalPos, 0.5f);
			}
		}
	}

	public void ShowBarOnScreen(bool show, bool animateOpen = false)
	{
		if (show)
		{
			onScreen = true;
			// With animateOpen the open state is parked on its first frame and the refill waits
			// for AnimateDelay after the slide. Otherwise the notches refill at once while the bar
			// slides in.
			if (animateOpen)
			{
				animator.Play(openAnimationState, -1, 0f);
				animator.speed = 0f;
			}
			else
			{
				// Only one notch pass runs at a time, because every start of a pass first stops
				// the previous one.
				if (updateHealthCoroutine != null)
				{
					StopCoroutine(updateHealthCoroutine);
				}
				updateHealthCoroutine = UpdateHealthNotches(false, 0f);
				StartCoroutine(updateHealthCoroutine);
			}
			Vector3 pos = ((GameModeManager.instance.gameMode == GameMode.Puzzle) ? onScreenLocalPos : onScreenLocalPosLandscape);
			base.transform.DOLocalMove(pos, 1f).SetEase(Ease.OutBack).OnComplete(delegate
			{
				AnimateDelay(animateOpen);
			});
		}
		else
		{
			onScreen = false;
			Vector3 pos2 = ((GameModeManager.instance.gameMode == GameMode.Puzzle) ? offScreenLocalPos : offScreenLocalPosLandscape);
			base.transform.DOLocalMove(pos2, 1f).SetEase(Ease.InBack);
		}
	}

	public void SetOffScreen()
	{
		Vector3 pos = ((GameModeManager.instance.gameMode == GameMode.Puzzle) ? offScreenLocalPos : offScreenLocalPosLandscape);
		base.transform.localPosition = pos;
	}

	public void HideBarAnimateBackward()
	{
		StopDamageTweens();
		animator.Play(closeAnimationState, -1, 0f);
		// The slide-out starts 0.534s after the close state begins.
		TimerManager.StartTimer(0.534f, delegate
		{
			ShowBarOnScreen(false);
		});
	}

	private void AnimateDelay(bool animateOpen)
	{
		if (animateOpen)
		{
			animator.speed = 1.2f;
			animator.Play(openAnimationState, -1, 0f);
			// The refill starts 0.533s after the open state restarts at speed 1.2.
			TimerManager.StartTimer(0.533f, delegate
			{
				if (updateHealthCoroutine != null)
				{
					StopCoroutine(updateHealthCoroutine);
				}
				updateHealthCoroutine = UpdateHealthNotches(false, 0f);
				StartCoroutine(updateHealthCoroutine);
			});
		}
	}

	private void HandleonDamageTaken(DamageInfo damageInfo)
	{
		StopDamageTweens();
		// The bar scales to 0.9 over 0.1s, then bounces back to 0.8 over 0.9s. From 0.432s into
		// the sequence both caps shake about z for 1s, then snap back to zero rotation.
		if (damageInfo.damageType == DamageType.MojoFistThrown)
		{
			damageTakenSequence = DOTween.Sequence();
			damageTakenSequence.Append(base.transform.DOScale(barScaleDrop, 0.1f).SetEase(Ease.OutCubic));
			damageTakenSequence.Append(base.transform.DOScale(originalBarScale, 0.9f).SetEase(Ease.OutBounce));
			damageTakenSequence.Insert(0.432f, topCap.DOShakeRotation(1f, capShakeStrength, 100, 90f).OnComplete(delegate
			{
				topCap.localRotation = Quaternion.Euler(Vector3.zero);
			}));
			damageTakenSequence.Insert(0.432f, botCap.DOShakeRotation(1f, capShakeStrength, 100, 90f).OnComplete(delegate
			{
				botCap.localRotation = Quaternion.Euler(Vector3.zero);
			}));
		}
		if (updateHealthCoroutine != null)
		{
			StopCoroutine(updateHealthCoroutine);
		}
		updateHealthCoroutine = UpdateHealthNotches(true, damageInfo.damage);
		StartCoroutine(updateHealthCoroutine);
	}

	/// <summary>
	/// Turns damage into a notch count, then on a later frame sorts the notches by local y (highest
	/// first when emptyFromTop, lowest first otherwise), colors the tail of the list and grays the
	/// head. Example: 20 notches, max 100, damage 10 and current 60 give 2 notches to change, 12
	/// active and 8 disabled. Notches 6 to 19 are colored, then notches 0 to 7 are grayed.
	/// </summary>
	private IEnumerator UpdateHealthNotches(bool emptyFromTop, float damageTaken)
	{
		numOfNotchesToChange += Mathf.RoundToInt((float)notches.Count * damageTaken / healthInterval.MaxHealthInterval);
		yield return new WaitForEndOfFrame();
		if (!emptyFromTop)
		{
			notches.Sort(SortByY_BottomToTop);
		}
		else
		{
			notches.Sort(SortByY_TopToBottom);
		}
		int numOfActiveNotches = 0;
		int numOfDisabledNotches = 0;
		numOfActiveNotches = Mathf.RoundToInt((float)notches.Count * healthInterval.CurrentHealthInterval / healthInterval.MaxHealthInterval);
		numOfDisabledNotches = notches.Count - numOfActiveNotches;
		float healthPercent = healthInterval.CurrentHealthInterval / healthInterval.MaxHealthInterval;
		// Starting numOfNotchesToChange before the first disabled index also recolors the notches
		// just lost, so they take the new color before the loop below grays them.
		for (int i = Mathf.Max(0, numOfDisabledNotches - numOfNotchesToChange); i < notches.Count; i++)
		{
			// A ratio at or below 0.25 gives red, up to 0.8 gives yellow, and anything above gives
			// green.
			if (healthPercent <= 0.25f)
			{
				notches[i].SetSprite(redNotchSprite);
			}
			else if (healthPercent <= 0.8f)
			{
				notches[i].SetSprite(yellowNotchSprite);
			}
			else
			{
				notches[i].SetSprite(greenNotchSprite);
			}
			if (!emptyFromTop)
			{
				// Only a fill waits here: introFillDuration split over the notch count, so 0.5s
				// over 20 notches is 0.025s each.
				yield return new WaitForSeconds(introFillDuration / (float)notches.Count);
			}
		}
		numOfNotchesToChange = 0;
		// Grays the first numOfDisabledNotches notches in sorted order. It waits 0.1s after each
		// one that was not already gray, and grays none when the count is zero or less.
		foreach (tk2dBaseSprite notch in notches)
		{
			if (numOfDisabledNotches <= 0)
			{
				break;
			}
			numOfDisabledNotches--;
			if (notch.CurrentSprite.name != grayedOutSprite)
			{
				notch.SetSprite(grayedOutSprite);
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	private void StopDamageTweens()
	{
		// Caps and scale are reset directly, so a killed sequence does not leave the bar mid-shake
		// or mid-scale.
		damageTakenSequence.Kill();
		topCap.localRotation = Quaternion.Euler(Vector3.zero);
		botCap.localRotation = Quaternion.Euler(Vector3.zero);
		base.transform.localScale = originalBarScale;
	}

	/// <summary>
	/// Ascending local y, so the lowest notch comes first.
	/// </summary>
	private int SortByY_BottomToTop(tk2dBaseSprite a, tk2dBaseSprite b)
	{
		float aY = a.transform.localPosition.y;
		float bY = b.transform.localPosition.y;
		if (aY > bY)
		{
			return 1;
		}
		if (aY < bY)
		{
			return -1;
		}
		return 1;
	}

	/// <summary>
	/// Descending local y, so the highest notch comes first.
	/// </summary>
	private int SortByY_TopToBottom(tk2dBaseSprite a, tk2dBaseSprite b)
	{
		Vector3 pos = b.transform.localPosition;
		return pos.y.CompareTo(a.transform.localPosition.y);
	}

	public bool OnScreen
	{
		get
		{
			return onScreen;
		}
	}
}

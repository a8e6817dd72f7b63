using UnityEngine;
using DG.Tweening;

/// <summary>
/// A black sprite over the whole stage that dims it for counters, slow motion and special moves.
/// Fade tweens its alpha; a new fade replaces the one running.
/// </summary>
public class BlackOverlay : MonoBehaviour
{
	public static BlackOverlay instance;

	private tk2dBaseSprite overlaySprite;
	private Tweener fadeTween;

	#region Unity Functions

	void Awake()
	{
		instance = this;
		overlaySprite = GetComponent<tk2dBaseSprite>();
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	#endregion

	/// <summary>
	/// Fades the overlay to the alpha over duration seconds, starting after delay seconds.
	/// </summary>
	public void Fade(float alpha, float duration, Ease ease = Ease.Linear, float delay = 0f)
	{
		if(fadeTween != null)
		{
			fadeTween.Kill();
		}

		fadeTween = DOTween.ToAlpha(() => overlaySprite.color, x => overlaySprite.color = x, alpha, duration).SetEase(ease).SetDelay(delay);
	}
}

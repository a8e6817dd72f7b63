using UnityEngine;
using DG.Tweening;

/// <summary>
/// Speed lines streaking across the screen while a heroine is caught up in a counter or a throw.
/// They snap on and off, or fade when asked to.
/// </summary>
public class SpeedLines : MonoBehaviour
{
	public static SpeedLines instance;

	[Tooltip("The lines' art, active while they show")]
	public GameObject lines;

	[Tooltip("Seconds a fade in or out takes")]
	public float fadeDuration;

	private tk2dBaseSprite[] sprites;
	private float alpha;
	private Tweener fadeTween;

	#region Unity Functions

	void Awake()
	{
		instance = this;
		sprites = lines.GetComponentsInChildren<tk2dBaseSprite>(true);
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	#endregion

	public void ActivateSpeedLines(bool fade = false)
	{
		KillFade();
		lines.SetActive(true);

		if(fade)
		{
			SetAlpha(0f);
			fadeTween = DOTween.To(() => alpha, SetAlpha, 1f, fadeDuration);
		}
		else
		{
			SetAlpha(1f);
		}
	}

	public void DeactivateSpeedLines(bool fade = false)
	{
		KillFade();

		if(fade)
		{
			fadeTween = DOTween.To(() => alpha, SetAlpha, 0f, fadeDuration).OnComplete(() => { lines.SetActive(false); });
		}
		else
		{
			lines.SetActive(false);
		}
	}

	private void KillFade()
	{
		if(fadeTween != null)
		{
			fadeTween.Kill();
			fadeTween = null;
		}
	}

	private void SetAlpha(float value)
	{
		alpha = value;

		foreach(tk2dBaseSprite sprite in sprites)
		{
			Color color = sprite.color;
			color.a = value;
			sprite.color = color;
		}
	}
}

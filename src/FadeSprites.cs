using UnityEngine;
using DG.Tweening;

/// <summary>
/// Fades an effect's sprites in each time it is enabled and holds them until StartFadeOut. Once
/// faded out, FadeOutComplete fires (its listeners are then dropped) and the effect goes back to
/// the pool.
/// </summary>
public class FadeSprites : MonoBehaviour
{
	private enum FadeState
	{
		None,
		FadingIn,
		Holding,
		FadingOut,
	}

	public event System.Action FadeOutComplete;

	public float fadeInDuration;
	public float fadeOutDuration;

	private FadeState state;
	private tk2dBaseSprite[] sprites;
	private float[] spriteAlphas;
	private float fade;
	private Tweener fadeTween;

	public bool IsFadingIn
	{
		get { return state == FadeState.FadingIn; }
	}

	public bool IsHolding
	{
		get { return state == FadeState.Holding; }
	}

	public bool IsFadingOut
	{
		get { return state == FadeState.FadingOut; }
	}

	#region Unity Functions

	/// <summary>
	/// Each sprite keeps its own alpha as its full strength.
	/// </summary>
	void Awake()
	{
		sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		spriteAlphas = new float[sprites.Length];
		for(int i = 0; i < sprites.Length; i++)
		{
			spriteAlphas[i] = sprites[i].color.a;
		}
	}

	void OnEnable()
	{
		KillFade();
		state = FadeState.FadingIn;
		SetFade(0f);
		fadeTween = DOTween.To(() => fade, SetFade, 1f, fadeInDuration).OnComplete(() => { state = FadeState.Holding; });
	}

	void OnDisable()
	{
		KillFade();
		state = FadeState.None;
	}

	#endregion

	public void StartFadeOut()
	{
		KillFade();
		state = FadeState.FadingOut;
		fadeTween = DOTween.To(() => fade, SetFade, 0f, fadeOutDuration).OnComplete(FinishFadeOut);
	}

	private void FinishFadeOut()
	{
		fadeTween = null;
		state = FadeState.None;

		System.Action listeners = FadeOutComplete;
		FadeOutComplete = null;
		if(listeners != null)
		{
			listeners();
		}

		ObjectPool.PoolObject(gameObject);
	}

	private void KillFade()
	{
		if(fadeTween != null)
		{
			fadeTween.Kill();
			fadeTween = null;
		}
	}

	private void SetFade(float value)
	{
		fade = value;

		for(int i = 0; i < sprites.Length; i++)
		{
			Color color = sprites[i].color;
			color.a = spriteAlphas[i] * value;
			sprites[i].color = color;
		}
	}
}

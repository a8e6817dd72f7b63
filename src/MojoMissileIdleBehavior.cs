/*
 * Idle state for a dud missile enemy: it plays the Dud animation, retargets the selected girl
 * every update and shows a pooled tap effect at the missile. The effect is placed again whenever
 * the device orientation changes, and it goes back to the pool on exit or disable.
 */
using UnityEngine;
using System.Collections;

public class MojoMissileIdleBehavior : AIBehavior
{
	private GameObject tapEffect;

	protected override void EnterBehavior(params object[] parameters)
	{
		base.actor.animationController.Play("Dud", true);
		ScreenOrientationManager.instance.OrientationChanged += HandleOrientationChanged;
		CreateTapEffect();
	}

	private void HandleOrientationChanged(DeviceOrientation curOrientation)
	{
		StartCoroutine(SetTapEffectTransform());
	}

	private void CreateTapEffect()
	{
		// Other languages use the international prefab, whose sprite collection is refreshed for
		// the current language.
		if (Language.CurrentLanguage() == LanguageCode.EN)
		{
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectWorldFlippable", default(Vector3), true);
		}
		else
		{
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectWorldIntlFlippable", default(Vector3), true);
			tapEffect.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
		}
		tapEffect.GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
		StartCoroutine(SetTapEffectTransform());
	}

	private IEnumerator SetTapEffectTransform()
	{
		if (tapEffect != null && tapEffect.activeInHierarchy)
		{
			tapEffect.transform.position = base.actor.transform.position + new Vector3(0f, 0f, -36f);
			yield return new WaitForEndOfFrame();
			tapEffect.transform.localScale = Vector3.one * 0.8f;
			// Waiting one ActionSortManager period plus 0.01s comes before copying the missile's
			// sorting layer and its order plus one. The second wait fills the rest of 0.51s: a 0.1
			// period gives 0.11s, then 0.4s.
			float actionSortFrequency = 0f;
			if (ActionSortManager.instance != null)
			{
				actionSortFrequency = ActionSortManager.instance.frequency + 0.01f;
			}
			yield return new WaitForSeconds(actionSortFrequency);
			AEControllerTk2d tapAnimationController = tapEffect.GetComponent<AEControllerTk2d>();
			tapAnimationController.animator.sortingOrder = base.actor.animationController.animator.sortingOrder + 1;
			tapAnimationController.animator.sortingLayerName = base.actor.animationController.animator.sortingLayerName;
			yield return new WaitForSeconds(Mathf.Max(0f, 0.51f - actionSortFrequency));
			tapEffect.transform.localScale = Vector3.one * 0.8f;
		}
		yield return null;
	}

	private void OnDisable()
	{
		ObjectPool.PoolObject(tapEffect, false);
	}

	protected override void ExitBehavior()
	{
		ObjectPool.PoolObject(tapEffect, false);
		ScreenOrientationManager.instance.OrientationChanged -= HandleOrientationChanged;
	}

	/// <summary>
	/// Runs each update, so the target follows whichever girl is selected at the moment.
	/// </summary>
	protected override void UpdateBehavior()
	{
		((EnemyActor)base.actor).SetTarget(PPGirlSelector.CurrentlySelectedGirl.transform);
	}

	protected override void LateUpdateBehavior()
	{
	}
}

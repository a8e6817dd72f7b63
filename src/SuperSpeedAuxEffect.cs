/*
 * Dims a player character and blocks its selection while the effect lasts, tweening only the alpha
 * of the animator's tint colour. InitStatusEffect fades to dimColor's alpha over 1.77 s, and
 * DimCharacter and UnDimCharacter fade to that alpha or to zero over 0.2 s. OnRemoved re-enables
 * selection and fades to zero over 0.33 s, reporting the same 0.33 s as extraTime.
 */
using UnityEngine;
using DG.Tweening;

public class SuperSpeedAuxEffect : StatusEffect
{
	private AEAnimator animator;

	public Color dimColor = new Color(0f,0f,0f,0.6f);

	public override void InitStatusEffect(Actor actor)
	{
		this.actor = actor;

		//Disable player selection..
		actor.GetComponent<PPGirlSelector>().CanBeSelected = false;

		animator = actor.animationController.animator;
		DOTween.ToAlpha(()=> {return animator.tintColor;}, x=> {animator.tintColor = x;}, dimColor.a, 1.77f).SetEase(Ease.Linear);
	}

	public void DimCharacter()
	{
		DOTween.ToAlpha(()=> {return animator.tintColor;}, x=> {animator.tintColor = x;}, dimColor.a, 0.2f).SetEase(Ease.Linear);
	}
	
	public void UnDimCharacter()
	{
		DOTween.ToAlpha(()=> {return animator.tintColor;}, x=> {animator.tintColor = x;}, 0f, 0.2f).SetEase(Ease.Linear);
	}

	public override void OnRemoved(out float extraTime)
	{
		extraTime = 0.33f;

		//Resume player selection..
		actor.GetComponent<PPGirlSelector>().CanBeSelected = true;

		Color prevColor = actor.animationController.animator.tintColor;
		DOTween.ToAlpha(()=> {return animator.tintColor;}, x=> {animator.tintColor = x;}, 0f, 0.33f).SetEase(Ease.Linear);
    }

    public override void NotifyLastTurn()
    {

    }
}

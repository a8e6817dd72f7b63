/*
 * Holds a trapped actor on animation frame 8. While the state lasts, each damage event sets the
 * camera's Frost effect and tweens its Scale from 2.3 down to 0 over 0.75 s.
 */
using UnityEngine;
using Colorful;
using DG.Tweening;

public class TrappedBehavior : AIBehavior {

	#region Unity Methods
	protected override void Start(){
		base.Start(); 
	}
	#endregion

	#region Public Methods

	/// <summary>
	/// Execute this state's behavior
	/// </summary>
	protected override void EnterBehavior(params object[] parameters){
		actor.animationController.animator.GoToAndStop (8);
		actor.health.onDamageTaken += OnDamageTaken;
	}

	void OnDamageTaken(DamageInfo damageInfo)
	{
		var frostEffect = GameCamera.instance.GetComponent<Colorful.Frost> ();
		if (frostEffect != null)
		{
			frostEffect.Sharpness = 40;
			frostEffect.Darkness = 65;
			frostEffect.Scale = 2.3f;

			DOTween.To (delegate() {
				return frostEffect.Scale;
			},delegate(float x) {
				frostEffect.Scale = x;
			}, 0, 0.75f).SetEase (Ease.OutQuad);
		}
	}

	/// <summary>
	/// Cleanup this state
	/// </summary>
	protected override void ExitBehavior(){
		// Unsubscribing here pairs with the subscription in EnterBehavior, so entering again never
		// adds a second handler.
		actor.health.onDamageTaken -= OnDamageTaken;
	}

	/// <summary>
	/// Update this state
	/// </summary>
	protected override void UpdateBehavior(){
	}

	protected override void LateUpdateBehavior(){
	}
	#endregion
}

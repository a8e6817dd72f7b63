using UnityEngine;
using System.Collections;

/// <summary>
/// A heroine frozen by a freezer's aura: she is hidden inside an ice block (a FrozenPPGActor that
/// shows her frozen and cracks as it is hit) and can neither act nor be steered. Breaking the ice
/// (its health running out, a bomb, a match beam, a thunderclap) or the end of the effect frees
/// her, and she cannot be frozen again while the FrozenImmunity that follows lasts.
/// </summary>
public class FrozenEffect : StatusEffect
{
	/// <summary>
	/// The ice block prefab, with a FrozenPPGActor.
	/// </summary>
	public GameObject frozenPPGPrefab;

	private PPGirl ppGirl;
	private FrozenPPGActor iceBlock;

	/// <summary>
	/// Set once the break sequence has begun, so OnRemoved does not break the ice a second time.
	/// </summary>
	private bool removeEffectSequenceStarted;

	public override void InitStatusEffect(Actor actor)
	{
		this.actor = actor;
		ppGirl = (PPGirl)actor;
		removeEffectSequenceStarted = false;

		actor.StopPhysicsMove();
		actor.stateMachine.DisableAllBehavior();
		actor.stateMachine.SetAbleToChangeState(false);
		ppGirl.ppGirlController.allowInput = false;

		// The ice block draws her frozen, so her own sprite is hidden meanwhile.
		actor.animationController.gameObject.SetActive(false);

		GameObject iceObj = Instantiate(frozenPPGPrefab, actor.transform.position, Quaternion.identity);
		iceObj.transform.parent = actor.transform;
		iceBlock = iceObj.GetComponent<FrozenPPGActor>();
		iceBlock.SetTargetPPG(ppGirl);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_freeze", GFAudioManager.SFX_GROUP);
	}

	/// <summary>
	/// Breaks the ice, then removes the effect one second later.
	/// </summary>
	public void StartRemovingEffect()
	{
		if (removeEffectSequenceStarted)
		{
			return;
		}

		removeEffectSequenceStarted = true;
		StartCoroutine(RemoveEffectSequence());
	}

	private IEnumerator RemoveEffectSequence()
	{
		BreakIce();
		yield return new WaitForSeconds(1f);
		RemoveThisEffect();
	}

	/// <summary>
	/// The ice shatters where she stands and she shows again.
	/// </summary>
	private void BreakIce()
	{
		ObjectPool.GetObjectFromResource("Prefabs/FX/FrozenBreakEffect", actor.transform.position);

		if (iceBlock != null)
		{
			Destroy(iceBlock.gameObject);
			iceBlock = null;
		}

		actor.animationController.gameObject.SetActive(true);
	}

	public override void OnRemoved(out float extraTime)
	{
		extraTime = 0;

		if (!removeEffectSequenceStarted)
		{
			BreakIce();
		}

		actor.stateMachine.SetAbleToChangeState(true);
		ppGirl.ppGirlController.allowInput = true;

		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			actor.animationController.Play("idle_action");
			actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}
		else
		{
			actor.animationController.Play("idle_puzzle");
		}

		actor.AddStatusEffect(StatusEffectType.FrozenImmunity);
	}

	public override void NotifyLastTurn()
	{
	}
}

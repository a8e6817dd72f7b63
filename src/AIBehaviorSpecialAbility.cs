using UnityEngine;
using System.Collections;

/// <summary>
/// Base for the Action-mode special abilities. The ability button that started the ability is kept
/// so its overlay can show the cooldown; the cooldown is counted in seconds of Action mode only, so
/// it stands still while the stage is played in Puzzle mode.
/// </summary>
public abstract class AIBehaviorSpecialAbility : AIBehavior
{
	[HideInInspector] public SpecialAbilityButton abilityButton;

	private float cooldownDuration;
	private float cooldownTimer;
	private bool isOnCooldown;
	private IEnumerator cooldownCoroutine;

	#region Properties

	/// <summary>
	/// Cooldown length in seconds; the abilities set it from the player's adjusted value before
	/// StartCooldown.
	/// </summary>
	public float CooldownDuration
	{
		get { return cooldownDuration; }
		set { cooldownDuration = value; }
	}

	public bool IsOnCooldown
	{
		get { return isOnCooldown; }
	}

	#endregion

	#region Cooldown

	/// <summary>
	/// Covers the button with the full overlay and uncovers it as the seconds pass; a cooldown
	/// already running starts over.
	/// </summary>
	protected void StartCooldown()
	{
		if (cooldownCoroutine != null)
		{
			StopCoroutine(cooldownCoroutine);
		}

		isOnCooldown = true;
		cooldownTimer = 0;
		abilityButton.FillCooldownOverlay(0f, 0f);

		cooldownCoroutine = CooldownTimer();
		StartCoroutine(cooldownCoroutine);
	}

	private IEnumerator CooldownTimer()
	{
		while (cooldownTimer < cooldownDuration)
		{
			yield return null;

			if (GameModeManager.instance.gameMode == GameMode.Action)
			{
				cooldownTimer += Time.deltaTime;
				abilityButton.FillCooldownOverlay(Mathf.Min(cooldownTimer / cooldownDuration, 1f), 0f);
			}
		}

		abilityButton.FillCooldownOverlay(1f, 0f);
		isOnCooldown = false;
		cooldownCoroutine = null;
	}

	#endregion
}

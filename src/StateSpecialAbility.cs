using UnityEngine;

/// <summary>
/// Base for the Puzzle-mode special abilities, which are states of a girl's puzzle state machine.
/// The cooldown is counted in player turns: the button overlay starts full and uncovers one step a
/// turn until cooldownTurns have passed.
/// </summary>
public abstract class StateSpecialAbility : State
{
	/// <summary>
	/// The button the ability shares its activation with; it shows the cooldown.
	/// </summary>
	public SpecialAbilityButton button;

	public int cooldownTurns;

	/// <summary>
	/// Cooldown length in seconds, set alongside the turns by some abilities.
	/// </summary>
	public float cooldownDuration;

	public bool onCooldown;

	private int turnCounter;

	/// <summary>
	/// The first argument of an activation is always the ability button, so it is kept here even
	/// when the ability is refused because of its cooldown.
	/// </summary>
	public override void Enter(params object[] args)
	{
		if (args.Length > 0 && args[0] is SpecialAbilityButton)
		{
			button = (SpecialAbilityButton)args[0];
		}
	}

	protected void StartCooldown()
	{
		onCooldown = true;
		turnCounter = 0;
		button.FillCooldownOverlay(0f, 0f);

		// Removed before being added so the handler is never subscribed twice.
		TurnController.instance.onPlayerTurn -= HandleOnPlayerTurn;
		TurnController.instance.onPlayerTurn += HandleOnPlayerTurn;
	}

	private void HandleOnPlayerTurn()
	{
		turnCounter++;
		button.FillCooldownOverlay(Mathf.Min((float)turnCounter / cooldownTurns, 1f));

		if (turnCounter >= cooldownTurns)
		{
			onCooldown = false;
			TurnController.instance.onPlayerTurn -= HandleOnPlayerTurn;
		}
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A group of electric boxes with the live current between them. A heroine, or an enemy thrown
/// into it, is shocked; enemies walking in it are not. A hit on a box makes the current blink off;
/// destroying a box switches the whole group off for cooldownTime seconds of Action mode or
/// cooldownTurns player turns, whichever comes first, after which the boxes are whole again.
/// </summary>
public class ElectricBoxGroup : MonoBehaviour
{
	public enum BoxColor
	{
		Purple,
		Yellow,
		Orange,
	}

	public BoxColor color;

	/// <summary>
	/// The objects that draw the current; hidden while it is off.
	/// </summary>
	public List<GameObject> electricEffects = new List<GameObject>();

	public float blinkDuration;
	public float cooldownTime;
	public int cooldownTurns;

	/// <summary>
	/// Damage a heroine takes from a shock.
	/// </summary>
	public float shockDamage;

	private bool isOnCooldown;
	private int turnCounter;

	public bool IsOnCooldown
	{
		get { return isOnCooldown; }
	}

	#region Public Functions

	/// <summary>
	/// Something touched the current: heroines and thrown enemies are shocked while it is on.
	/// </summary>
	public void OnCollisionWithObj(GameObject obj)
	{
		if (isOnCooldown)
		{
			return;
		}

		Actor actor = obj.GetComponent<Actor>();
		if (actor == null || actor.isDead)
		{
			return;
		}

		ReactToDamage reactToDamage = obj.GetComponent<ReactToDamage>();
		if (actor is PPGirl)
		{
			reactToDamage.React(new DamageInfo(shockDamage, gameObject));
		}
		else if (actor is EnemyActor && actor.stateMachine.CurrentBehaviorType == AIBehaviorType.Thrown)
		{
			reactToDamage.React(new DamageInfo(actor.health.MaxHealth, gameObject));
		}
	}

	/// <summary>
	/// A box was hit: the current goes off for blinkDuration seconds.
	/// </summary>
	public void BlinkOff()
	{
		StopCoroutine("Blink");
		StartCoroutine("Blink");
	}

	/// <summary>
	/// A box was destroyed: the whole group is off until the cooldown ends.
	/// </summary>
	public void StartGroupCooldown()
	{
		isOnCooldown = true;
		SetElectricityVisible(false);

		StartCoroutine(GroupCooldown());
	}

	#endregion

	#region Private Functions

	IEnumerator Blink()
	{
		SetElectricityVisible(false);
		yield return new WaitForSeconds(blinkDuration);

		if (!isOnCooldown)
		{
			SetElectricityVisible(true);
		}
	}

	IEnumerator GroupCooldown()
	{
		float secondCounter = 0;
		turnCounter = 0;
		TurnController.instance.onPlayerTurn += HandleOnPlayerTurn;

		while (secondCounter < cooldownTime && turnCounter < cooldownTurns)
		{
			if (GameModeManager.instance.gameMode == GameMode.Action)
			{
				secondCounter += Time.deltaTime;
			}
			yield return null;
		}

		TurnController.instance.onPlayerTurn -= HandleOnPlayerTurn;

		foreach (ElectricBox box in GetComponentsInChildren<ElectricBox>())
		{
			box.health.Revive();
		}

		isOnCooldown = false;
		SetElectricityVisible(true);
	}

	void HandleOnPlayerTurn()
	{
		turnCounter++;
	}

	void SetElectricityVisible(bool visible)
	{
		foreach (GameObject effect in electricEffects)
		{
			effect.SetActive(visible);
		}
	}

	#endregion
}

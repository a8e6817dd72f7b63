using UnityEngine;

/// <summary>
/// The blue freezer's aura, a child object it turns on when it casts. While active it freezes the
/// heroines in reach: within the radius in Action mode, every frame, and within the radius in
/// tiles in Puzzle mode, on each enemy turn. It lasts duration seconds in Action mode or
/// durationTurns enemy turns in Puzzle mode, then hands the freezer back its idle.
/// </summary>
public class FreezeAura : MonoBehaviour
{
	public float duration;
	public int durationTurns;

	private EnemyBlueFreezerActor blueActor;
	private float radius;
	private int radiusPuzzle;

	private bool isActive;
	private float timeLeft;
	private int turnsLeft;

	public bool IsActive
	{
		get { return isActive; }
	}

	/// <summary>
	/// Starts the aura for its freezer, freezing whoever already stands in it.
	/// </summary>
	public void Init(EnemyBlueFreezerActor blueActor, float radius, int radiusPuzzle)
	{
		this.blueActor = blueActor;
		this.radius = radius;
		this.radiusPuzzle = radiusPuzzle;

		isActive = true;
		timeLeft = duration;
		turnsLeft = durationTurns;

		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
		TurnController.instance.onEnemyTurn += HandleOnEnemyTurn;

		FreezeHeroinesInReach();
	}

	/// <summary>
	/// Ends the aura, if it is up, and returns the freezer to its idle.
	/// </summary>
	public void EndFreezeAura()
	{
		if (!isActive)
		{
			return;
		}

		isActive = false;
		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
		gameObject.SetActive(false);

		blueActor.EndedFreezeAura();
	}

	void OnDestroy()
	{
		if (TurnController.instance != null)
		{
			TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
		}
	}

	void Update()
	{
		if (!isActive || GameModeManager.instance.gameMode != GameMode.Action)
		{
			return;
		}

		FreezeHeroinesInReach();

		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0f)
		{
			EndFreezeAura();
		}
	}

	private void HandleOnEnemyTurn()
	{
		if (!isActive || GameModeManager.instance.gameMode != GameMode.Puzzle)
		{
			return;
		}

		FreezeHeroinesInReach();

		turnsLeft--;
		if (turnsLeft <= 0)
		{
			EndFreezeAura();
		}
	}

	private void FreezeHeroinesInReach()
	{
		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, radius, LayerMask.GetMask("Player")))
			{
				Freeze(hit.GetComponent<PPGirl>());
			}
		}
		else
		{
			Point position = GameGrid.instance.grid.WorldToGridPosition(blueActor.transform.position);
			foreach (GameGridObject gridObject in GameGrid.instance.GetAllObjectsInRadiusOfPosition(position, radiusPuzzle, false))
			{
				if (gridObject.tag == "Player")
				{
					Freeze(gridObject.GetComponent<PPGirl>());
				}
			}
		}
	}

	/// <summary>
	/// A heroine already frozen, just thawed (immune) or with the freeze immunity perk is left
	/// alone.
	/// </summary>
	private void Freeze(PPGirl ppGirl)
	{
		if (ppGirl == null || ppGirl.isDead
			|| ppGirl.HasStatusEffect(StatusEffectType.Frozen)
			|| ppGirl.HasStatusEffect(StatusEffectType.FrozenImmunity)
			|| ppGirl.HasPerk(PerkType.FreezeImmunity))
		{
			return;
		}

		ppGirl.AddStatusEffect(StatusEffectType.Frozen);
	}
}

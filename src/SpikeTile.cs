using UnityEngine;

/// <summary>
/// Spike trap tile. The spikes go up and down by themselves: every turnsPerToggle player turns in
/// Puzzle mode and every secondsPerToggle seconds in Action mode. While they are up they block the
/// tile (movers stop, break or die there) and hurt a heroine without the Spike Immunity perk.
/// </summary>
public class SpikeTile : TileEffector
{
	public Animator animator;

	public int turnsPerToggle;
	public float secondsPerToggle;

	/// <summary>
	/// Damage a heroine takes from raised spikes.
	/// </summary>
	public float damage;

	[SerializeField]
	private bool spikesActive;

	private int turnCounter;
	private float secondCounter;

	public bool SpikesActive
	{
		get { return spikesActive; }
	}

	#region Unity Functions

	void Start()
	{
		TurnController.instance.onPlayerTurn += HandleOnPlayerTurn;
		SetSpikesActive(spikesActive);
	}

	void OnDestroy()
	{
		if (TurnController.instance != null)
		{
			TurnController.instance.onPlayerTurn -= HandleOnPlayerTurn;
		}
	}

	void Update()
	{
		if (GameModeManager.instance.gameMode != GameMode.Action)
		{
			return;
		}

		secondCounter += Time.deltaTime;
		if (secondCounter >= secondsPerToggle)
		{
			secondCounter = 0;
			SetSpikesActive(!spikesActive);
		}
	}

	#endregion

	#region TileEffector

	public override void AffectActor(Actor actor)
	{
		if (!spikesActive)
		{
			return;
		}

		PPGirl ppGirl = actor as PPGirl;
		if (ppGirl != null && !ppGirl.HasPerk(PerkType.SpikeImmunity))
		{
			ppGirl.GetComponent<ReactToDamage>().React(new DamageInfo(damage, gameObject));
		}
	}

	public override void SetSortingLayer(string sortingLayerName)
	{
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
		{
			renderer.sortingLayerName = sortingLayerName;
		}
	}

	public override void SetSortingOrder(int sortingOrder)
	{
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
		{
			renderer.sortingOrder = sortingOrder;
		}
	}

	#endregion

	#region Private Functions

	void HandleOnPlayerTurn()
	{
		turnCounter++;
		if (turnCounter >= turnsPerToggle)
		{
			turnCounter = 0;
			SetSpikesActive(!spikesActive);
		}
	}

	void SetSpikesActive(bool active)
	{
		spikesActive = active;
		animator.Play(spikesActive ? "Spikes_Up" : "Spikes_Down");
	}

	#endregion
}

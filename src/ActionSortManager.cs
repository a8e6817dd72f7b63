using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every frequency seconds in Action mode, draws the sort objects in their depth order: whatever
/// stands lower on the screen is nearer and draws over what stands higher.
/// </summary>
public class ActionSortManager : MonoBehaviour
{
	public static ActionSortManager instance;

	[Tooltip("Seconds between two sorts")]
	public float frequency;

	/// <summary>
	/// Gap between the orders of two neighbours, leaving room for effects drawn one order above or
	/// below an object.
	/// </summary>
	private const int sortingOrderStep = 3;

	private float timeSinceSort;
	private List<ActionSortObject> sorted = new List<ActionSortObject>();
	private Dictionary<ActionSortObject, float> screenHeights = new Dictionary<ActionSortObject, float>();

	#region Unity Functions

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		if(GameModeManager.instance.gameMode != GameMode.Action)
		{
			return;
		}

		timeSinceSort += Time.deltaTime;
		if(timeSinceSort >= frequency)
		{
			ForceUpdateSorting();
		}
	}

	#endregion

	/// <summary>
	/// Sorts now, without waiting for the next sort.
	/// </summary>
	public void ForceUpdateSorting()
	{
		timeSinceSort = 0f;

		Camera gameCamera = Camera.main;
		screenHeights.Clear();
		sorted.Clear();
		foreach(ActionSortObject sortObject in ActionSortObject.sortObjects)
		{
			screenHeights[sortObject] = gameCamera.WorldToScreenPoint(sortObject.transform.position).y;
			sorted.Add(sortObject);
		}

		// Highest on the screen first, so it gets the lowest order.
		sorted.Sort((a, b) => screenHeights[b].CompareTo(screenHeights[a]));

		for(int i = 0; i < sorted.Count; i++)
		{
			sorted[i].SetSortingOrder(i * sortingOrderStep);
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Puts its object in the Action-mode depth order: while enabled, ActionSortManager gives it a
/// sorting order by how low it stands on the screen. Disabled, it keeps the order it is given.
/// </summary>
public class ActionSortObject : MonoBehaviour
{
	/// <summary>
	/// Every enabled sort object, for ActionSortManager.
	/// </summary>
	internal static List<ActionSortObject> sortObjects = new List<ActionSortObject>();

	private ISortable sortable;

	void Awake()
	{
		sortable = GetComponent<ISortable>();
	}

	void OnEnable()
	{
		sortObjects.Add(this);
	}

	void OnDisable()
	{
		sortObjects.Remove(this);
	}

	internal void SetSortingOrder(int sortingOrder)
	{
		sortable.SetSortingOrder(sortingOrder);
	}
}

using UnityEngine;

/// <summary>
/// Holds this object's renderer on the given sorting layer and order; change the fields to move it.
/// </summary>
public class ModifySortingOrder : MonoBehaviour
{
	public string sortingLayer = "Default";
	public int sortingOrder;

	private Renderer cachedRenderer;
	private tk2dBaseSprite sprite;

	void Awake()
	{
		cachedRenderer = GetComponent<Renderer>();
		sprite = GetComponent<tk2dBaseSprite>();
	}

	void LateUpdate()
	{
		if(cachedRenderer != null)
		{
			cachedRenderer.sortingLayerName = sortingLayer;
			cachedRenderer.sortingOrder = sortingOrder;
		}

		if(sprite != null)
		{
			sprite.SortingOrder = sortingOrder;
		}
	}
}

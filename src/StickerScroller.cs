using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The tray of collected stickers on the sticker screen: one sticker object per collected copy,
/// laid out in a row inside the scrollable container. Stickers on a phone are reparented to the
/// phone by StickerScreenManager and come back here when taken off.
/// </summary>
public class StickerScroller : MonoBehaviour
{
	public static StickerScroller instance;

	public tk2dUIScrollableArea scrollableArea;
	/// <summary>
	/// Parent of the stickers in the tray; the tray scrolls by moving it.
	/// </summary>
	public GameObject stickerContainer;
	/// <summary>
	/// Blocks presses behind the tray; a held sticker turns it off so it can be dropped anywhere.
	/// </summary>
	public Collider pickupBlocker;
	public tk2dSlicedSprite scrollerBG;
	public GameObject stickerPrefab;
	/// <summary>
	/// Distance between two stickers of the row.
	/// </summary>
	public float stickerSpacing;
	public Vector3 finalPositionPortrait;
	public Vector3 finalPositionLandscape;
	/// <summary>
	/// Tint of the stickers the shown heroine cannot wear.
	/// </summary>
	public Color darkenedColor;

	[HideInInspector]
	public List<GameObject> stickerObjects = new List<GameObject>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Makes one sticker object for each collected copy, in collection order, each at its own slot of
	/// the row.
	/// </summary>
	public void BuildScrollerWithStickerDataObjs(List<StickerDataObj> dataObjs)
	{
		for (int i = 0; i < dataObjs.Count; i++)
		{
			StickerData data = DataManager.instance.stickerDatabase.GetSticker(dataObjs[i].uid);

			GameObject stickerObj = Instantiate(stickerPrefab);
			stickerObj.name = "Sticker_" + dataObjs[i].collectedUID;

			tk2dSprite sprite = stickerObj.GetComponent<tk2dSprite>();
			sprite.SetSprite(data.iconSprite);

			Sticker sticker = stickerObj.GetComponent<Sticker>();
			sticker.data = data;
			sticker.dataObj = dataObjs[i];
			sticker.scrollerParent = stickerContainer.transform;
			sticker.scrollerPosition = new Vector3(i * stickerSpacing, 0f, 0f);
			// The collider covers the art, whatever the size of this sticker.
			Bounds bounds = sprite.GetBounds();
			sticker.defaultColliderSize = new Vector3(bounds.size.x, bounds.size.y, sticker.defaultColliderSize.z);
			sticker.ResetToScrollerPosition();

			stickerObjects.Add(stickerObj);
		}
	}

	/// <summary>
	/// Puts every sticker back in its tray slot, shown, before a heroine's phone is filled.
	/// </summary>
	public void ResetAllStickerPositions()
	{
		for (int i = 0; i < stickerObjects.Count; i++)
		{
			stickerObjects[i].SetActive(true);
			stickerObjects[i].GetComponent<Sticker>().ResetToScrollerPosition();
		}
	}

	/// <summary>
	/// Stickers kept for another heroine are tinted dark; the rest show their own colours.
	/// </summary>
	public void DarkenAllStickersNotForPPGirl(StickerPPGirlRestriction ppgirl)
	{
		for (int i = 0; i < stickerObjects.Count; i++)
		{
			StickerData data = stickerObjects[i].GetComponent<Sticker>().data;
			bool usable = data.ppgirlRestriction == StickerPPGirlRestriction.None || data.ppgirlRestriction == ppgirl;
			stickerObjects[i].GetComponent<tk2dSprite>().color = usable ? Color.white : darkenedColor;
		}
	}

	public GameObject GetStickerObjWithCollectionUID(int collectedUID)
	{
		for (int i = 0; i < stickerObjects.Count; i++)
		{
			if (stickerObjects[i].GetComponent<Sticker>().dataObj.collectedUID == collectedUID)
			{
				return stickerObjects[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The tray sits at its portrait or landscape place; the info panel is laid out from it after.
	/// </summary>
	public void OnOrientationChanged(DeviceOrientation orientation)
	{
		if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
		{
			transform.localPosition = finalPositionPortrait;
		}
		if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight)
		{
			transform.localPosition = finalPositionLandscape;
		}

		if (StickerInfo.instance != null)
		{
			StickerInfo.instance.OnOrientationChanged(orientation);
		}
	}
}

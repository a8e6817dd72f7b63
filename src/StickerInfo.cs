/*
 * Lays out and fills the info panel for the sticker being handled. Awake publishes the component
 * through a static instance, which Sticker uses to push data into the panel. OnOrientationChanged
 * reparents the panel to an anchor, sizes the background from the screen or the scroller,
 * positions the children and stores the result as the final position. AnimateInToPosition then
 * slides the panel in from 1000 units left of that stored position, so the layout call has to run
 * first for the target to be current. UpdateWithStickerData fills the panel for a sticker, and
 * ResetDescription returns it to an empty prompt.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class StickerInfo : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it is null before any panel wakes and refers to the last one that did.
	/// </summary>
	public static StickerInfo instance;

	public tk2dSprite stickerIcon;

	public tk2dSlicedSprite stickerInfoBG;

	public TextMeshPro stickerDesc;

	public TextMeshPro stickerName;

	public TextMeshPro stickerSize;

	public TextMeshPro stickerMode;

	public Transform anchorPortrait;

	public Transform anchorLandscape;

	/// <summary>
	/// Overwritten by OnOrientationChanged with the laid-out position; AnimateInToPosition tweens
	/// to it.
	/// </summary>
	public Vector3 finalPositionPortrait;

	public Vector3 finalPositionLandscape;

	/// <summary>
	/// Parent of the three head objects; shown or hidden as a group, and a null value is tolerated
	/// there, though the heads themselves are used without a check.
	/// </summary>
	public GameObject stickerRestrictionHeads;

	public GameObject blossomHead;

	public GameObject bubblesHead;

	public GameObject buttercupHead;

	private void Awake()
	{
		instance = this;
	}

	public void AnimateInToPosition()
	{
		// Orientations other than the two portrait and two landscape values start no animation.
		DeviceOrientation curOrientation = ScreenOrientationManager.instance.curOrientation;
		if (curOrientation == DeviceOrientation.Portrait || curOrientation == DeviceOrientation.PortraitUpsideDown)
		{
			base.transform.localPosition = new Vector3(finalPositionPortrait.x - 1000f, finalPositionPortrait.y, finalPositionPortrait.z);
			base.transform.DOLocalMove(finalPositionPortrait, 0.2f).SetDelay(0.16f).SetEase(Ease.OutSine);
		}
		if (curOrientation == DeviceOrientation.LandscapeLeft || curOrientation == DeviceOrientation.LandscapeRight)
		{
			base.transform.localPosition = new Vector3(finalPositionLandscape.x - 1000f, finalPositionLandscape.y, finalPositionLandscape.z);
			base.transform.DOLocalMove(finalPositionLandscape, 0.2f).SetDelay(0.16f).SetEase(Ease.OutSine);
		}
	}

	public void AnimateOut()
	{
		// Relative to the current position, so the panel moves 1000 units right from wherever it
		// is when the 0.16 s delay begins.
		base.transform.DOLocalMove(base.transform.localPosition + new Vector3(1000f, 0f, 0f), 0.2f).SetDelay(0.16f).SetEase(Ease.InSine);
	}

	public void HideNow()
	{
		// Instant and relative; each call moves the panel a further 2000 units left.
		base.transform.localPosition = new Vector3(base.transform.localPosition.x - 2000f, base.transform.localPosition.y, base.transform.localPosition.z);
	}

	public void OnOrientationChanged(DeviceOrientation orientation)
	{
		if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
		{
			// nativeResolution.y / Screen.height converts pixels to native units: on a 1080×1920
			// screen with native height 960 the factor is 0.5, giving x = 270 × 0.5 = 135 and a
			// background width of (1080 - 40) / 2 × 0.5 = 260.
			Vector2 nativeResolution = Camera.main.gameObject.GetComponent<tk2dCamera>().NativeResolution;
			base.transform.parent = anchorPortrait;
			base.transform.localPosition = new Vector3((float)Screen.width / 4f * (nativeResolution.y / (float)Screen.height), StickerScreenManager.instance.stickerScroller.finalPositionPortrait.y, -230f);
			stickerInfoBG.dimensions = new Vector2(((float)Screen.width - 40f) / 2f * (nativeResolution.y / (float)Screen.height), stickerInfoBG.dimensions.y);
			stickerIcon.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			// Places the icon 20 units inside the background's left edge.
			stickerIcon.transform.localPosition = new Vector3((0f - stickerInfoBG.dimensions.x) / 2f + 20f, stickerIcon.transform.localPosition.y, stickerIcon.transform.localPosition.z);
			stickerDesc.textContainer.width = stickerInfoBG.dimensions.x * 1.4f;
			// The name width is measured from the icon bounds after the 0.7 scale above, so the
			// order of these lines matters.
			stickerName.textContainer.width = stickerInfoBG.dimensions.x - stickerIcon.GetBounds().size.x - 4f;
			stickerName.transform.localPosition = new Vector3(stickerInfoBG.transform.localPosition.x + stickerIcon.GetBounds().size.x / 2f - 4f, stickerName.transform.localPosition.y, stickerName.transform.localPosition.z);
			// Stores the laid-out position for AnimateInToPosition.
			finalPositionPortrait = base.transform.localPosition;
			stickerRestrictionHeads.transform.localPosition = new Vector3(0f - (stickerInfoBG.dimensions.x / 2f - 17f), stickerRestrictionHeads.transform.localPosition.y, stickerRestrictionHeads.transform.localPosition.z);
			stickerSize.textContainer.width = stickerInfoBG.dimensions.x / 2f;
			// Right-aligns the size label 12 units inside the background and puts it at the heads'
			// height.
			stickerSize.transform.localPosition = new Vector3(stickerInfoBG.dimensions.x / 2f - 12f, stickerRestrictionHeads.transform.localPosition.y, stickerRestrictionHeads.transform.localPosition.z);
		}
		if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight)
		{
			base.transform.parent = anchorLandscape;
			// x is the scroller background's left edge plus the landscape offset; y 50 and z -230
			// are fixed.
			base.transform.localPosition = new Vector3(StickerScreenManager.instance.stickerScroller.scrollerBG.transform.localPosition.x - StickerScreenManager.instance.stickerScroller.scrollerBG.dimensions.x / 2f + StickerScreenManager.instance.stickerScroller.finalPositionLandscape.x, 50f, -230f);
			// The width is 60% of the scroller background with a floor of 206: a 500-wide scroller
			// gives 300, while a 300-wide one gives 180, raised to 206.
			stickerInfoBG.dimensions = new Vector2(Mathf.Max(206f, StickerScreenManager.instance.stickerScroller.scrollerBG.dimensions.x * 0.6f), stickerInfoBG.dimensions.y);
			stickerName.textContainer.width = stickerInfoBG.dimensions.x * 0.88f;
			stickerIcon.transform.localScale = new Vector3(1f, 1f, 1f);
			stickerIcon.transform.localPosition = new Vector3((0f - stickerInfoBG.dimensions.x) / 2f + 25f, stickerIcon.transform.localPosition.y, stickerIcon.transform.localPosition.z);
			stickerDesc.textContainer.width = stickerInfoBG.dimensions.x * 1.4f;
			finalPositionLandscape = base.transform.localPosition;
			stickerName.textContainer.width = stickerInfoBG.dimensions.x - stickerIcon.GetBounds().size.x - 4f;
			stickerName.transform.localPosition = new Vector3(stickerInfoBG.transform.localPosition.x + stickerIcon.GetBounds().size.x / 2f - 4f, stickerName.transform.localPosition.y, stickerName.transform.localPosition.z);
			stickerRestrictionHeads.transform.localPosition = new Vector3(0f - (stickerInfoBG.dimensions.x / 2f - 17f), stickerRestrictionHeads.transform.localPosition.y, stickerRestrictionHeads.transform.localPosition.z);
			stickerSize.textContainer.width = stickerInfoBG.dimensions.x / 2f;
			stickerSize.transform.localPosition = new Vector3(stickerInfoBG.dimensions.x / 2f - 12f, stickerRestrictionHeads.transform.localPosition.y, stickerRestrictionHeads.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Shows the icon and fills the text, then sets which heads are shown and the mode line.
	/// </summary>
	public void UpdateWithStickerData(StickerData data)
	{
		stickerIcon.gameObject.SetActive(true);
		stickerIcon.SetSprite(data.iconSprite);
		// A non-empty key is looked up in the listed language tables; otherwise the raw name is
		// shown.
		if (!string.IsNullOrEmpty(data.stickerNameKey))
		{
			stickerName.text = Language.Get(data.stickerNameKey, "ACHIEVS,LDBS,STICKERS");
		}
		else
		{
			stickerName.text = data.stickerName;
		}
		if (!string.IsNullOrEmpty(data.stickerDescriptionKey))
		{
			stickerDesc.text = Language.Get(data.stickerDescriptionKey, "ACHIEVS,LDBS,STICKERS");
		}
		else
		{
			stickerDesc.text = data.stickerDescription;
		}
		// Composes the localized size label, the number and a percent sign.
		stickerSize.text = Language.Get("SIZE", "TUTORIALS") + data.size + "%";
		if (stickerRestrictionHeads != null)
		{
			stickerRestrictionHeads.SetActive(true);
		}
		// None shows all three heads and each named restriction shows only its own; an unlisted
		// value leaves the heads as they were.
		switch (data.ppgirlRestriction)
		{
		case StickerPPGirlRestriction.None:
			blossomHead.SetActive(true);
			bubblesHead.SetActive(true);
			buttercupHead.SetActive(true);
			break;
		case StickerPPGirlRestriction.Blossom:
			blossomHead.SetActive(true);
			bubblesHead.SetActive(false);
			buttercupHead.SetActive(false);
			break;
		case StickerPPGirlRestriction.Bubbles:
			blossomHead.SetActive(false);
			bubblesHead.SetActive(true);
			buttercupHead.SetActive(false);
			break;
		case StickerPPGirlRestriction.Buttercup:
			blossomHead.SetActive(false);
			bubblesHead.SetActive(false);
			buttercupHead.SetActive(true);
			break;
		}
		// None clears the mode text but leaves the last face color in place.
		switch (data.mode)
		{
		case StickerGameMode.None:
			stickerMode.text = string.Empty;
			break;
		case StickerGameMode.Spice:
			stickerMode.text = Language.Get("SPICEMODE", "MENUS,GUI");
			stickerMode.faceColor = new Color(0.9372549f, 0.5137255f, 0.23137255f, 1f);
			break;
		case StickerGameMode.Sugar:
			stickerMode.text = Language.Get("SUGARMODE", "MENUS,GUI");
			stickerMode.faceColor = new Color(0.8156863f, 0.17254902f, 0.89411765f, 1f);
			break;
		}
	}

	/// <summary>
	/// Hides the icon and heads and clears the text fields except the description, which shows the
	/// localized select-a-sticker prompt.
	/// </summary>
	public void ResetDescription()
	{
		stickerIcon.gameObject.SetActive(false);
		stickerName.text = string.Empty;
		stickerDesc.text = Language.Get("SELECT_STICKER", "TUTORIALS");
		stickerSize.text = string.Empty;
		stickerMode.text = string.Empty;
		if (stickerRestrictionHeads != null)
		{
			stickerRestrictionHeads.SetActive(false);
		}
	}
}

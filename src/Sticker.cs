/*
 * Lets one sticker be dragged between a scrolling inventory strip and a phone surface. A press
 * (OnDown) lifts the sticker to a fixed pickup depth and deepens its collider. While the press is
 * held, FixedUpdate turns it into a pickup, moves the sticker with the pointer and raycasts each
 * physics step to set onPhone when the pointer is over the object named "Phone". Release (OnUp)
 * reads onPhone. It either asks StickerScreenManager to accept the sticker and clamps it inside
 * the phone area, or tweens it back to its saved scroller slot. The flags pressed, pickedUp,
 * onPhone and movingLocked carry state between these three methods, and running tweens are killed
 * before new ones replace them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Sticker : MonoBehaviour
{
	[HideInInspector]
	public StickerData data;

	public StickerDataObj dataObj;

	public BoxCollider collider;

	/// <summary>
	/// Set by the raycast in FixedUpdate during a press and read by OnUp to choose between placing
	/// on the phone and returning to the scroller; cleared when the manager refuses the sticker and
	/// by ResetToScrollerPosition.
	/// </summary>
	public bool onPhone;

	public int scrollerPage;

	public Transform scrollerShadow;

	/// <summary>
	/// Local position under scrollerParent that the sticker tweens back to; MoveScrollerToPosition
	/// also uses its x to scroll the container.
	/// </summary>
	public Vector3 scrollerPosition = Vector3.zero;

	public Transform scrollerParent;

	/// <summary>
	/// When true, pickup and dragging are skipped, onPhone stops updating, and OnUp leaves an
	/// on-phone sticker where it is without asking the manager.
	/// </summary>
	public bool movingLocked;

	private bool pressed;

	private bool pickedUp;

	private Vector3 offset = Vector3.zero;

	/// <summary>
	/// Collider size in the scroller; while pressed or on the phone only the z component is
	/// replaced by phoneColliderZ.
	/// </summary>
	public Vector3 defaultColliderSize = Vector3.one;

	private float timeDown;

	private float scrollerScale = 0.8f;

	private Tweener scaleTween;

	private Tweener moveTween;

	private float pickupZPos = -300f;

	/// <summary>
	/// Each size change also sets center z to minus half the size, so with 450 the center is -225
	/// and the box spans local z 0 to -450.
	/// </summary>
	private float phoneColliderZ = 450f;

	public bool allowScrollerMove = true;

	/// <summary>
	/// Waits for the end of the frame before releasing and hovering out the scroll area's
	/// background button, so those calls run after the frame's other updates.
	/// </summary>
	private IEnumerator DisableScrolling()
	{
		yield return new WaitForEndOfFrame();
		StickerScroller.instance.scrollableArea.BackgroundButtonRelease();
		StickerScroller.instance.scrollableArea.BackgroundButtonHoverOut();
	}

	public void AdjustToScrollerScale()
	{
		base.transform.localScale = new Vector3(scrollerScale, scrollerScale, scrollerScale);
	}

	/// <summary>
	/// Press handler: records the press time that FixedUpdate uses for the pickup delay, disables
	/// the pickup blocker and, for a sticker already on the phone, removes it from the manager and
	/// schedules DisableScrolling.
	/// </summary>
	private void OnDown()
	{
		pressed = true;
		timeDown = Time.time;
		base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, pickupZPos);
		StickerScroller.instance.pickupBlocker.enabled = false;
		base.transform.localEulerAngles = Vector3.zero;
		collider.size = new Vector3(defaultColliderSize.x, defaultColliderSize.y, phoneColliderZ);
		collider.center = new Vector3(collider.center.x, collider.center.y, (0f - collider.size.z) / 2f);
		if (onPhone)
		{
			StartCoroutine("DisableScrolling");
			StickerScreenManager.instance.StickerRemovedFromPhone(dataObj, data);
		}
	}

	private void OnUp()
	{
		// Captured before pickedUp is cleared so a tap can be told apart from a drag; the return
		// sound and phone placement logic depend on it.
		bool wasPickedUp = pickedUp;
		pressed = false;
		pickedUp = false;
		StickerScroller.instance.pickupBlocker.enabled = true;
		base.GetComponent<tk2dSprite>().SortingOrder = 0;
		if (scaleTween != null)
		{
			scaleTween.Kill();
		}
		if (!onPhone)
		{
			if (moveTween != null)
			{
				moveTween.Kill();
			}
			base.transform.parent = scrollerParent;
			// Within 100 units of its slot the sticker only takes the slot's z before tweening
			// home; farther away, the container is also scrolled so the slot comes into view.
			if (Vector3.Distance(base.transform.localPosition, scrollerPosition) < 100f)
			{
				base.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, scrollerPosition.z);
			}
			else
			{
				MoveScrollerToPosition();
			}
			moveTween = base.transform.DOLocalMove(scrollerPosition, 0.25f).SetEase(Ease.OutSine);
			base.transform.localEulerAngles = Vector3.zero;
			collider.transform.localEulerAngles = Vector3.zero;
			collider.size = defaultColliderSize;
			collider.center = new Vector3(collider.center.x, collider.center.y, (0f - collider.size.z) / 2f);
			scaleTween = base.transform.DOScale(new Vector3(scrollerScale, scrollerScale, scrollerScale), 0.06f);
			if (wasPickedUp)
			{
				GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_menus_stickerscreen_returnstickertoinventory", GFAudioManager.SFX_GROUP);
			}
			UpdateStickerInfoWithData();
		}
		else
		{
			// A locked sticker on the phone keeps its place and parent, with pressed and pickedUp
			// already cleared.
			if (movingLocked)
			{
				return;
			}
			// True keeps the sticker on the phone; false falls through to the code below, which
			// sends it back to the scroller.
			if (StickerScreenManager.instance.StickerAddedToPhone(data))
			{
				Vector3 vector = base.transform.localPosition;
				tk2dSprite component = GetComponent<tk2dSprite>();
				if (wasPickedUp)
				{
					float z = StickerScreenManager.instance.phoneGroup.transform.position.z;
					RaycastHit hitInfo;
					Ray ray = StickerScreenManager.instance.camera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
					if (Physics.Raycast(ray, out hitInfo, 10000f, LayerMask.GetMask("Water")))
					{
						Transform transform = hitInfo.collider.transform;
						if ((bool)transform && transform.gameObject.name.Equals("Phone"))
						{
							// Corrects depth for the phone group's yaw: with yaw 340 the angle is
							// 20°, tan ≈ 0.364, and a hit point 50 units left of the group's x
							// gives an offset ≈ 18.2 taken off z.
							float depthOffset = Mathf.Tan(Mathf.Deg2Rad * (360f - StickerScreenManager.instance.phoneGroup.transform.localEulerAngles.y)) * (StickerScreenManager.instance.phoneGroup.transform.position.x - hitInfo.point.x);
							z -= depthOffset;
						}
					}
					// The world z is set while the sticker still has no parent (FixedUpdate
					// cleared it), so after reparenting under the rotated group its local x and y
					// follow the tilted surface; local z is then zeroed.
					base.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, z);
					base.transform.parent = StickerScreenManager.instance.phoneGroup.transform;
					base.transform.localEulerAngles = Vector3.zero;
					base.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, 0f);
					collider.transform.localEulerAngles = new Vector3(0f, 360f - StickerScreenManager.instance.phoneGroup.transform.localEulerAngles.y, 0f);
					collider.size = new Vector3(defaultColliderSize.x, defaultColliderSize.y, phoneColliderZ);
					collider.center = new Vector3(collider.center.x, collider.center.y, (0f - collider.size.z) / 2f);
					vector = base.transform.localPosition;
					Bounds bounds = component.GetBounds();
					float minX = -100f;
					float maxX = 100f;
					float maxY = 148f;
					float minY = -125f;
					// Keeps the sprite's bounds inside the phone box x -100..100, y -125..148 in
					// group space; e.g. width 60 at x 90 gives 90 + 30 > 100, so x becomes 70.
					if (vector.x - bounds.size.x / 2f < minX)
					{
						vector.x = minX + bounds.size.x / 2f;
					}
					if (vector.x + bounds.size.x / 2f > maxX)
					{
						vector.x = maxX - bounds.size.x / 2f;
					}
					if (vector.y - bounds.size.y / 2f < minY)
					{
						vector.y = minY + bounds.size.y / 2f;
					}
					if (vector.y + bounds.size.y / 2f > maxY)
					{
						vector.y = maxY - bounds.size.y / 2f;
					}
					vector.z = 0f;
					moveTween = base.transform.DOLocalMove(vector, 0.15f);
				}
				// Wider stickers get lower sorting orders: a width of 85 gives -(int)8.5 = -8.
				// This also runs for a tap without a drag, when vector is the unchanged local
				// position.
				component.SortingOrder = -(int)(component.GetBounds().size.x / 10f);
				StickerScreenManager.instance.AddStickerToCurrentGirl(dataObj, vector);
				UpdateStickerInfoWithData();
				return;
			}
			onPhone = false;
			if (moveTween != null)
			{
				moveTween.Kill();
			}
			base.transform.parent = scrollerParent;
			base.transform.localEulerAngles = Vector3.zero;
			moveTween = base.transform.DOLocalMove(scrollerPosition, 0.2f);
			collider.transform.localEulerAngles = Vector3.zero;
			collider.size = defaultColliderSize;
			collider.center = new Vector3(collider.center.x, collider.center.y, (0f - collider.size.z) / 2f);
			scaleTween = base.transform.DOScale(new Vector3(scrollerScale, scrollerScale, scrollerScale), 0.06f);
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_menus_stickerscreen_returnstickertoinventory", GFAudioManager.SFX_GROUP);
		}
	}

	/// <summary>
	/// Scrolls the container so the slot sits 35 units from the left, never past 0: slot x 300
	/// gives -265, and slot x 20 gives 15, clamped to 0.
	/// </summary>
	private void MoveScrollerToPosition()
	{
		if (allowScrollerMove)
		{
			Vector3 localPosition = StickerScroller.instance.stickerContainer.transform.localPosition;
			localPosition.x = 0f - scrollerPosition.x;
			localPosition.x += 35f;
			localPosition.x = Mathf.Min(0f, localPosition.x);
			StickerScroller.instance.stickerContainer.transform.DOLocalMove(localPosition, 0.2f).SetEase(Ease.OutSine);
		}
	}

	/// <summary>
	/// Puts the sticker straight back in its slot at scroller scale with the default collider, with
	/// no tween or sound.
	/// </summary>
	public void ResetToScrollerPosition()
	{
		onPhone = false;
		pressed = false;
		pickedUp = false;
		if (moveTween != null)
		{
			moveTween.Kill();
		}
		if (scaleTween != null)
		{
			scaleTween.Kill();
		}
		base.transform.parent = scrollerParent;
		base.transform.localEulerAngles = Vector3.zero;
		base.transform.localPosition = scrollerPosition;
		collider.transform.localEulerAngles = Vector3.zero;
		collider.size = defaultColliderSize;
		collider.center = new Vector3(collider.center.x, collider.center.y, (0f - collider.size.z) / 2f);
		base.transform.localScale = new Vector3(scrollerScale, scrollerScale, scrollerScale);
	}

	/// <summary>
	/// Uses a fixed 20° yaw, while OnUp derives the yaw from the phone group's current rotation.
	/// </summary>
	public void SetupOnPhoneCollider()
	{
		collider.transform.localEulerAngles = new Vector3(0f, 20f, 0f);
		collider.size = new Vector3(defaultColliderSize.x, defaultColliderSize.y, phoneColliderZ);
		collider.center = new Vector3(collider.center.x, collider.center.y, (0f - collider.size.z) / 2f);
	}

	/// <summary>
	/// Fills the info panel fields directly, then calls UpdateWithStickerData, which sets the text
	/// again and adds the restriction heads and the mode line.
	/// </summary>
	private void UpdateStickerInfoWithData()
	{
		StickerInfo.instance.stickerIcon.SetSprite(data.iconSprite);
		StickerInfo.instance.stickerIcon.gameObject.SetActive(true);
		if (!string.IsNullOrEmpty(data.stickerNameKey))
		{
			StickerInfo.instance.stickerName.text = Language.Get(data.stickerNameKey, "ACHIEVS,LDBS,STICKERS");
		}
		else
		{
			StickerInfo.instance.stickerName.text = data.stickerName;
		}
		if (!string.IsNullOrEmpty(data.stickerDescriptionKey))
		{
			StickerInfo.instance.stickerDesc.text = Language.Get(data.stickerDescriptionKey, "ACHIEVS,LDBS,STICKERS");
		}
		else
		{
			StickerInfo.instance.stickerDesc.text = data.stickerDescription;
		}
		StickerInfo.instance.stickerSize.text = Language.Get("SIZE", "TUTORIALS") + data.size + "%";
		// The icon is reset to native size and then scaled to 40×40; if that would enlarge it past
		// scale 1, it goes back to pixel-perfect so small icons are not upscaled.
		StickerInfo.instance.stickerIcon.scale = Vector3.one;
		StickerInfo.instance.stickerIcon.MakePixelPerfect();
		StickerInfo.instance.stickerIcon.SetScaledSize(new Vector2(40f, 40f));
		if (StickerInfo.instance.stickerIcon.scale.x > 1f)
		{
			StickerInfo.instance.stickerIcon.MakePixelPerfect();
		}
		StickerInfo.instance.UpdateWithStickerData(data);
	}

	/// <summary>
	/// Does nothing unless a press from OnDown is active.
	/// </summary>
	private void FixedUpdate()
	{
		if (!pressed)
		{
			return;
		}
		if (pickedUp && !movingLocked)
		{
			// The offset captured at pickup keeps the grab point under the pointer, and the depth
			// stays at pickupZPos.
			Vector3 vector = StickerScreenManager.instance.camera.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition) + offset;
			vector.z = pickupZPos;
			base.transform.position = vector;
		}
		// Pickup starts once the press has lasted over 0.06 s or the scroll area is disabled, or
		// at once when the sticker is already on the phone; the panel update and scroll release
		// still run when movingLocked blocks the pickup.
		if (((Time.time - timeDown > 0.06f || !StickerScroller.instance.scrollableArea.enabled) && !pickedUp) || (onPhone && !pickedUp))
		{
			if (!movingLocked)
			{
				pickedUp = true;
				GetComponent<tk2dSprite>().SortingOrder = 1;
				if (!onPhone)
				{
					GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_menus_stickerscreen_takestickerfrominventory", GFAudioManager.SFX_GROUP);
				}
				if (scaleTween != null)
				{
					scaleTween.Kill();
				}
				scaleTween = base.transform.DOScale(Vector3.one, 0.06f);
				base.transform.localEulerAngles = Vector3.zero;
				collider.transform.localEulerAngles = Vector3.zero;
				offset = base.transform.position - StickerScreenManager.instance.camera.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
			}
			UpdateStickerInfoWithData();
			StickerScroller.instance.scrollableArea.BackgroundButtonRelease();
			StickerScroller.instance.scrollableArea.BackgroundButtonHoverOut();
		}
		if (!movingLocked)
		{
			RaycastHit hitInfo;
			Ray ray = StickerScreenManager.instance.camera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
			// A hit on "Phone" marks the sticker on the phone and unparents it at full scale. A
			// hit on any other object leaves onPhone unchanged, while no hit at all clears it.
			if (Physics.Raycast(ray, out hitInfo, 10000f, LayerMask.GetMask("Water")))
			{
				if ((bool)hitInfo.collider.transform && hitInfo.collider.transform.gameObject.name.Equals("Phone"))
				{
					onPhone = true;
					base.transform.parent = null;
					base.transform.localScale = Vector3.one;
					base.transform.localEulerAngles = Vector3.zero;
				}
			}
			else
			{
				if (pickedUp)
				{
					base.transform.localScale = Vector3.one;
				}
				onPhone = false;
			}
		}
	}
}

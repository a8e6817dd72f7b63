using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on each heroine. The player controls one heroine at a time, the selected one, and a press
/// on another heroine selects her, unless the selector is locked or she cannot be selected now.
/// The selected heroine shows her selection circle; the circles of the others are off.
/// </summary>
[DisallowMultipleComponent]
public class PPGirlSelector : MonoBehaviour
{
	#region Inspector Properties

	public SelectionCircle selectionCircle;

	[Tooltip("World distance from the heroine within which a press picks her")]
	public float selectRadius;

	#endregion

	/// <summary>
	/// Off while she is grabbed, latched or otherwise out of the player's hands.
	/// </summary>
	[HideInInspector]
	public bool CanBeSelected = true;

	public static event System.Action<PPGirl> onSelectedGirlChanged;

	private static PPGirl currentGirl;
	private static bool selectorLocked;
	private static bool selectorVisible = true;
	private static List<PPGirlSelector> selectors = new List<PPGirlSelector>();

	/// <summary>
	/// The frame of the last selection, so the press that selected a heroine is not also read as
	/// a command to her.
	/// </summary>
	internal static int selectionFrame = -1;

	private PPGirl ppGirl;
	private bool charging;

	public static PPGirl CurrentlySelectedGirl
	{
		get { return currentGirl; }
	}

	#region Unity Functions

	void Awake()
	{
		ppGirl = GetComponent<PPGirl>();
		selectors.Add(this);
	}

	void OnDestroy()
	{
		selectors.Remove(this);

		if(currentGirl == ppGirl)
		{
			currentGirl = null;
		}

		// The stage is gone with its heroines: the next one starts unlocked and visible.
		if(selectors.Count == 0)
		{
			selectorLocked = false;
			selectorVisible = true;
		}
	}

	/// <summary>
	/// The first heroine on the stage is selected until the player picks another.
	/// </summary>
	void Start()
	{
		selectionCircle.cachedRenderer.enabled = selectorVisible;

		if(currentGirl == null && CanBeSelected)
		{
			SetActiveGirl(ppGirl, true, false);
		}
		else
		{
			selectionCircle.gameObject.SetActive(currentGirl == ppGirl);
		}
	}

	void Update()
	{
		// Her circle swells while she charges a charge attack.
		bool chargingNow = ppGirl.stateMachine.CurrentBehaviorType == AIBehaviorType.ChargeAttack;
		if(chargingNow)
		{
			selectionCircle.ChargeAttack(Time.deltaTime);
		}
		else if(charging)
		{
			selectionCircle.ResetChargeAttack();
		}
		charging = chargingNow;

		// A selected heroine who goes down hands the selection to another one still standing.
		if(currentGirl == ppGirl && ppGirl.isDead)
		{
			SelectRandomGirl(true);
			return;
		}

		if(InputHelper.GetButtonDown(0) && tk2dUIManager.Instance.PressedUIItem == null && !selectorLocked && CanBeSelected && currentGirl != ppGirl && !ppGirl.isDead
			&& GirlAtScreenPosition(InputHelper.GetPosition(0)) == ppGirl)
		{
			SetActiveGirl(ppGirl);
		}
	}

	#endregion

	#region Public Functions

	/// <summary>
	/// Selects the heroine. A locked selector refuses unless force is set. The tap effect plays on
	/// her unless showTapEffect is false.
	/// </summary>
	public static void SetActiveGirl(PPGirl girl, bool force = false, bool showTapEffect = true)
	{
		if(selectorLocked && !force)
		{
			return;
		}

		PPGirl previousGirl = currentGirl;
		currentGirl = girl;
		selectionFrame = Time.frameCount;

		foreach(PPGirlSelector selector in selectors)
		{
			selector.selectionCircle.gameObject.SetActive(selector.ppGirl == girl);
		}

		if(previousGirl != girl && onSelectedGirlChanged != null)
		{
			onSelectedGirlChanged(girl);
		}

		if(showTapEffect)
		{
			girl.CreateTapEffect();
		}
	}

	/// <summary>
	/// Selects one of the heroines who can be selected now, at random. False when there is none,
	/// or when the selector is locked and force is not set.
	/// </summary>
	public static bool SelectRandomGirl(bool force)
	{
		if(selectorLocked && !force)
		{
			return false;
		}

		List<PPGirl> candidates = new List<PPGirl>();
		foreach(PPGirlSelector selector in selectors)
		{
			if(selector.CanBeSelected && !selector.ppGirl.isDead && selector.gameObject.activeInHierarchy)
			{
				candidates.Add(selector.ppGirl);
			}
		}

		if(candidates.Count == 0)
		{
			return false;
		}

		SetActiveGirl(candidates[Random.Range(0, candidates.Count)], true);
		return true;
	}

	/// <summary>
	/// A locked selector keeps the selected heroine: presses on the others do nothing.
	/// </summary>
	public static void SetSelectorLocked(bool locked)
	{
		selectorLocked = locked;
	}

	/// <summary>
	/// Shows or hides the selection circles without changing which heroine is selected.
	/// </summary>
	public static void SetSelectorVisible(bool visible)
	{
		selectorVisible = visible;

		foreach(PPGirlSelector selector in selectors)
		{
			selector.selectionCircle.cachedRenderer.enabled = visible;
		}
	}

	/// <summary>
	/// The heroine drawn under the screen position: the nearest one within her selectRadius, or
	/// null.
	/// </summary>
	public static PPGirl GirlAtScreenPosition(Vector3 screenPosition)
	{
		Vector3 worldPoint = InputHelper.instance.ScreenToWorldPoint(screenPosition);

		PPGirl nearestGirl = null;
		float nearestDistance = 0f;
		foreach(PPGirlSelector selector in selectors)
		{
			if(!selector.gameObject.activeInHierarchy)
			{
				continue;
			}

			Vector3 girlPosition = selector.transform.position;
			girlPosition.z = 0f;
			float distance = Vector3.Distance(girlPosition, worldPoint);

			if(distance <= selector.selectRadius && (nearestGirl == null || distance < nearestDistance))
			{
				nearestGirl = selector.ppGirl;
				nearestDistance = distance;
			}
		}

		return nearestGirl;
	}

	#endregion
}

using UnityEngine;
using System.Collections;
using DG.Tweening;
using TMPro;

/// <summary>
/// The combo meter of Action mode. Each enemy defeated pours its goo into the meter through
/// particleAttractor, which raises the combo by one; the score multiplies by the combo. The combo
/// runs out comboDuration seconds after its last rise, and the meter hides then.
/// </summary>
public class ComboMeter : MonoBehaviour
{
	public static ComboMeter instance;

	#region Inspector Properties

	[Tooltip("The meter's art, shown while a combo runs")]
	public GameObject meterObject;
	public TextMeshPro comboText;
	public ParticleAttractor particleAttractor;

	[Tooltip("Seconds a combo lasts after its last rise")]
	public float comboDuration;

	#endregion

	[HideInInspector]
	public int currentComboAmount;

	/// <summary>
	/// How far the meter's sorting orders rise while a super combo shakes it, so it shows over the
	/// super combo's backdrop.
	/// </summary>
	private const int superAttackSortingOffset = 100;

	private float comboTimeLeft;
	private Vector3 comboTextScale;
	private Tweener shakeTween;
	private bool superAttackLayering;
	private Renderer[] renderers;

	#region Unity Functions

	void Awake()
	{
		instance = this;
		comboTextScale = comboText.transform.localScale;
		renderers = GetComponentsInChildren<Renderer>(true);
		particleAttractor.ParticleSystemAttracted += IncreaseCombo;
		UpdateComboText();
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// The combo only runs out in Action mode; a turn in Puzzle mode keeps it.
	/// </summary>
	void Update()
	{
		if(currentComboAmount > 0 && GameModeManager.instance.gameMode == GameMode.Action)
		{
			comboTimeLeft -= Time.deltaTime;

			if(comboTimeLeft <= 0f)
			{
				currentComboAmount = 0;
				UpdateComboText();
				ShowComboMeter(false);
			}
		}
	}

	#endregion

	#region Public Functions

	public void ShowComboMeter(bool show)
	{
		meterObject.SetActive(show);
	}

	public void ResetComboAndHideNow()
	{
		currentComboAmount = 0;
		comboTimeLeft = 0f;
		UpdateComboText();
		ComboTextShakeReset();
		ShowComboMeter(false);
	}

	/// <summary>
	/// Each hit of a super combo shakes the combo number and lifts the meter over the super combo's
	/// backdrop; ResetSuperAttackLayering puts it back.
	/// </summary>
	public void ShakeComboText()
	{
		SetSuperAttackLayering(true);

		ComboTextShakeReset();
		shakeTween = comboText.transform.DOShakeScale(0.3f, 0.5f, 100, 90);
	}

	public void ComboTextShakeReset()
	{
		if(shakeTween != null)
		{
			shakeTween.Kill();
			shakeTween = null;
		}

		comboText.transform.localScale = comboTextScale;
	}

	/// <summary>
	/// Puts the meter back on its own sorting orders after the delay, in seconds.
	/// </summary>
	public void ResetSuperAttackLayering(float delay)
	{
		StartCoroutine(ResetSuperAttackLayeringAfterDelay(delay));
	}

	#endregion

	private IEnumerator ResetSuperAttackLayeringAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);

		SetSuperAttackLayering(false);
	}

	private void SetSuperAttackLayering(bool raised)
	{
		if(superAttackLayering == raised)
		{
			return;
		}

		superAttackLayering = raised;

		foreach(Renderer meterRenderer in renderers)
		{
			meterRenderer.sortingOrder += raised ? superAttackSortingOffset : -superAttackSortingOffset;
		}
	}

	private void IncreaseCombo()
	{
		currentComboAmount++;
		comboTimeLeft = comboDuration;
		UpdateComboText();
	}

	private void UpdateComboText()
	{
		comboText.text = currentComboAmount.ToString();
	}
}

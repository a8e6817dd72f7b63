using UnityEngine;

/// <summary>
/// Bonus points of a super combo, by tier: the combo count when the super combo starts picks the
/// tier (GameSettings.superComboThresholdTier2 and 3). Loaded from Resources/Data/SuperComboAttackData.
/// </summary>
public class SuperComboAttackData : ScriptableObject
{
	public int bonusPointsTier1;
	public int bonusPointsTier2;
	public int bonusPointsTier3;
}

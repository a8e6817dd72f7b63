using UnityEngine;

/// <summary>
/// What a sticker does once it is on a heroine's phone.
/// </summary>
public enum StickerType
{
	Ability,
	AbilityRecharge,
	Health,
	Perk,
	Pow,
}

/// <summary>
/// The play mode a sticker belongs to: spice is Action mode, sugar is Puzzle mode.
/// </summary>
public enum StickerGameMode
{
	None,
	Spice,
	Sugar,
}

/// <summary>
/// The heroine a sticker is kept for; None lets any heroine wear it.
/// </summary>
public enum StickerPPGirlRestriction
{
	None,
	Blossom,
	Bubbles,
	Buttercup,
}

/// <summary>
/// One sticker of the sticker database. size is its share of the 100 units a phone holds; value is
/// the hearts, pow or recharge it gives, or for an ability the cooldown (seconds for spice, turns
/// for sugar); perkType is the perk a perk sticker gives; amount is how many copies a player can
/// collect.
/// </summary>
[System.Serializable]
public class StickerData
{
	public int uid;
	public StickerType type;
	public StickerGameMode mode;
	public StickerPPGirlRestriction ppgirlRestriction;
	public SpecialAbilityType abilityType;
	public PerkType perkType;
	public int value;
	public int size;
	public int amount;
	public string iconSprite;
	public string stickerName;
	public string stickerNameKey;
	public string stickerDescription;
	public string stickerDescriptionKey;
}

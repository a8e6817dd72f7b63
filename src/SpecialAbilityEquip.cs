/*
 * Keeps the equipped sugar and spice abilities of three characters in static CharacterAbilities
 * records and builds on-screen ability buttons from them. Because the records are static, they
 * outlive any one component, while _instance points to the live component between Awake and
 * OnDestroy. EquipAllCharacters swaps in all three records. EquipCharacter either updates one
 * record in place and rebuilds the buttons, or creates the record without rebuilding. Start and
 * SetUpEquippedAbilities then clone the button prototype into the inspector slots.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialAbilityEquip : MonoBehaviour
{
	#region Inspector
	/// <summary>
	/// Serializable so each character's two slot transforms can be assigned in the inspector. Each
	/// transform is passed as the last argument to SetUpForUse.
	/// </summary>
	[System.Serializable]
	class CharacterAbilitySlots
	{
		public Transform sugarSlot;
		public Transform spiceSlot;
	}
	/// <summary>
	/// Cloned twice for every character that has a record, on every rebuild.
	/// </summary>
	[SerializeField]
	GameObject specialAbilityBtnProto;
	[SerializeField]
	CharacterAbilitySlots blossomSlots;
	[SerializeField]
	CharacterAbilitySlots bubblesSlots;
	[SerializeField]
	CharacterAbilitySlots buttercupSlots;

	#endregion
	/// <summary>
	/// The buttons are kept so the next rebuild can destroy them before cloning new ones. Without
	/// that, every rebuild would leave the earlier buttons behind.
	/// </summary>
	GameObject spiceButtonBlossom;
	GameObject sugarButtonBlossom;
	GameObject spiceButtonBubbles;
	GameObject sugarButtonBubbles;
	GameObject spiceButtonButtercup;
	GameObject sugarButtonButtercup;
	#region fields
	/// <summary>
	/// EquipCharacter calls through this only when it updates an existing record, so that path
	/// needs a live component.
	/// </summary>
	static SpecialAbilityEquip _instance;

	static CharacterAbilities BlossomCharacterAbilities;
	static CharacterAbilities BubblesCharacterAbilities;
	static CharacterAbilities ButtercupCharacterAbilities;
	#endregion

	#region monobehaviors
	void Awake()
	{
		_instance = this;
	}
	void OnDestroy()
	{
		_instance = null;
	}
	#endregion
	#region ability tracking
	/// <summary>
	/// Stores the references as given, nulls included. Nothing is rebuilt here, so the buttons
	/// change on the next Start or on an update made through EquipCharacter.
	/// </summary>
	public static void EquipAllCharacters(CharacterAbilities Blossom, CharacterAbilities Bubbles, CharacterAbilities Buttercup)
	{
		BlossomCharacterAbilities = Blossom;
		BubblesCharacterAbilities = Bubbles;
		ButtercupCharacterAbilities = Buttercup;
	}
	public static void EquipCharacter(CharacterName name, SpecialAbilityType sugarAbility, SpecialAbilityType spiceAbility)
	{
		switch (name)
		{
			case CharacterName.Blossom:
				// An existing record is changed in place, so every holder of the same reference
				// sees the new abilities. A missing record is created, but no buttons are built
				// for it until the next rebuild.
				if (BlossomCharacterAbilities != null)
				{
					BlossomCharacterAbilities.sugarAbility = sugarAbility;
					BlossomCharacterAbilities.spiceAbility = spiceAbility;
					BlossomCharacterAbilities.sugarAbilityStr = sugarAbility.ToString();
					_instance.SetUpEquippedAbilities();
				}
				else
					BlossomCharacterAbilities = new CharacterAbilities(name, sugarAbility, spiceAbility);
				break;
			case CharacterName.Bubbles:
				if (BubblesCharacterAbilities != null)
				{
					BubblesCharacterAbilities.sugarAbility = sugarAbility;
					BubblesCharacterAbilities.spiceAbility = spiceAbility;
					BubblesCharacterAbilities.sugarAbilityStr = sugarAbility.ToString();
					_instance.SetUpEquippedAbilities();
				}

				else
					BubblesCharacterAbilities = new CharacterAbilities(name, sugarAbility, spiceAbility);
				break;
			case CharacterName.Buttercup:
				if (ButtercupCharacterAbilities != null)
				{

					ButtercupCharacterAbilities.sugarAbility = sugarAbility;
					ButtercupCharacterAbilities.spiceAbility = spiceAbility;
					ButtercupCharacterAbilities.sugarAbilityStr = sugarAbility.ToString();
					_instance.SetUpEquippedAbilities();
				}
				else
					ButtercupCharacterAbilities = new CharacterAbilities(name, sugarAbility, spiceAbility);
				break;
			default:
				break;
		}
	}
	/// <summary>
	/// Returns null for a character that was never equipped.
	/// </summary>
	public static CharacterAbilities GetCharacterAbilities(CharacterName name)
	{
		switch (name)
		{
			
			case CharacterName.Blossom:
				return BlossomCharacterAbilities;
			case CharacterName.Bubbles:
				return BubblesCharacterAbilities;
			case CharacterName.Buttercup:
				return ButtercupCharacterAbilities;
			// Any other name falls back to Blossom's record.
			default:
				return BlossomCharacterAbilities;
		}
	}
	#endregion
	System.Collections.IEnumerator Start()
	{
		// Building waits until the end of the first frame, so records equipped earlier in that
		// frame are included.
		yield return new WaitForEndOfFrame();
		SetUpEquippedAbilities();
	}
	/// <summary>
	/// Characters without a record are skipped, and their old buttons, if any, are left in place.
	/// </summary>
	public void SetUpEquippedAbilities()
	{
		if (BlossomCharacterAbilities != null)
		{
			if (spiceButtonBlossom != null)
				Destroy(spiceButtonBlossom);
			if (sugarButtonBlossom != null)
				Destroy(sugarButtonBlossom);
			// The spice button is set up with GameMode.Action and the sugar button with
			// GameMode.Puzzle.
			spiceButtonBlossom = GameObject.Instantiate(specialAbilityBtnProto);
			spiceButtonBlossom.GetComponent<SpecialAbilityButton>().SetUpForUse(CharacterName.Blossom, BlossomCharacterAbilities.spiceAbility, GameMode.Action, blossomSlots.spiceSlot);
			sugarButtonBlossom = GameObject.Instantiate(specialAbilityBtnProto);
			sugarButtonBlossom.GetComponent<SpecialAbilityButton>().SetUpForUse(CharacterName.Blossom, BlossomCharacterAbilities.sugarAbility, GameMode.Puzzle, blossomSlots.sugarSlot);
		}
		if (BubblesCharacterAbilities != null)
		{
			if (spiceButtonBubbles != null)
				Destroy(spiceButtonBubbles);
			if (sugarButtonBubbles != null)
				Destroy(sugarButtonBubbles);
			spiceButtonBubbles = GameObject.Instantiate(specialAbilityBtnProto);
			spiceButtonBubbles.GetComponent<SpecialAbilityButton>().SetUpForUse(CharacterName.Bubbles, BubblesCharacterAbilities.spiceAbility, GameMode.Action, bubblesSlots.spiceSlot);
			sugarButtonBubbles = GameObject.Instantiate(specialAbilityBtnProto);
			sugarButtonBubbles.GetComponent<SpecialAbilityButton>().SetUpForUse(CharacterName.Bubbles, BubblesCharacterAbilities.sugarAbility, GameMode.Puzzle, bubblesSlots.sugarSlot);

		}
		if (ButtercupCharacterAbilities != null)
		{
			if (spiceButtonButtercup != null)
				Destroy(spiceButtonButtercup);
			if (sugarButtonButtercup != null)
				Destroy(sugarButtonButtercup);
			spiceButtonButtercup = GameObject.Instantiate(specialAbilityBtnProto);
			spiceButtonButtercup.GetComponent<SpecialAbilityButton>().SetUpForUse(CharacterName.Buttercup, ButtercupCharacterAbilities.spiceAbility, GameMode.Action, buttercupSlots.spiceSlot);
			sugarButtonButtercup = GameObject.Instantiate(specialAbilityBtnProto);
			sugarButtonButtercup.GetComponent<SpecialAbilityButton>().SetUpForUse(CharacterName.Buttercup, ButtercupCharacterAbilities.sugarAbility, GameMode.Puzzle, buttercupSlots.sugarSlot);
		}
	}
}
/// <summary>
/// A serializable record of one character's two abilities, plus their enum names as strings.
/// </summary>
[System.Serializable]
public class CharacterAbilities
{
	public CharacterName name;
	public SpecialAbilityType sugarAbility;
	public SpecialAbilityType spiceAbility;
	public string sugarAbilityStr;
	/// <summary>
	/// Private but still serialized because of the attribute.
	/// </summary>
	[SerializeField]
	string spiceAbilityStr;

	public CharacterAbilities(CharacterName name, SpecialAbilityType sugarAbility, SpecialAbilityType spiceAbility)
	{
		this.name = name;
		this.sugarAbility = sugarAbility;
		this.spiceAbility = spiceAbility;
		// The string names are taken from the enums once, at construction.
		this.sugarAbilityStr = sugarAbility.ToString();
		this.spiceAbilityStr = spiceAbility.ToString();
	}
}

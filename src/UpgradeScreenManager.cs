using UnityEngine;
using System.Collections;
using TMPro;

/// <summary>
/// The "tap to upgrade" screen: one button per heroine opens her sticker screen, and the sticker
/// screen's back button returns here. Its animator plays the screen's intro, selection and outro
/// clips, which the sticker screen and the sticker tutorial follow.
/// </summary>
public class UpgradeScreenManager : MonoBehaviour
{
	public static UpgradeScreenManager instance;

	public Animator animator;
	/// <summary>
	/// The heroine buttons' colliders, Blossom, Bubbles then Buttercup.
	/// </summary>
	public Collider[] ppGirlBtnColliders;
	/// <summary>
	/// The arrows over the heroine buttons, in the same order.
	/// </summary>
	public GameObject[] ppGirlTapArrows;
	/// <summary>
	/// Buttons the sticker tutorial shows one at a time; the last is the next button.
	/// </summary>
	public GameObject[] tutorialButtons;
	public TextMeshPro tapToUpgradeTMP;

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

	void OnClickBlossom()
	{
		OpenStickerScreen(CharacterName.Blossom);
	}

	void OnClickBubbles()
	{
		OpenStickerScreen(CharacterName.Bubbles);
	}

	void OnClickButtercup()
	{
		OpenStickerScreen(CharacterName.Buttercup);
	}

	void OnClickBack()
	{
		StopCoroutine("CloseStickerScreen");
		StartCoroutine("CloseStickerScreen");
	}

	/// <summary>
	/// Plays the heroine's selection clip and fills the sticker screen with her phone.
	/// </summary>
	public void OpenStickerScreen(CharacterName ppgirlName)
	{
		animator.Play("tapToUpgrade_select_" + ClipName(ppgirlName));
		StickerScreenManager.instance.SetupScreenForPPGirl(ppgirlName);
		StickerInfo.instance.AnimateInToPosition();
	}

	/// <summary>
	/// The shown heroine's outro plays to its end, then the upgrade screen's intro.
	/// </summary>
	IEnumerator CloseStickerScreen()
	{
		string outro = "stickerScreen_" + ClipName(CurrentPPGirlName()) + "_outro";
		animator.Play(outro);
		StickerInfo.instance.AnimateOut();

		yield return new WaitForEndOfFrame();

		while (animator.GetCurrentAnimatorStateInfo(0).IsName(outro) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
		{
			yield return new WaitForEndOfFrame();
		}

		animator.Play("tapToUpgrade_intro");
	}

	CharacterName CurrentPPGirlName()
	{
		switch (StickerScreenManager.instance.currentPPGirl)
		{
			case StickerPPGirlRestriction.Bubbles:
				return CharacterName.Bubbles;
			case StickerPPGirlRestriction.Buttercup:
				return CharacterName.Buttercup;
			default:
				return CharacterName.Blossom;
		}
	}

	/// <summary>
	/// The screen's clips spell Blossom "blossum".
	/// </summary>
	static string ClipName(CharacterName ppgirlName)
	{
		if (ppgirlName == CharacterName.Blossom)
		{
			return "blossum";
		}
		return ppgirlName.ToString().ToLower();
	}
}

/*
 * Drives one chapter-select button shown in both a portrait and a landscape layout, keeping both
 * layouts in step. UpdateForChapterNumber first resets the button to its unlocked look and applies
 * chapter 1 to 4 art and names. It then overwrites that with a locked appearance when the chapter
 * is not unlocked. PlayEnable and PlayDisable restart the button's animator states, and PlayEnable
 * also plays a sound.
 */
using System;
using UnityEngine;

public class ChapterButton : MonoBehaviour
{
	public Animator animator;
	
	public BoxCollider portraitBtnCollider;
	public tk2dSprite portraitBGSprite;
	public tk2dSprite portraitLockSprite;
	public TMPro.TextMeshPro portaitChapterName;
	public TMPro.TextMeshPro portaitChapterNumber;
	public TMPro.TextMeshPro portaitChapterStats;
	
	public BoxCollider landscapeBtnCollider;
	public tk2dSprite landscapeBGSprite;
	public tk2dSprite landscapeLockSprite;
	public TMPro.TextMeshPro landscapeChapterName;
	public TMPro.TextMeshPro landscapeChapterNumber;
	public TMPro.TextMeshPro landscapeChapterStats;
	
	public void UpdateForChapterNumber(int chapterNumber)
	{
		bool chapterUnlocked = StageData.ChapterUnlocked(chapterNumber);
		// The A+ count is shown against a fixed total of 13, so a count of 5 becomes "5/13 ".
		portaitChapterStats.text = StageData.GetTotalAPlusForChapter(chapterNumber) + "/13 ";
		landscapeChapterStats.text = StageData.GetTotalAPlusForChapter(chapterNumber) + "/13 ";
		if(chapterUnlocked)
		{
			landscapeChapterStats.gameObject.SetActive(true);
			portaitChapterStats.gameObject.SetActive(true);
		}
		// Reset to the unlocked state so that a locked look from an earlier call on this button is
		// undone; the locked branch below reverses these same settings.
		portraitBtnCollider.enabled = true;
		landscapeBtnCollider.enabled = true;
		landscapeLockSprite.gameObject.SetActive(false);
		portraitLockSprite.gameObject.SetActive(false);
		portraitBGSprite.color = new Color(1f,1f,1f);
		landscapeBGSprite.color = new Color(1f,1f,1f);
		
		
		// Chapter numbers outside 1 to 4 match no branch and keep whatever sprites and names were
		// set before.
		if(chapterNumber == 1)
		{
			portraitBGSprite.SetSprite("menu_chsel_SU_stage_townsville");
			landscapeBGSprite.SetSprite("menu_chsel_SP_stage_townsville");
			landscapeChapterName.text = portaitChapterName.text = StageData.StageNameForChapter(1);
		}
		if(chapterNumber == 2)
		{
			portraitBGSprite.SetSprite("menu_chsel_SU_stage_school");
			landscapeBGSprite.SetSprite("menu_chsel_SP_stage_school");
			landscapeChapterName.text = portaitChapterName.text = StageData.StageNameForChapter(2);
		}
		if(chapterNumber == 3) {
			portraitBGSprite.SetSprite("menu_chsel_SU_stage_monsterisland");
			landscapeBGSprite.SetSprite("menu_chsel_SP_stage_monsterisland");
			landscapeChapterName.text = portaitChapterName.text = StageData.StageNameForChapter(3);
		}
		if(chapterNumber == 4)
		{
			portraitBGSprite.SetSprite("menu_chsel_SU_stage_proflab");
			landscapeBGSprite.SetSprite("menu_chsel_SP_stage_proflab");
			landscapeChapterName.text = portaitChapterName.text = StageData.StageNameForChapter(4);
		}
		
		// The "#" in the localized chapter label is replaced by the number, so chapter 3 fills "#"
		// with "3".
		landscapeChapterNumber.text = Language.Get("CHAPTER", "MENUS,GUI").Replace("#",chapterNumber.ToString());
		portaitChapterNumber.text = Language.Get("CHAPTER", "MENUS,GUI").Replace("#",chapterNumber.ToString());
		
		if(!chapterUnlocked)
		{
			// Runs last, so it overrides the stats, name, colliders and tint set above; the hidden
			// name shows as "???".
			landscapeLockSprite.gameObject.SetActive(true);
			portraitLockSprite.gameObject.SetActive(true);
			portaitChapterStats.text = string.Empty;
			landscapeChapterStats.text = string.Empty;
			landscapeChapterStats.gameObject.SetActive(false);
			portaitChapterStats.gameObject.SetActive(false);
			landscapeChapterName.text = portaitChapterName.text = "???";
			portraitBtnCollider.enabled = false;
			landscapeBtnCollider.enabled = false;
			portraitBGSprite.color = new Color(155f/255f, 24/255f, 128/255f);
			landscapeBGSprite.color = new Color(155f/255f, 24/255f, 128/255f);
		}
	}
	
	public void PlayEnable()
	{
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_menu_chapterbuttonscaleup", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		// Plays on layer 0 from normalized time 0, so the animation restarts even if that state is
		// already playing.
		animator.Play("CS_chapButton_enable", 0, 0f);
	}
	
	public void PlayDisable()
	{
		animator.Play("CS_chapButton_disable", 0, 0f);
	}
}

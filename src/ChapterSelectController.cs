using UnityEngine;
using System.Collections;

/// <summary>
/// The chapter select screen: fills each chapter button for its chapter (lock, name, A+ count).
/// Coming from the title screen, the buttons scale in one after the other.
/// </summary>
public class ChapterSelectController : MonoBehaviour
{
	/// <summary>
	/// Set by the title screen before it loads this scene; read and cleared on Start.
	/// </summary>
	public static bool fromTitleScreen;

	/// <summary>
	/// Chapter 1 first.
	/// </summary>
	public ChapterButton[] chapterButtons;
	public float buttonEnableInterval;

	void Start()
	{
		for (int i = 0; i < chapterButtons.Length; i++)
		{
			chapterButtons[i].UpdateForChapterNumber(i + 1);
		}

		if (fromTitleScreen)
		{
			StartCoroutine(EnableButtonsInTurn());
		}
		fromTitleScreen = false;
	}

	IEnumerator EnableButtonsInTurn()
	{
		for (int i = 0; i < chapterButtons.Length; i++)
		{
			chapterButtons[i].PlayEnable();
			yield return new WaitForSeconds(buttonEnableInterval);
		}
	}
}

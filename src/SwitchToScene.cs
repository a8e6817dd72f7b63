/*
 * Loads the named scene on call, setting ChapterSelectController.fromTitleScreen when the target
 * is ChapterSelect.
 */
using UnityEngine;

public class SwitchToScene : MonoBehaviour
{
	public string levelNameToSwitchTo = "MainMenu";

	public void SwitchTo()
	{
		if (levelNameToSwitchTo.Equals("ChapterSelect"))
		{
			ChapterSelectController.fromTitleScreen = true;
		}

		Application.LoadLevel(levelNameToSwitchTo);
	}
}

using UnityEngine;
using System.Collections;

/// <summary>
/// A short-lived helper that carries the tutorial into the lessons of one play mode: after its
/// delay it asks the player to turn the device until the game is in that mode, locks the
/// orientation there and starts the mode's first lesson, then removes itself. The first mode a
/// player is taken into is saved as GAME_FIRST_MODE_CHOSEN; stage 1-2 teaches the other one.
/// </summary>
public class TutorialHelper : MonoBehaviour
{
	private float delay;

	public void SetDelay(float delay)
	{
		this.delay = delay;
	}

	public void ChooseActionMode()
	{
		StartCoroutine(ChooseMode(GameMode.Action));
	}

	public void ChoosePuzzleMode()
	{
		StartCoroutine(ChooseMode(GameMode.Puzzle));
	}

	IEnumerator ChooseMode(GameMode mode)
	{
		yield return new WaitForSeconds(delay);

		if (GameModeManager.instance.gameMode != mode)
		{
			ScreenOrientationManager.instance.lockOrientation = false;
			// The prompt shown is the one for the mode being left.
			GameUI.instance.ShowRotateDevice(true, mode == GameMode.Action);
			GameUI.instance.ShowTutorialBannerWithText("FLIP_DEVICE_MODE_CHANGE");

			while (GameModeManager.instance.gameMode != mode)
			{
				yield return new WaitForEndOfFrame();
			}

			GameUI.instance.ShowRotateDevice(false);
			GameUI.instance.HideTutorialBanner();
		}

		ScreenOrientationManager.instance.lockOrientation = true;

		if (string.IsNullOrEmpty(SaveUtility.GetString("GAME_FIRST_MODE_CHOSEN")))
		{
			SaveUtility.SetString("GAME_FIRST_MODE_CHOSEN", mode.ToString());
		}

		// On the first stage the heroine of the mode is introduced first; later, the lessons
		// start at once.
		if (SpawnerManager.stageID == Stage.ID_01_01)
		{
			Tutorial.instance.SetTutorial(mode == GameMode.Action ? Tutorial.Step.part_1_3a : Tutorial.Step.part_1_3b);
		}
		else
		{
			Tutorial.instance.SetTutorial(mode == GameMode.Action ? Tutorial.Step.part_1_5a : Tutorial.Step.part_1_5b);
		}

		Destroy(gameObject);
	}
}

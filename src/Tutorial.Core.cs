using UnityEngine;
using System.Collections;

/// <summary>
/// The part of the tutorial that runs it: the singleton, the current step and the coroutine each
/// step starts, the player's taps, and the waits on the tutorial banner. The other parts of the
/// class hold the lessons themselves. The tutorial object is made by code, not by a scene, so its
/// settings have their values here.
/// </summary>
public partial class Tutorial : MonoBehaviour
{
	#region Fields

	private static Tutorial _instance;

	public Step currentStep = Step.None;

	/// <summary>
	/// The giant that last spawned; the BigEnemy step stages its entrance.
	/// </summary>
	[HideInInspector]
	public GiantEnemyActor giantEnemyActor;

	/// <summary>
	/// Set by any tap of the player; the lessons clear it before waiting for a new tap.
	/// </summary>
	[HideInInspector]
	public bool inputDirty;

	/// <summary>
	/// Set once the stage 1-2 mode change dialogue has played, so the lesson that follows does not
	/// play its own intro again.
	/// </summary>
	[HideInInspector]
	public bool playedStage2Intro;

	/// <summary>
	/// The turn of stage 1-3 on which the professor first comes in.
	/// </summary>
	public int stage3Prof1Turn = 5;

	/// <summary>
	/// Seconds a banner stays up before a tap may close it, so it is read first.
	/// </summary>
	private float bannerInputDelay = 1f;

	/// <summary>
	/// The second tap of a double tap must come within this many seconds of the first, and both
	/// within doubleTapRadius screen pixels (on the 1024x768 reference screen) of the target.
	/// </summary>
	private float doubleTapInterval = 0.4f;
	private float doubleTapRadius = 100f;

	private bool alreadyPreloadedDialogue;
	private bool rotatedDuringDialogue;
	private Coroutine faceTargetRoutine;
	private Point counteredEnemyPoint;
	private Point otherEnemyPoint;

	#endregion

	#region Unity Functions

	void Update()
	{
		if (InputHelper.GetButtonDown(0))
		{
			inputDirty = true;
		}
	}

	#endregion

	#region Steps

	/// <summary>
	/// Makes the step current and starts its coroutine. A lesson that is still running when it
	/// moves on keeps running to its end. None, part_1_3a_2 and part_1_6a start nothing.
	/// </summary>
	public void SetTutorial(Step step)
	{
		currentStep = step;

		switch (step)
		{
			case Step.part_1_1:
				StartCoroutine("StartIntro");
				break;
			case Step.part_1_1b:
				StartCoroutine("StartStage2");
				break;
			case Step.part_1_2:
				StartCoroutine("StartChooseMode");
				break;
			case Step.part_1_3a:
				StartCoroutine(StartHeroineArrival(CharacterName.Buttercup, Step.part_1_4a));
				break;
			case Step.part_1_3b:
				StartCoroutine(StartHeroineArrival(CharacterName.Blossom, Step.part_1_4b));
				break;
			case Step.part_1_4a:
				StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_BUTTERCUP", GameUI.instance, GameUI.instance.gameObject.transform));
				break;
			case Step.part_1_4b:
				StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_BLOSSOM", GameUI.instance, GameUI.instance.gameObject.transform));
				break;
			case Step.part_1_5a:
				StartCoroutine("StartActionModeSetup");
				break;
			case Step.part_1_5b:
				StartCoroutine("StartPuzzleMode");
				break;
			case Step.part_1_7a:
				StartCoroutine("StartSwipeToMove");
				break;
			case Step.part_1_8a:
				StartCoroutine("StartActionMode");
				break;
			case Step.part_1_9a:
				StartCoroutine("StartActionModePart2");
				break;
			case Step.part_1_10a:
				StartCoroutine("StartActionModePart3");
				break;
			case Step.part_1_11a:
				StartCoroutine("StartActionModePart4");
				break;
			case Step.part_1_12a:
				StartCoroutine("StartActionModePart5");
				break;
			case Step.part_1_13a:
				StartCoroutine("StartActionModePart6");
				break;
			case Step.part_1_14a:
				StartCoroutine("StartActionModePart7");
				break;
			case Step.part_1_15a:
				StartCoroutine("StartActionModePart8");
				break;
			case Step.part_3_1:
				StartCoroutine("StartLevel3");
				break;
			case Step.part_3_2:
				StartCoroutine("StartStickerTutorial");
				break;
			case Step.part_4_1:
				StartCoroutine("StartLevel4");
				break;
			case Step.BigEnemy:
				StartCoroutine("StartBigEnemy");
				break;
		}
	}

	/// <summary>
	/// Stage 1-1 opens with the professor's intro, which ends by asking how to hold the device. The
	/// end of each intro conversation moves the tutorial on through HandleEndedConversation.
	/// </summary>
	private IEnumerator StartIntro()
	{
		yield return new WaitForSeconds(1f);

		StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_CHOOSE_MODE", GameUI.instance, GameUI.instance.gameObject.transform));
		DialogueSystem.Instance.EndConversation += HandleEndedConversation;
	}

	/// <summary>
	/// Stage 1-2 brings all three heroines in; the practice of the first mode is run beside this.
	/// </summary>
	private IEnumerator StartStage2()
	{
		yield return new WaitForEndOfFrame();
		SpawnerManager.instance.StartArrival();
	}

	/// <summary>
	/// The way the player holds the device when the intro ends is the mode she chose.
	/// </summary>
	private IEnumerator StartChooseMode()
	{
		yield return new WaitForEndOfFrame();

		GameObject tutorialHelperTemp = new GameObject("TutorialHelperTemp");
		TutorialHelper tutorialHelper = tutorialHelperTemp.AddComponent<TutorialHelper>();
		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			tutorialHelper.ChooseActionMode();
		}
		else
		{
			tutorialHelper.ChoosePuzzleMode();
		}
	}

	/// <summary>
	/// The heroine of the chosen mode flies in alone before she introduces herself; the other two
	/// stay away until their lessons bring them in.
	/// </summary>
	private IEnumerator StartHeroineArrival(CharacterName ppgirlName, Step nextStep)
	{
		yield return new WaitForEndOfFrame();
		foreach (PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs)
		{
			if (ppgirl.characterName != ppgirlName)
			{
				ppgirl.gameObject.SetActive(false);
			}
		}
		PPGirl ppgirlArriving = SpawnerManager.instance.GetPPGirlNamed(ppgirlName);
		SpawnerManager.instance.StartSingleGirlArrival(ppgirlName, false);
		PPGirlSelector.SetActiveGirl(ppgirlArriving, true);

		// She has arrived once she stands on her start position.
		yield return new WaitForEndOfFrame();
		while (ppgirlArriving.transform.position != ppgirlArriving.ppGirlController.startPos)
		{
			yield return new WaitForEndOfFrame();
		}
		SetTutorial(nextStep);
	}

	/// <summary>
	/// The first action lessons are Buttercup's alone: the other two leave the stage until she has
	/// shown how to fight.
	/// </summary>
	private IEnumerator StartActionModeSetup()
	{
		ScreenOrientationManager.instance.lockOrientation = true;
		yield return new WaitForEndOfFrame();

		PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).gameObject.SetActive(false);
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).gameObject.SetActive(false);

		// As in the puzzle lessons, the selector is unlocked and shown: the later lessons have the
		// player tap the other heroines to select them.
		PPGirlSelector.SetSelectorLocked(false);
		PPGirlSelector.SetSelectorVisible(true);
		PPGirlSelector.SetActiveGirl(buttercup);

		// Her input opens for the swipe lesson; the lessons close it again for their scripted parts.
		SpawnerManager.instance.finishedLoading = true;
		SetTutorial(Step.part_1_7a);
	}

	#endregion

	#region Helpers

	private void PlayCompleteTaskSound()
	{
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_tutorial_taskcomplete", GFAudioManager.SFX_GROUP);
	}

	/// <summary>
	/// Waits until the banner has been up bannerInputDelay seconds, then for a tap. It counts
	/// unscaled time, as the game is often frozen while a banner waits.
	/// </summary>
	private IEnumerator WaitForBannerInputAfterDelay()
	{
		float waited = 0f;
		while (waited < bannerInputDelay)
		{
			waited += Time.unscaledDeltaTime;
			yield return null;
		}

		inputDirty = false;
		while (!inputDirty)
		{
			yield return null;
		}
		inputDirty = false;
	}

	/// <summary>
	/// Like WaitForBannerInputAfterDelay, but waits for a double tap on the given screen point.
	/// </summary>
	private IEnumerator WaitForBannerDoubleTapInputAfterDelay(Vector3 screenPosition)
	{
		float waited = 0f;
		while (waited < bannerInputDelay)
		{
			waited += Time.unscaledDeltaTime;
			yield return null;
		}

		float lastTapTime = -1f;
		bool doubleTapped = false;
		while (!doubleTapped)
		{
			if (InputHelper.GetButtonDown(0))
			{
				Vector3 tapPosition = InputHelper.GetPosition(0);
				float dx = tapPosition.x - screenPosition.x;
				float dy = tapPosition.y - screenPosition.y;
				// A tap off the target starts the double tap over.
				if (Mathf.Sqrt(dx * dx + dy * dy) > doubleTapRadius * InputHelper.GetInputScale())
				{
					lastTapTime = -1f;
				}
				else if (lastTapTime >= 0f && Time.unscaledTime - lastTapTime <= doubleTapInterval)
				{
					doubleTapped = true;
				}
				else
				{
					lastTapTime = Time.unscaledTime;
				}
			}
			yield return null;
		}
		inputDirty = false;
	}

	#endregion
}

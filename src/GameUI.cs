/*
 * A single-instance HUD controller that toggles groups of in-game objects for pause, game over,
 * win and upgrade states. It also sequences the tutorial banner's animator and handles the retry,
 * exit, music and sfx buttons. Start subscribes to game-mode and locked-orientation events, then
 * applies the saved audio toggles from PlayerPrefs and picks pause-button sprites per mode. The
 * pause, game-over and music paths raise musicStatusChanged with the resulting music level so
 * outside listeners can follow it. Banner swaps go through coroutines that let the outro clip pass
 * 40% before the next step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Colorful;
using TMPro;
using DG.Tweening;

public class GameUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; OnDestroy clears it only while it still points at this object, so a newer
	/// instance is not wiped.
	/// </summary>
	public static GameUI instance;

	/// <summary>
	/// Carries a music level: 0 when music is off, 0.4 while paused or on game over with music on,
	/// and 1 otherwise.
	/// </summary>
	public event System.Action<float> musicStatusChanged;

	public Camera cameraUnity { get; set; }
	public tk2dCamera cameraTk2d;
	public EverythingNiceBar enBar;

	public GameObject[] pausedItems;
	public GameObject[] gameOverItems;
	public GameObject[] gameWonHideItems;
	public GameObject[] InGameItems;
	public GameObject[] TapToUpgradeTurnOff;
	public GameObject musicGroup;
	public GameObject sfxGroup;
	public GameObject whiteOverlay;
	public GameObject pickleCounter;
	public GameObject arrowGUIPointer;
	public GameObject rotateDeviceAction;
	public GameObject rotateDevicePuzzle;
	public GameObject counterTap;
	public GameObject counterSwipe;
	public GameObject counterTapOrSwipe;
	public GameObject tutorialBanner;
	public GameObject tutorialBannerBtn;
	public Animator tutorialBannerAnimator;
	public TextMeshPro tutorialBannerText;
	public TextMeshPro pausedStageText;
	public CinemaBars cinemaBarsTop;
	public CinemaBars cinemaBarsBottom;
	public ProfessorHand profHand;
	public tk2dSprite pauseButtonSprite;
	public tk2dSlicedSprite pauseButtonBackingSprite;
	public GameObject progressBarHideGroup;
	public tk2dCameraAnchor middleCenterAnchor;

	private int flipCount;
	private int flipMin = 3;
	private int flipMax = 6;
	/// <summary>
	/// Makes OnClickRetry and OnClickExit ignore further taps once a load has started.
	/// </summary>
	private bool loadingLevel;
	/// <summary>
	/// Snapshot of puzzle dotted-line state taken by ShowCinemaBars and restored by HideCinemaBars.
	/// A second Show before Hide overwrites it with the already-hidden state.
	/// </summary>
	private bool dottedLinesPreviouslyShown;
	private bool dottedLinesPreviouslyLocked;
	/// <summary>
	/// Kept in a field so a deferred banner swap uses the offset of the latest request.
	/// </summary>
	private Vector3 tutorialTextOffset = Vector3.zero;

	private Coroutine tutorialBannerRoutine;
	/// <summary>
	/// In-game items that were active when pausing; unpausing re-enables only these.
	/// </summary>
	private List<GameObject> previousObjectsOn = new List<GameObject>();

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		// The orientation manager may already be gone during teardown, hence the null check.
		if(ScreenOrientationManager.instance != null)
			ScreenOrientationManager.instance.LockedOrientationCheck -= HandleLockedOrientationCheck;

		// Drops all subscribers so none keep this destroyed object reachable.
		musicStatusChanged = null;

		if(instance != null && instance == this)
		{
			instance = null;
		}
	}

	private IEnumerator Start()
	{
		cameraUnity = GetComponent<Camera>();
		GetComponent<Glitch>().enabled = false;
		GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
		ScreenOrientationManager.instance.LockedOrientationCheck += HandleLockedOrientationCheck;
		// Waiting to the end of the first frame lets other objects subscribe in their own Start
		// before the initial music status is raised.
		yield return new WaitForEndOfFrame();

		// GetInt returns 0 for a missing key, so music and sfx start on by default.
		UpdateMusic(PlayerPrefs.GetInt("Game_Music_Off"));
		UpdateSfx(PlayerPrefs.GetInt("Game_Sfx_Off"));

		if(musicStatusChanged != null)
			musicStatusChanged(PlayerPrefs.GetInt("Game_Music_Off") == 1 ? 0f : 1f);

		if(GameModeManager.instance.gameMode == GameMode.Action)
		{
			pauseButtonSprite.SetSprite("gui_pause-button-spice");
			pauseButtonBackingSprite.SetSprite("gui_pause-backing-spice");
		}
		else
		{
			pauseButtonSprite.SetSprite("gui_pause-button-sugar");
			pauseButtonBackingSprite.SetSprite("gui_pause-backing-sugar");
		}

		pausedStageText.text = StageData.GetNameForStageID(SpawnerManager.stageID);
	}

	/// <summary>
	/// Reads the saved total, adds one, saves it and reports it as a leaderboard score. For
	/// example, 41 stored becomes 42 both saved and reported.
	/// </summary>
	private void IncrementAndReportFlipData()
	{
		int flips = SaveUtility.GetInt("GAME_TOTAL_FLIPS");

		flips++;

		SaveUtility.SetInt("GAME_TOTAL_FLIPS", flips, false);

		SocialSystem.ReportScore("PPG_LDB_FLIPS", flips);
	}

	private void HandleGameModeChanged(GameMode newGameMode)
	{
		if(newGameMode == GameMode.Action)
		{
			pauseButtonSprite.SetSprite("gui_pause-button-spice");
			pauseButtonBackingSprite.SetSprite("gui_pause-backing-spice");
		}
		else
		{
			pauseButtonSprite.SetSprite("gui_pause-button-sugar");
			pauseButtonBackingSprite.SetSprite("gui_pause-backing-sugar");
		}
	}

	private void HandleLockedOrientationCheck(DeviceOrientation orientation, DeviceOrientation curOrientation)
	{
		// The rotate prompt shows when the first orientation and the current one are in different
		// families (landscape vs portrait) and hides when they match. Values such as FaceUp match
		// no branch and leave the prompt as it was. The action-mode prompt is used, since
		// puzzleMode is left at false.
		if( (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) && (curOrientation == DeviceOrientation.Portrait || curOrientation == DeviceOrientation.PortraitUpsideDown) )
		{
			ShowRotateDevice(true);
		}
		else if( (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown) && (curOrientation == DeviceOrientation.Portrait || curOrientation == DeviceOrientation.PortraitUpsideDown) )
		{
			ShowRotateDevice(false);
		}

		if( (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown) && (curOrientation == DeviceOrientation.LandscapeLeft || curOrientation == DeviceOrientation.LandscapeRight) )
		{
			ShowRotateDevice(true);
		}
		else if( (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) && (curOrientation == DeviceOrientation.LandscapeLeft || curOrientation == DeviceOrientation.LandscapeRight) )
		{
			ShowRotateDevice(false);
		}
	}

	private void Update()
	{

		// Key 0 sets the bar to 100 and calls ShowBar(false); key 9 calls ShowBar(true) and
		// refreshes the fill.
		if(Input.GetKeyDown(KeyCode.Alpha0))
		{
			enBar.CurrentEN = 100;
			enBar.ShowBar(false);
		}
		if(Input.GetKeyDown(KeyCode.Alpha9))
		{
			enBar.ShowBar(true);
			enBar.UpdateBarFill(false);
		}
	}

	public void ShowPauseScreen(bool visible)
	{
		foreach(GameObject go in pausedItems)
		{
			go.SetActive(visible);
		}

		// Cleared only when pausing, so the snapshot survives until the matching unpause.
		if(visible) previousObjectsOn.Clear();

		foreach(GameObject go in InGameItems)
		{
			if(visible)
			{
				if(go.activeSelf) previousObjectsOn.Add(go);

				go.SetActive(!visible);
			}
			else
			{
				// Items that were hidden before the pause stay hidden.
				if(previousObjectsOn.Contains(go))
					go.SetActive(true);
			}
		}

		GFAudioManager.instance.SetGroupVolume(GFAudioManager.MUSIC_GROUP, visible == true ? 0.4f : 1f);

		if(musicStatusChanged != null)
		{
			int musicOff = PlayerPrefs.GetInt("Game_Music_Off");
			// Example: paused with music on gives 0.4, resumed gives 1; with music off both give
			// 0.
			musicStatusChanged(visible == true ? (musicOff == 1 ? 0f : 0.4f) : (musicOff == 1 ? 0f : 1f));
		}
	}

	public void TurnOffItemsForUpgrade()
	{
		foreach(GameObject go in TapToUpgradeTurnOff)
		{
			go.SetActive(false);
		}
	}

	public void ShowGameOverItems(bool visible)
	{
		// Unlike pause, all InGameItems are toggled without a snapshot, so reversing this
		// re-enables every one of them.
		GameController.instance.gameOver = visible;

		foreach(GameObject go in gameOverItems)
		{
			go.SetActive(visible);
		}

		foreach(GameObject go in InGameItems)
		{
			go.SetActive(!visible);
		}

		GFAudioManager.instance.SetGroupVolume(GFAudioManager.MUSIC_GROUP, visible == true ? 0.4f : 1f);

		if(musicStatusChanged != null)
		{
			int musicOff = PlayerPrefs.GetInt("Game_Music_Off");
			musicStatusChanged(visible == true ? (musicOff == 1 ? 0f : 0.4f) : (musicOff == 1 ? 0f : 1f));
		}

		// The bar's items are removed, the bar is hidden, and further filling is blocked.
		if(EverythingNiceBar.instance != null)
		{
			EverythingNiceBar.instance.RemoveEverythingNiceItems();
			EverythingNiceBar.instance.HideBar(true);
			EverythingNiceBar.instance.SetAllowedToFill(false);
		}
	}

	public void DisplayInGameItems(bool visible)
	{
		foreach(GameObject go in InGameItems)
		{
			go.SetActive(visible);
		}
	}

	public void ShowAllInGameButComboMeter(bool show)
	{
		foreach(GameObject go in InGameItems)
		{
			// These helpers match children by GameObject name, so renaming "ComboMeter",
			// "ScoreCounter", "PauseButtonGroup" or "AbilityBars" in the scene silently breaks
			// them.
			if(go.name != "ComboMeter") go.SetActive(show);
		}
	}

	public void ShowScoreMeter(bool show)
	{
		foreach(GameObject go in InGameItems)
		{
			if(go.name == "ScoreCounter") go.SetActive(show);
		}
	}

	public void ShowPauseButton(bool show)
	{
		foreach(GameObject go in InGameItems)
		{
			if(go.name == "PauseButtonGroup") go.SetActive(show);
		}
	}

	public void MoveGameWonHideItems()
	{
		for (int i = 0; i < gameWonHideItems.Length; i++)
		{
			GameObject go = gameWonHideItems[i];
			// Each item rises 140 world units over one second and is deactivated when the tween
			// completes.
			go.transform.DOMoveY(go.transform.position.y + 140f, 1f).OnComplete(() => { go.SetActive(false); });
		}
	}

	public void HideComboMeter()
	{
		foreach(GameObject go in InGameItems)
		{
			if(go.name == "ComboMeter") 
			{
				go.SetActive(false);
			}
		}
	}

	public void ShowComboMeter()
	{
		foreach(GameObject go in InGameItems)
		{
			if(go.name == "ComboMeter") 
			{
				go.SetActive(true);
			}
		}
	}

	public void HideAbilityBar()
	{
		for (int i = 0; i < InGameItems.Length; i++)
		{
			GameObject go = InGameItems[i];

			if(go.name == "AbilityBars") 
			{
				GameObject itemDummy = go;
				// Slides to local y 100 over half a second, then deactivates. ShowAbilityBar
				// reactivates it first so the slide back to 0 is visible.
				go.transform.DOLocalMoveY(100f, .5f).SetEase(Ease.InQuad).OnComplete(() => { itemDummy.SetActive(false); });
			}
		}
	}

	public void ShowAbilityBar()
	{
		for (int i = 0; i < InGameItems.Length; i++)
		{
			GameObject go = InGameItems[i];

			if(go.name == "AbilityBars") 
			{
				go.SetActive(true);
				go.transform.DOLocalMoveY(0f, .5f).SetEase(Ease.OutQuad);
			}
		}
	}

	public void ShowCinemaBars(float t)
	{
		if(cinemaBarsTop) cinemaBarsTop.ShowCinemaBars(t);
		if(cinemaBarsBottom) cinemaBarsBottom.ShowCinemaBars(t);

		// In puzzle mode, dotted lines are hidden and disallowed during the cinematic, and the
		// prior state is saved for HideCinemaBars.
		if(GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			dottedLinesPreviouslyShown = PuzzleModeController.instance.ShowingDottedLines();
			dottedLinesPreviouslyLocked = PuzzleModeController.instance.allowDottedLines;
			PuzzleModeController.instance.allowDottedLines = false;
			PuzzleModeController.instance.HideDottedLines();
		}
	}

	public void HideCinemaBars(float t, float delay = 0)
	{
		if(cinemaBarsTop) cinemaBarsTop.HideCinemaBars(t, delay);
		if(cinemaBarsBottom) cinemaBarsBottom.HideCinemaBars(t, delay);

		if(GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			PuzzleModeController.instance.allowDottedLines = dottedLinesPreviouslyLocked;
			
			if(dottedLinesPreviouslyShown)
			{
				PuzzleModeController.instance.ShowDottedLinesOnSelectedPPG();
			}
		}
	}

	public void ShowTutorialBannerWithText(string key, bool showButton = false, Vector3 offset = default(Vector3))
	{
		// Looks the key up in the TUTORIALS section.
		string text = Language.Get(key, "TUTORIALS");

		tutorialBanner.SetActive(true);
		// Cancels a pending hide. The string overload is needed because HideTutorialBanner starts
		// that coroutine by name.
		StopCoroutine("TutorialBannerOutroCheck");

		tutorialTextOffset = offset;

		if(showButton == true)
		{
			tutorialBannerBtn.SetActive(true);
		}
		else
		{
			tutorialBannerBtn.SetActive(false);
		}

		// The new text is swapped in at once unless the banner is in its intro or loop state. In
		// those states a coroutine plays the outro first, so the old text leaves before the new
		// one enters.
		if((!tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("TutorialBanner_Intro")
			&& !tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("TutorialBanner_Loop"))
			|| (tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("TutorialBanner_outro")
			 	&& tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.5f))
		{
			tutorialBanner.transform.localPosition = tutorialTextOffset;
			tutorialBannerText.text = text;
			tutorialBannerAnimator.Play("TutorialBanner_Intro", 0, 0f);

		}
		else
		{
			// Only the latest request's swap stays pending.
			if(tutorialBannerRoutine != null)StopCoroutine(tutorialBannerRoutine);
			tutorialBannerRoutine = StartCoroutine(TutorialBannerOutroIntro(text));
		}
	}

	public void HideTutorialBanner()
	{
		StopCoroutine("TutorialBannerOutroCheck");
		StartCoroutine("TutorialBannerOutroCheck");
	}

	private IEnumerator TutorialBannerOutroIntro(string text)
	{
		// If the outro is not already running, it is started. Either way the coroutine waits until
		// the outro is 40% through, or has left that state, before playing the intro with the new
		// text.
		if(!tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("TutorialBanner_outro"))
		{
			tutorialBannerAnimator.Play("TutorialBanner_outro");

			// Play takes effect on the animator's next update; checking state this frame would
			// still report the old clip.
			yield return new WaitForEndOfFrame();

			while(tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("TutorialBanner_outro") && tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.4f)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		else
		{
			while(tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("TutorialBanner_outro") && tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.4f)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		tutorialBannerText.text = text;
		tutorialBanner.transform.localPosition = tutorialTextOffset;
		tutorialBannerAnimator.Play("TutorialBanner_Intro", 0, 0f);
		tutorialBannerRoutine = null;
	}

	private IEnumerator TutorialBannerOutroCheck()
	{
		// Restarts the outro from its start and deactivates the banner once it is 40% through or
		// has left that state.
		tutorialBannerAnimator.Play("TutorialBanner_outro", 0, 0f);

		yield return new WaitForEndOfFrame();

		while(tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("TutorialBanner_outro") && tutorialBannerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.4f)
		{
			yield return new WaitForEndOfFrame();
		}

		tutorialBanner.SetActive(false);
	}

	public bool TutorialBannerPlayingLoop()
	{
		return tutorialBannerAnimator.IsName("TutorialBanner_Loop");
	}

	public void OnClickResume()
	{
		Pause.instance.Resume();
	}

	public void OnClickRetry()
	{
		if(loadingLevel == true) return;
		loadingLevel = true;
		// Time.timeScale is global and carries over scene loads, so it is reset to normal first.
		Time.timeScale = 1f;

		TimerManager.ClearAllTimers();

		// retryDirty is true only for these two stages and false for all others.
		if(SpawnerManager.stageID == Stage.ID_01_10 || SpawnerManager.stageID == Stage.ID_03_10)
		{
			MojoMechActor.retryDirty = true;
		}
		else
		{
			MojoMechActor.retryDirty = false;
		}

		// Reloads the current scene by name.
		Loading.LoadLevel(Application.loadedLevelName);
	}

	public void OnClickExit()
	{
		if(loadingLevel == true) return;
		loadingLevel = true;
		Time.timeScale = 1f;

		TimerManager.ClearAllTimers();

		MojoMechActor.retryDirty = false;
		// Clears the stored stage before returning to chapter select.
		Loading.stage = string.Empty;
		Loading.LoadLevel("ChapterSelect");
	}

	public void OnClickMusic()
	{
		// Flips the stored flag between 1 and 0. A missing key reads as 0 (on), so the first tap
		// turns music off.
		int musicOff = PlayerPrefs.GetInt("Game_Music_Off");

		if(musicOff == 1)
		{
			PlayerPrefs.SetInt("Game_Music_Off", 0);
			UpdateMusic(0);
		}
		else
		{
			PlayerPrefs.SetInt("Game_Music_Off", 1);
			UpdateMusic(1);
		}
	}

	public void OnClickSfx()
	{
		int sfxOff = PlayerPrefs.GetInt("Game_Sfx_Off");

		if(sfxOff == 1)
		{
			PlayerPrefs.SetInt("Game_Sfx_Off", 0);
			UpdateSfx(0);
		}
		else
		{
			PlayerPrefs.SetInt("Game_Sfx_Off", 1);
			UpdateSfx(1);
		}
	}

	/// <summary>
	/// Hiding clears both prompts; showing enables exactly one, chosen by puzzleMode.
	/// </summary>
	public void ShowRotateDevice(bool show, bool puzzleMode = false)
	{
		if(!show)
		{
			rotateDeviceAction.SetActive(false);
			rotateDevicePuzzle.SetActive(false);
			return;
		}

		rotateDevicePuzzle.SetActive(puzzleMode);
		rotateDeviceAction.SetActive(!puzzleMode);
	}

	/// <summary>
	/// Off (1) tints each child sprite to 30% grey, mutes the music group and raises 0. On (0)
	/// restores white, unmutes and raises 1. Each child of musicGroup must have a tk2dBaseSprite,
	/// or the color assignment throws.
	/// </summary>
	private void UpdateMusic(int off)
	{
		foreach(Transform t in musicGroup.transform)
		{
			if(off == 0)
			{
				t.gameObject.GetComponent<tk2dBaseSprite>().color = new Color(1, 1, 1, 1);
			}
			else
			{
				t.gameObject.GetComponent<tk2dBaseSprite>().color = new Color(0.3f, 0.3f, 0.3f, 1);
			}
		}

		GFAudioManager.instance.MuteGroup(GFAudioManager.MUSIC_GROUP, off == 1 ? true : false);

		if(musicStatusChanged != null)
			musicStatusChanged(off == 1 ? 0 : 1);
	}

	/// <summary>
	/// Same tint rule as UpdateMusic for the sfx icons; this method makes no audio call and raises
	/// no event.
	/// </summary>
	private void UpdateSfx(int off)
	{
		foreach(Transform t in sfxGroup.transform)
		{
			if(off == 0)
			{
				t.gameObject.GetComponent<tk2dBaseSprite>().color = new Color(1, 1, 1, 1);
			}
			else
			{
				t.gameObject.GetComponent<tk2dBaseSprite>().color = new Color(0.3f, 0.3f, 0.3f, 1);
			}
		}
	}
}

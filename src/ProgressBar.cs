/*
 * Shows turn progress toward a stage target: an icon slides right and a fill sprite widens as the
 * spawner's turn number rises, capped at a per-mode width. Start waits a frame, then subscribes to
 * spawner, GameUI enBar, game-over and mode-change events that play the animator's enable or
 * disable states. UpdateProgressBarForGameMode sets the width per turn, and Update polls the turn
 * number every frame. The visible icon and fill colour follow the selected character.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class ProgressBar : MonoBehaviour {

	/// <summary>
	/// Set in Awake so other code can reach the bar directly; a later instance overwrites it.
	/// </summary>
	public static ProgressBar instance;

	public Transform movingIcon;

	public tk2dSlicedSprite progressBarSprite;
	public tk2dSlicedSprite progressBarSpriteFill;


	public Animator animator;

	/// <summary>
	/// Upper limit for the icon's x offset, copied from the width for the current mode.
	/// </summary>
	private float targetWidth;


	public GameObject blossomIcon;
	public GameObject bubblesIcon;
	public GameObject buttercupIcon;

	public float targetWidthAction  = 165f;
	public float targetWidthPuzzle = 165f;

	private int targetTurns = 1;
	/// <summary>
	/// Starting at -1 means a turn number of 0 still passes the check in the first Update and
	/// positions the bar.
	/// </summary>
	private int lastTurnNumber = -1;
	private float distancePerTurn = 10f;


	void Awake() {
		instance = this;
	}

	IEnumerator Start() {

		// Reading the managers only after the first frame ends means their own Awake and Start
		// have already run.
		yield return new WaitForEndOfFrame();

		if(SpawnerManager.instance.isBossStage) {
			// Boss stages hide the bar; the handlers below still subscribe, so most of them check
			// isBossStage again.
			gameObject.SetActive(false);
		}

		SpawnerManager.instance.Ready += () => {
			if(!SpawnerManager.instance.isBossStage) {
				animator.Play("ProgressBar_enable");
				blossomIcon.SetActive(true);
				progressBarSpriteFill.color = blossomIcon.GetComponent<TintCharacter>().tintColor;
			}
		};

		SpawnerManager.instance.StageWon += () => {
			// Skips the call if the bar is already disabling or hidden, so the animation is not
			// restarted.
			if(!animator.IsName("ProgressBar_disable") && !animator.IsName("ProgressBar_hidden") && !SpawnerManager.instance.isBossStage) {
				animator.Play("ProgressBar_disable");
			}
		};

		GameUI.instance.enBar.WillShow += () => {
			if(!animator.IsName("ProgressBar_disable")) {
				animator.Play("ProgressBar_disable");
			}
		};

		GameUI.instance.enBar.WillHide += () => {
			// The bar comes back only while the stage is still in play: not after stage clear, not
			// after game over, and not if it is already enabling.
			if(!SpawnerManager.instance.playedStageClear && !animator.IsName("ProgressBar_enable") && !GameController.instance.gameOver) {
				animator.Play("ProgressBar_enable");
			}
		};

		GameController.instance.GameOver += () => {
			Debug.Log("GAME OVER HIDE PROGRESS BAR");
			if(!animator.IsName("ProgressBar_disable") && !animator.IsName("ProgressBar_hidden") && !SpawnerManager.instance.isBossStage) {
				animator.Play("ProgressBar_disable");
			}
		};

		GameModeManager.instance.GameModeChanged += (gameMode) => {
			UpdateProgressBarForGameMode(gameMode);
		};
		UpdateProgressBarForGameMode(GameModeManager.instance.gameMode);
	
		PPGirlSelector.onSelectedGirlChanged += SelectedGirlChanged;
	}
		
	void OnDestroy() {
		PPGirlSelector.onSelectedGirlChanged -= SelectedGirlChanged;
	}

	public void ShowProgressBar() {
		// Refreshes the icon and tint for the current character before showing.
		SelectedGirlChanged(PPGirlSelector.CurrentlySelectedGirl);
		
		if(!animator.IsName("ProgressBar_enable")) {
			animator.Play("ProgressBar_enable");
		}
	}

	public void HideProgressBar() {
		if(!animator.IsName("ProgressBar_disable")) {
			animator.Play("ProgressBar_disable");
		}
	}



	public void UpdateProgressBarForGameMode(GameMode gameMode) {
		targetTurns = SpawnerManager.instance.spawner.targetDensityTurns;
		if(gameMode == GameMode.Action) {
			targetWidth = targetWidthAction;
			// Example: width 165 with 10 target turns gives 16.5 per turn, so turn 4 puts the icon
			// at 66.
			distancePerTurn = targetWidthAction / (float)targetTurns;
			progressBarSprite.SetSprite("gui_progbar_SP");
			// The background is 35 units wider than the track and shifted left by half its width,
			// e.g. 200 wide at x = -100.
			progressBarSprite.dimensions = new Vector2(targetWidthAction+35f, 19f);
			progressBarSprite.transform.localPosition = new Vector3(-progressBarSprite.dimensions.x / 2f, 0f, 0f);
		}
		if(gameMode == GameMode.Puzzle) {
			targetWidth = targetWidthPuzzle;
			distancePerTurn = targetWidthPuzzle / (float)targetTurns;
			progressBarSprite.SetSprite("gui_progbar_SU");
			progressBarSprite.dimensions = new Vector2(targetWidthPuzzle+35f, 19f);
			progressBarSprite.transform.localPosition = new Vector3(-progressBarSprite.dimensions.x / 2f, 0f, 0f);
		}


		// The Min cap holds the icon at the end once the turn number passes the target, e.g. turn
		// 12 of 10 stays at 165.
		float newPos = Mathf.Min(targetWidth, distancePerTurn * SpawnerManager.instance.turnNumber);
		movingIcon.DOLocalMove(new Vector3(newPos, 0f, 0f), 0.3f);
		// The fill is 10 units wider than the icon offset (66 gives 76), or 0 at turn 0 so nothing
		// shows yet.
		DOTween.To(()=> progressBarSpriteFill.dimensions, x=> progressBarSpriteFill.dimensions = x, new Vector2(SpawnerManager.instance.turnNumber == 0 ? 0f : newPos + 10f, progressBarSpriteFill.dimensions.y), 0.3f);

	}

	void Update() {
		int newTurnNum = SpawnerManager.instance.turnNumber;
		// A tween starts only when the turn number rises; a lower value leaves the bar where it
		// is.
		if(newTurnNum > lastTurnNumber) {
			lastTurnNumber = newTurnNum;
			float newPos = Mathf.Min(targetWidth, distancePerTurn * SpawnerManager.instance.turnNumber);
			movingIcon.DOLocalMove(new Vector3(newPos, 0f, 0f), 0.3f);
			DOTween.To(()=> progressBarSpriteFill.dimensions, x=> progressBarSpriteFill.dimensions = x, new Vector2(SpawnerManager.instance.turnNumber == 0 ? 0f : newPos + 10f, progressBarSpriteFill.dimensions.y), 0.3f);
		}
	}




	void SelectedGirlChanged(PPGirl selectedGirl) {

		// Turning all three icons off first leaves only the matching one visible. A character
		// matching none keeps them all hidden and the fill colour unchanged.
		blossomIcon.SetActive(false);
		bubblesIcon.SetActive(false);
		buttercupIcon.SetActive(false);

		if(selectedGirl.characterName == CharacterName.Blossom) {
			blossomIcon.SetActive(true);
			progressBarSpriteFill.color = blossomIcon.GetComponent<TintCharacter>().tintColor;
		}
		
		if(selectedGirl.characterName == CharacterName.Bubbles) {
			bubblesIcon.SetActive(true);
			progressBarSpriteFill.color = bubblesIcon.GetComponent<TintCharacter>().tintColor;
		}
		
		if(selectedGirl.characterName == CharacterName.Buttercup) {
			buttercupIcon.SetActive(true);
			progressBarSpriteFill.color = buttercupIcon.GetComponent<TintCharacter>().tintColor;
		}
	}


}

/*
 * Drives the fill meter and the full-meter attack. Collects add to currentEN, and FillBar grows
 * the fill sprite one step per frame toward the matching width. It then either arms
 * readyToActivate when full or hides the bar after a pause. Activate blocks input, plays the
 * intro, and hits every spawned enemy in a staggered sequence, plus any big enemy still alive; it
 * then restores input and turns the bar off. Each hit spawns a bonus text that counts into a
 * running total shown near the score. That total reaches the score once, when all texts finish or
 * when RemoveEverythingNiceItems cleans up early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class EverythingNiceBar : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake; CreateBonusText reads its per-enemy bonus through it.
	/// </summary>
	public static EverythingNiceBar instance;
	
	public event System.Action WillShow = delegate {};
	public event System.Action WillHide = delegate {};
	
	public int enPointBonusPerEnemy = 300;
	public tk2dSlicedSprite enFillSprite;
	public Transform fillParticleTrans;
	
	//the en attack game objects
	private GameObject enAttack;
	private GameObject enAttackBorder;
	
	private Animator animator;
	
	private int currentEN;
	/// <summary>
	/// Base fill per collect out of fullEn; a matching-character pickup doubles it in
	/// UpdateBarFill, giving 18.
	/// </summary>
	private int ENAmountOnCollect = 9;
	private int fullEn = 100;
	private float fillDelta = 1;//amount to increment the en bar by, per frame
	/// <summary>
	/// FillBar maps currentEN/fullEn onto this width, so 45 out of 100 gives about 98.9.
	/// </summary>
	private float fullBarWidth = 219.8f;
	
	public event System.Action Activated = delegate {};
	public Transform endOfBar;
	
	/// <summary>
	/// Set by FillBar when the meter is full. While it is set, an orientation change starts
	/// Activate, and ShowBar plays the activate-ready animation instead of the collect one.
	/// </summary>
	public bool readyToActivate;
	
	private bool allowedToFill = true; //when this is false, the en wont fill with blossoms or els , and won't appear
	/// <summary>
	/// Cleared by RemoveEverythingNiceItems so hits still pending on GameController stop creating
	/// bonus texts.
	/// </summary>
	private bool allowScoreAdding = true;
	
	private string[] everythingNiceVO = { 
		"sfx_vo_blossom_everythingnice1",
		"sfx_vo_blossom_everythingnice2",
		"sfx_vo_bubbles_everythingnice1",
		"sfx_vo_bubbles_everythingnice2",
		"sfx_vo_bubbles_everythingnice3",
		"sfx_vo_buttercup_everythingnice1",
		"sfx_vo_buttercup_everythingnice2",
	};
	
	/// <summary>
	/// Every bonus text made during an attack, kept so they can be checked for completion and
	/// destroyed together.
	/// </summary>
	private List<EverythingNiceBonus> allBonusTexts = new List<EverythingNiceBonus>();
	
	//score total
	private bool addedTotalToScore;
	private GameObject scoreTotalObj;
	private TextMeshPro scoreTotalText;
	private Vector3 scoreTotalOriginalScale;
	/// <summary>
	/// Grows as bonus texts report in and is what the exit tween pays out.
	/// </summary>
	private int currentBonusTotal = 0;
	/// <summary>
	/// Grows as texts are created and is what an early cleanup pays out, since pending texts never
	/// report.
	/// </summary>
	private int expectedBonusTotal = 0;
	private bool firstBonusUpdate = false;
	/// <summary>
	/// Set only after every hit has been issued; until then UpdateBonusTotalText never lets the
	/// total exit.
	/// </summary>
	private bool checkingBonusTextFinish = false;
	
	private bool enAttackIsActive;
	
	void Awake () 
	{
		instance = this;
		
		animator = GetComponentInChildren<Animator>();
		// Fill starts empty at the fixed height of 18 used everywhere below.
		enFillSprite.dimensions = new Vector2(0, 18);
		
		ScreenOrientationManager.instance.OrientationChanged += HandleOrientationChanged;
		
		SetAllowedToFill (true);
	}
	
	void OnDestroy()
	{
		ScreenOrientationManager.instance.OrientationChanged -= HandleOrientationChanged;
	}
	
	void OnDisable()
	{
		RemoveEverythingNiceItems ();
	}

	private void HandleOrientationChanged(DeviceOrientation orientation)
    {
        // Clearing the flag first stops a second orientation change from restarting an attack
        // already under way.
        if(readyToActivate == true)
		{
			readyToActivate = false;
			StopCoroutine ("Activate");
			StartCoroutine ("Activate");
		}
    }
	
	private IEnumerator Activate()
	{
		enAttackIsActive = true;
		allowScoreAdding = true;
		
		// Stops any fill so it cannot re-arm or hide the bar mid-attack.
		StopCoroutine ("FillBar");
		
		//unlock the EN achievement
		AchievementsDatabase.UnlockAchievementId ("PPG_THESEWERETHEINGREDIENTS");

		//disable inputs so player can't mess with the game after EN attack starts
		PuzzleModeController.instance.allowSwipe = false;
		PPGirlController.allowSwipeMovement = false;
		PPGirlController.allowChargeAttack = false;
		
		//move en bar off screen ;)
		currentEN = 0;
		// Zeroing currentEN before the forced update snaps the fill to empty instead of stepping
		// it down.
		UpdateBarFill_Forced();
		animator.Play("EN_rotateToActivate_Activated");
		WillShow();

		var sfx = GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_stageclear_picklemeter_fill", GFAudioManager.SFX_GROUP, string.Empty, 1);
        if (sfx != null) sfx.loop = true;
        // The end-of-frame wait lets the animator enter the new state before its length is read
        // for the looping fill sound.
        yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        if (sfx != null) sfx.Stop();

		enAttack = ObjectPool.GetObjectFromResource("Prefabs/GameObjects/EN_attack");
		enAttack.transform.parent = GameUI.instance.middleCenterAnchor.transform;
		enAttack.transform.localPosition = new Vector3 (0, 50, 0);

		enAttackBorder = ObjectPool.GetObjectFromResource("Prefabs/GameObjects/EN_attack_border");
		enAttackBorder.transform.parent = GameUI.instance.middleCenterAnchor.transform;
		enAttackBorder.transform.localPosition = new Vector3 (0, 50, 0);
		
		//audio stuff
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_gui_everythingnicebar_girlsflypastscreen", string.Empty, string.Empty, 1);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + everythingNiceVO[UnityEngine.Random.Range(0, everythingNiceVO.Length)], string.Empty, string.Empty, 1);
		
		yield return new WaitForSeconds(enAttack.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).length - 0.5f);

		//delay the attack so it mimicks the old SWF version
		float totalDuration = 2;
		// Spreads the hits over two seconds. With 4 enemies, hits land at 0, 0.5, 1 and 1.5
		// seconds, and totalTime ends at 2.
		float timeBetween = totalDuration/SpawnerManager.instance.enemies.Count;
		
		yield return new WaitForEndOfFrame();//wait a bit for the ui to finish today

		//setup for the score total
		SetupBonusTotalText();
		Activated();

		float totalTime = 0;
		for(int i = 0; i < SpawnerManager.instance.enemies.Count; i++)
		{
			//attack all the enemies on the grid
			GameController.instance.StartCoroutine(HurtEnemyAfterDelay(SpawnerManager.instance.enemies[i].gameObject.GetComponent<EnemyActor>(), totalTime));
			totalTime += timeBetween;
		}
		yield return new WaitForSeconds(1);

		if( Tutorial.instance.currentStep != Tutorial.Step.BigEnemy )
		{
			//search for and kill the big enemies that on the grid, but not activated
			for(int i = 0; i < EnemyAIManager.instance.bigEnemyList.Count; i ++)
			{
				GameGridObject gridObject = EnemyAIManager.instance.bigEnemyList[i];
				if(gridObject != null)
				{
					//the big enemy is on the grid
					EnemyActor enemy = gridObject.gameObject.GetComponent<EnemyActor>();
					if(enemy != null && !enemy.isDead)
					{
						//big miss enemy is kindof overkill, and over kills too many multi hits, so we manually subract off the desired amount.
						enemy.health.TakeDamage(9999999);
						CreateBonusText(enemy);
					}
				}	
			}
		}
		
		// Waits the whole stagger span so every scheduled hit has fired before the outro.
		yield return new WaitForSeconds(totalTime);

		checkingBonusTextFinish = true;

		animator.Play("EN_rotateToActivate_disable");
		WillHide();
		enAttackBorder.GetComponentInChildren<Animator>().Play("Outro");

		//undisable the inputs
		PuzzleModeController.instance.allowSwipe = true;
		PPGirlController.allowSwipeMovement = true;
		PPGirlController.allowChargeAttack = true;
		if( GameModeManager.instance.gameMode == GameMode.Puzzle )
		{
			// In puzzle mode the attack counts as the enemy's turn.
			TurnController.EnemyTurnTaken(true);
		}

		// Gives the border outro three seconds before the attack objects are pooled and the bar is
		// switched off.
		yield return new WaitForSeconds(3);
		enAttackIsActive = false;
		ObjectPool.PoolObject(enAttack);
		ObjectPool.PoolObject(enAttackBorder);
		enAttack = null;
		enAttackBorder = null;
		gameObject.SetActive(false);
		
		enAttackIsActive = false;
	}
	
	//kills the enemies 1 by 1
	public IEnumerator HurtEnemyAfterDelay(EnemyActor enemy, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		if(enemy != null && !enemy.isDead)
		{
			//big miss enemy is kindof overkill, and over kills too many multi hits, so we manually subract off the desired amount.
			enemy.health.TakeDamage(9999999);
			if( allowScoreAdding == true )
			{
				CreateBonusText(enemy);
			}
		}
	}

	public void PlayCollect()
	{
		// Unlike UpdateBarFill, this always adds the base amount and leaves DisableAfterHiding
		// running.
		currentEN += ENAmountOnCollect;
		
		gameObject.SetActive (true);
		// The enable animation only plays when the bar is not already enabling or looping, so
		// repeated collects don't replay it.
		if (!animator.GetCurrentAnimatorStateInfo (0).IsName ("EN_collect_enable")) {

			if(!animator.GetCurrentAnimatorStateInfo(0).IsName("EN_collect_loop"))
			{
				animator.Play ("EN_collect_enable");
				WillShow();
			}
		}
		
		StopCoroutine ("FillBar");
		StartCoroutine ("FillBar");
	}

	public void ShowBar(bool goingToFillBarManually = true)
	{
		// Once disallowed, the bar neither shows nor fills until SetAllowedToFill(true).
		if (allowedToFill == false)
		{
			return; //do not allow this anymore!
		}
		
		if (readyToActivate == false)
		{
			gameObject.SetActive(true);
			StopCoroutine("FillBar");
			if (goingToFillBarManually == false)
			{
				StartCoroutine ("FillBar");
			}
			
			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("EN_collect_enable"))
			{
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("EN_collect_loop"))
				{
					animator.Play("EN_collect_enable");
					WillShow();
				}
			}
		}
		else if (readyToActivate == true)
		{
			gameObject.SetActive(true);
			animator.Play("EN_rotateToActivate_enable");
			WillShow();
		}
	}
	
	/// <summary>
	/// Also runs from OnDisable. It stops Activate, destroys bonus texts, and pays out
	/// expectedBonusTotal once. It then pools the attack objects and, if an attack was running,
	/// gives input and the puzzle turn back.
	/// </summary>
	public void RemoveEverythingNiceItems()
	{
		readyToActivate = false;
		allowScoreAdding = false;
		
		StopCoroutine("Activate");
		for (int i = 0; i < allBonusTexts.Count; i++)
		{
			if (allBonusTexts[i] != null && allBonusTexts[i].gameObject != null)
			{
				Destroy(allBonusTexts[i].gameObject);
			}
		}
		
		// Make the score only add once
		if (scoreTotalObj != null && addedTotalToScore == false)
		{
			addedTotalToScore = true;
			ScoreCounter.instance.AddToScore(expectedBonusTotal, false);
			
			scoreTotalObj.transform.DOScale(Vector3.one * 4, 0.5f).SetEase(Ease.OutQuad);
			DOTween.ToAlpha(()=>scoreTotalText.color, x=>scoreTotalText.color = x, 0, 0.5f).SetEase(Ease.OutQuad).OnComplete(()=>{
				Destroy(scoreTotalObj);
			});
		}
		
		// Destroy the EN attack if there is one
		if (enAttack != null)
		{
			ObjectPool.PoolObject(enAttack);
		}
		
		if (enAttackBorder != null)
		{
			ObjectPool.PoolObject(enAttackBorder);
		}

		if (enAttackIsActive == true)
		{
			enAttackIsActive = false;
			
			//unpause game
			PuzzleModeController.instance.allowSwipe = true;
			PPGirlController.allowSwipeMovement = true;
			PPGirlController.allowChargeAttack = true;
			
			checkingBonusTextFinish = false;
			if (GameModeManager.instance != null && GameModeManager.instance.gameMode == GameMode.Puzzle)
			{
				TurnController.EnemyTurnTaken(true);
			}
		}
	}
	
	public void HideBar(bool disableAtFinish = true)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		// Picks the hide animation that matches whether the bar is in its activate-ready or
		// collect state.
		if (animator.GetCurrentAnimatorStateInfo (0).IsName ("EN_rotateToActivate_enable")||animator.GetCurrentAnimatorStateInfo (0).IsName ("EN_rotateToActivate_loop")) {
			animator.Play("EN_rotateToActivate_disable");
			WillHide();
		}else{
			animator.Play ("EN_collect_disable");
			WillHide();
		}
		
		if(disableAtFinish==true){
			StartCoroutine("DisableAfterHiding");
		}
	}
	
	private IEnumerator DisableAfterHiding()
	{
		float timer = 0;
		// Unscaled time means the bar still switches off when the time scale is zero.
		while (timer < 0.34f)
		{
			timer += Time.unscaledDeltaTime;
			yield return null;
		}
		
		gameObject.SetActive (false);
	}
	
	public void UpdateBarFill(bool pickupBonus = false)
	{
		int tempENAmountOnCollect = ENAmountOnCollect;
		if( pickupBonus == true )
		{
			tempENAmountOnCollect = ENAmountOnCollect * 2;
		}
		
		currentEN += tempENAmountOnCollect;
		StopCoroutine ("FillBar");
		// A pending hide is cancelled so it cannot turn the bar off while new fill arrives.
		StopCoroutine("DisableAfterHiding");
		StartCoroutine ("FillBar");
	}
	
	public Vector3 GetEndOfBarPosition()
	{
		Vector3 originalPosition = endOfBar.position;
		
		// Targets the current fill edge, halfway up the fill height, so items fly to where the
		// fill ends.
		return new Vector3(originalPosition.x + enFillSprite.dimensions.x, originalPosition.y + (enFillSprite.dimensions.y/2), originalPosition.z);
	}
	
	private IEnumerator FillBar()
	{
		if (allowedToFill == false)
		{
			yield break;
		}
		
		// The ratio is clamped to 1 so the fill never grows past fullBarWidth.
		float targetWidth = Mathf.Min(1,(float)currentEN/(float)fullEn) * fullBarWidth;
		
		while (enFillSprite.dimensions.x < targetWidth)
		{	
			float updatedWidth = enFillSprite.dimensions.x + fillDelta;
			
			enFillSprite.dimensions = new Vector2(updatedWidth, 18);
			fillParticleTrans.transform.localPosition = new Vector3(updatedWidth, fillParticleTrans.transform.localPosition.y, fillParticleTrans.transform.localPosition.z);
			
			yield return new WaitForEndOfFrame();
		}
		
		
		// One point short counts as full and is rounded up, so eleven collects of 9 give 99, which
		// becomes 100.
		if( currentEN >= fullEn - 1 )
		{
			currentEN = fullEn;
	
			yield return new WaitForSeconds (0.3f);
			animator.Play ("EN_rotateToActivate_enable");
			WillShow();
			
			// Only play feedback once
			if (readyToActivate == false)
			{
				GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_gui_everythingnicebar_full", GFAudioManager.SFX_GROUP, string.Empty, 1);
			}
			
			readyToActivate = true;
		}
		else
		{
			// Not full: the bar stays up two seconds then hides. A new fill restarts this
			// coroutine and drops the pending hide.
			yield return new WaitForSeconds (2);
			HideBar();
		}


	}
	
	private void UpdateBarFill_Forced()
	{
		float width = Mathf.Min(1,(float)currentEN/(float)fullEn) * fullBarWidth;
		enFillSprite.dimensions = new Vector2(width, 18);
		
		fillParticleTrans.transform.localPosition = new Vector3(width, fillParticleTrans.transform.localPosition.y, fillParticleTrans.transform.localPosition.z);
	}
	
	public void SetAllowedToFill(bool canFill)
	{
		allowedToFill = canFill;
	}

	private void SetupBonusTotalText()
	{
		scoreTotalObj = ObjectPool.GetObjectFromResource("Prefabs/GUI/EverythingNiceBonusTotalText");
		scoreTotalObj.transform.parent = ScoreCounter.instance.transform;
		// Placed under the score counter, lower in puzzle mode, then unparented so it can later
		// fly back to it.
		scoreTotalObj.transform.localPosition = new Vector3(0, (GameModeManager.instance.gameMode == GameMode.Puzzle ? -100 : -150));
		scoreTotalObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
		scoreTotalObj.transform.localScale = Vector3.one;
		scoreTotalObj.transform.parent = null;
		scoreTotalOriginalScale = scoreTotalObj.transform.localScale;
		if (scoreTotalText == null)
		{
			scoreTotalText = scoreTotalObj.GetComponentInChildren<TextMeshPro>();
		}
		scoreTotalText.text = "0";
		// Kept invisible until the first bonus report.
		scoreTotalText.color = Color.clear;
		
		currentBonusTotal = 0;
		expectedBonusTotal = 0;
		firstBonusUpdate = true;
		addedTotalToScore = false;
		checkingBonusTextFinish = false;
	}
	
	private void CreateBonusText(EnemyActor enemy)
	{
		GameObject tempObj = Instantiate(Resources.Load("Prefabs/GUI/EverythingNiceBonusText")) as GameObject;
		EverythingNiceBonus secondChance = tempObj.GetComponent<EverythingNiceBonus>();
		
		// Double the reward and be sure to apply combo amount (ranges from 1x to 3x for example)
		// Then also add 300 (or whatever enPointBonusPerEnemy is set to) per enemy killed
		int rewardAmount = (enemy.scoreReward * 2 * Mathf.Max(ComboMeter.instance.currentComboAmount, 1)) + instance.enPointBonusPerEnemy;
		expectedBonusTotal += rewardAmount;
		
		secondChance.Initialize(this, rewardAmount, 0, enemy.transform, scoreTotalObj.transform);
		allBonusTexts.Add(secondChance);
	}
	
	public void UpdateBonusTotalText(int pointsToAdd)
	{
		if (firstBonusUpdate == true)
		{
			scoreTotalText.color = Color.white;
		}
		
		currentBonusTotal += pointsToAdd;
		scoreTotalText.text = currentBonusTotal.ToString();
		
		// Killing running tweens lets each report restart the pop from 1.3 times the original
		// scale.
		scoreTotalObj.transform.DOKill(false);
		scoreTotalObj.transform.localScale = scoreTotalOriginalScale * 1.3f;
		scoreTotalObj.transform.DOScale(scoreTotalOriginalScale, 0.4f).SetEase(Ease.OutBounce);
		
		if (checkingBonusTextFinish == true)
		{
			// Check if all of the allBonusTexts have finished their actions
			bool allFinished = true;
			// Any unfinished text keeps the total on screen, and the next report checks again.
			for (int i = allBonusTexts.Count - 1; i >= 0; i--)
			{
				if (allBonusTexts[i].FinishedAllAction == false)
				{
					allFinished = false;
				}
			}
			
			// If so, then remove allBonusTexts and start the exit of the total text
			if (allFinished == true)
			{
				for (int i = allBonusTexts.Count - 1; i >= 0; i--)
				{
					Destroy(allBonusTexts[i].gameObject);
				}
				
				allBonusTexts.Clear();
				ExitBonusTotalText();
			}
		}
	}
	
	private void ExitBonusTotalText()
	{
		// Fly to location and start grow and fade out effect and add score to score counter
		scoreTotalObj.transform.DOMove(ScoreCounter.instance.transform.position, 200).SetSpeedBased(true).SetDelay(1.0f).SetEase(Ease.InBack).OnComplete(BonusTotalExitTweenComplete);
	}
	
	private void BonusTotalExitTweenComplete()
	{
		// Make the score only add once
		if (addedTotalToScore == false)
		{
			addedTotalToScore = true;
			ScoreCounter.instance.AddToScore(currentBonusTotal, false);
			
			scoreTotalObj.transform.DOScale(Vector3.one * 4, 0.5f).SetEase(Ease.OutQuad);
			DOTween.ToAlpha(()=>scoreTotalText.color, x=>scoreTotalText.color = x, 0, 0.5f).SetEase(Ease.OutQuad).OnComplete(()=>{
				Destroy(scoreTotalObj);
			});
		}
	}

    /// <summary>
    /// Raw access with no clamping; FillBar clamps only when it next runs.
    /// </summary>
    public int CurrentEN
    {
        get { return currentEN; }
        set { currentEN = value; }
    }

    public bool ENAttackIsActive
    {
        get { return enAttackIsActive; }
    }
}

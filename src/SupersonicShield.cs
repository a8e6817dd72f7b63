/*
 * A timed shield that lasts until a countdown expires or its Health dies. Activate plays the intro
 * and loop animations, hooks onDeath, revives health and starts the countdown. In Action mode a
 * coroutine run on GameController counts seconds; in Puzzle mode TurnCountdown counts player
 * turns. Near the end BlinkRoutine flashes both animators. On expiry Disable, or on death
 * HandleonDeath, stops the routines, plays the outro and pools the object after 0.6 s. A change of
 * game mode converts progress between seconds and turns.
 */
using System.Collections.Generic;
using UnityEngine;

public class SupersonicShield : MonoBehaviour {
	/// <summary>
	/// countdownDuration is the length in Action mode and countdownTurns the length in Puzzle mode.
	/// HandleGameModeChanged uses both as conversion scales.
	/// </summary>
	public float countdownDuration = 15f; // seconds
	public int countdownTurns = 7;
	
	private Health health;
	private TransformLink transformLink;
	public AEControllerTk2d frontAnimator;
	public AEControllerTk2d backAnimator;
	
	private int countdownTimerTurns;
	private float cooldownTimerSec;

	/// <summary>
	/// The enumerator is kept so it can be stopped on GameController, which is the object that runs
	/// it.
	/// </summary>
	private System.Collections.IEnumerator countdownRoutine;

	/// <summary>
	/// Captured in Activate. It picks the blink style even if the mode changes later.
	/// </summary>
	private GameMode startingGameMode;

	private Coroutine blinkRoutine;
	
	public SupersonicShield() {}

	private void OnEnable()
	{
		if(GameModeManager.instance != null)
		{
			GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
		}
	}

	/// <summary>
	/// Unsubscribes both events. TurnCountdown may still be attached in Puzzle mode.
	/// </summary>
	private void OnDisable()
	{
		if(GameModeManager.instance != null)
		{
			GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
		}

		if(TurnController.instance != null)
		{
			TurnController.instance.onPlayerTurn -= TurnCountdown;
		}
	}
	
	public void Activate() {
		startingGameMode = GameModeManager.instance.gameMode;

		if(blinkRoutine != null)
		{
			StopCoroutine(blinkRoutine);
		}

		frontAnimator.gameObject.SetActive(true);
		frontAnimator.Play("intro");
		frontAnimator.AddToQueue("loop");

		backAnimator.gameObject.SetActive(true);
		backAnimator.Play("intro");
		backAnimator.AddToQueue("loop");
		
		// The death handler is hooked on each activation; Disable and HandleonDeath remove it.
		if(this.health == null) {
			this.health = this.GetComponent<Health>();
		}
		// Removing the handler before adding it keeps a single subscription when Activate is
		// called repeatedly.
		this.health.onDeath -= HandleonDeath;
		this.health.onDeath += HandleonDeath;
		
		health.Revive();
		StartCountdown();
	}
	
	private void HandleGameModeChanged(GameMode gameMode)
	{
		// With 7 turns over 15 s, 3 turns elapsed becomes 3/7*15 ≈ 6.43 s, and 10 s elapsed
		// becomes floor(10/15*7) = 4 turns. The values are passed as (turns, seconds).
		float countdownTimeSec = (float)countdownTimerTurns / (float)countdownTurns * countdownDuration;

		float remainingSec  = Mathf.Max(cooldownTimerSec, 0);
		int countdownturns = Mathf.FloorToInt(remainingSec / (countdownDuration) * countdownTurns);

		StartCountdown(countdownturns, countdownTimeSec);
	}

	private void StartCountdown()
	{	
		// Action Mode
		if(GameModeManager.instance.gameMode == GameMode.Action)
		{			
			if(countdownRoutine != null)
			{
				GameController.instance.StopCoroutine(this.countdownRoutine);
			}

			// Switching to seconds detaches the turn handler so both counters are never active at
			// once.
			TurnController.instance.onPlayerTurn -= TurnCountdown;
			countdownRoutine = Countdown(0f, this.countdownDuration);
			GameController.instance.StartCoroutine(this.countdownRoutine);
		}
		// Puzzle Mode
		else if(GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			if(countdownRoutine != null)
			{
				GameController.instance.StopCoroutine(countdownRoutine);
			}

			// Removing before adding leaves exactly one TurnCountdown subscription.
			TurnController.instance.onPlayerTurn -= TurnCountdown;
			countdownTimerTurns = 0;

			TurnController.instance.onPlayerTurn += TurnCountdown;
		}
	}

	private void StartCountdown(int turns, float timeSec)
	{
		// Action Mode
		if(GameModeManager.instance.gameMode == GameMode.Action)
		{			
			if(countdownRoutine != null)
			{
				GameController.instance.StopCoroutine(this.countdownRoutine);
			}

			TurnController.instance.onPlayerTurn -= TurnCountdown;


			countdownRoutine = Countdown(timeSec, this.countdownDuration);
			GameController.instance.StartCoroutine(this.countdownRoutine);
		}
		// Puzzle Mode
		else if(GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			if(countdownRoutine != null)
			{
				GameController.instance.StopCoroutine(countdownRoutine);
			}

			TurnController.instance.onPlayerTurn -= TurnCountdown;
			countdownTimerTurns = turns;

			TurnController.instance.onPlayerTurn += TurnCountdown;
		}
	}
	
	private void TurnCountdown()
	{
		countdownTimerTurns++;
		// Blinking starts one turn before the end; with 7 turns it begins on the sixth.
		if(this.countdownTimerTurns == this.countdownTurns - 1) {
			StartCoroutine(StartFinishCountdownAnticipation());
		}
		
		if(this.countdownTimerTurns >= countdownTurns)
		{			
			FinishCountdown();
			// Clamped, so a later mode conversion never sees more turns than countdownTurns.
			countdownTimerTurns = countdownTurns;

			TurnController.instance.onPlayerTurn -= TurnCountdown;
		}
	}
	
	/// <summary>
	/// Runs once per frame, counting from startValue and clamping at duration. Blinking starts when
	/// fewer than 3 s remain, which is after 12 s of a 15 s countdown.
	/// </summary>
	private System.Collections.IEnumerator Countdown(float startValue, float duration) {
		cooldownTimerSec = startValue;
		while(cooldownTimerSec < duration) {
			
			cooldownTimerSec += Time.deltaTime;
			cooldownTimerSec = cooldownTimerSec > duration ? duration: cooldownTimerSec;

			if(blinkRoutine == null && (duration - cooldownTimerSec) < 3)
			{
				StartCoroutine(StartFinishCountdownAnticipation());
			}
			yield return null;
		}
		FinishCountdown();
	}
	
	private System.Collections.IEnumerator StartFinishCountdownAnticipation() {
		if(blinkRoutine != null)
		{
			StopCoroutine(blinkRoutine);
		}
		// Started by name, but the returned Coroutine handle is what Disable and HandleonDeath
		// stop.
		blinkRoutine = StartCoroutine("BlinkRoutine");
		yield return new WaitForEndOfFrame();
	}

	private System.Collections.IEnumerator BlinkRoutine()
	{
		if(startingGameMode == GameMode.Action)
		{
			// Each half cycle shortens the wait by 0.03 s from 0.3 s, giving off 0.3, on 0.27, off
			// 0.24, and so on, down to a floor of 0.03 s.
			float blinkDecay = 0.03f;
			
			float blinkDt = 0.3f;
			while(true)
			{
				frontAnimator.gameObject.SetActive(false);
				backAnimator.gameObject.SetActive(false);
				yield return new WaitForSeconds(blinkDt);

				blinkDt = Mathf.Max(0.03f, blinkDt - blinkDecay);
				frontAnimator.gameObject.SetActive(true);
				backAnimator.gameObject.SetActive(true);

				yield return new WaitForSeconds(blinkDt);
				blinkDt = Mathf.Max(0.03f, blinkDt - blinkDecay);
			}
		}
		else
		{
			// In Puzzle mode the blink uses fixed 0.2 s halves.
			while(true)
			{
				frontAnimator.gameObject.SetActive(false);
				backAnimator.gameObject.SetActive(false);
				yield return new WaitForSeconds(0.2f);
				
				frontAnimator.gameObject.SetActive(true);
				backAnimator.gameObject.SetActive(true);
				
				yield return new WaitForSeconds(0.2f);
			}
		}
	}
	
	private void FinishCountdown() {
		Disable();
	}
	
	private void Disable() {
		
		if(blinkRoutine != null)
		{
			StopCoroutine(blinkRoutine);
		}
		if(this.countdownRoutine != null)
		{
			GameController.instance.StopCoroutine(this.countdownRoutine);
		}
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_blossom_supersonicshield_disable", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		
		frontAnimator.gameObject.SetActive(false);
		
		backAnimator.Play("outro");

		// The handler is detached before health is set to 0, so HandleonDeath is not among the
		// handlers if SetHealth raises onDeath.
		this.health.onDeath -= HandleonDeath;
		this.health.SetHealth(0);

		// Pooled with a 0.6 s delay while the back animator plays the outro.
		ObjectPool.PoolObject(this.gameObject, 0.6f);
	}
	
	/// <summary>
	/// Runs on a Health death. It differs from Disable only in its sound and in leaving health
	/// unchanged.
	/// </summary>
	private void HandleonDeath() {
		
		if(blinkRoutine != null)
		{
			StopCoroutine(blinkRoutine);
		}
		if(this.countdownRoutine != null)
		{
			GameController.instance.StopCoroutine(this.countdownRoutine);
		}

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_bubbleshielddisable", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		
		frontAnimator.gameObject.SetActive(false);
		
		backAnimator.Play("outro");

		this.health.onDeath -= HandleonDeath;
		ObjectPool.PoolObject(this.gameObject, 0.6f);
	}
}

/*
 * Runs a pick-one-of-three present scene. The balloons rise into place. The first balloon click
 * locks the choice, pops the other two and lifts the chosen one. A coroutine then grants either a
 * sticker the player still lacks or a thank-you note. The selectedPresent flag is the state the
 * three click handlers share, and it makes them exclusive of one another. RevealSticker reads the
 * pickle level ranges from DataManager, spends one saved unopened present, updates the player and
 * finally asks ResultScreen for its continue button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;

public class PresentBalloons : MonoBehaviour {

	//the three balloons
	public Animator presentBalloon1;
	public Animator presentBalloon2;
	public Animator presentBalloon3;

	public StickerInfo stickerInfo;

	public GameObject revealEffect;
	public GameObject newStickerText;
	public GameObject chooseText;

	/// <summary>
	/// Shows the won sticker's icon. In the thank-you path it becomes the parent of the note, and
	/// its own renderer is switched off.
	/// </summary>
	public tk2dSprite revealStickerSprite;

	public GameObject balloonMesh1;
	public GameObject balloonMesh2;
	public GameObject balloonMesh3;

	/// <summary>
	/// Matched against each PickleLevelData range, with low and high both inclusive, to choose the
	/// sticker pool and the thank-you chance. For example, 5 falls in a 3–7 range.
	/// </summary>
	public int pickleLevel = 0;

	/// <summary>
	/// Set by the first handled click and never cleared here. Later clicks on any balloon therefore
	/// do nothing for the life of this component.
	/// </summary>
	private bool selectedPresent;

	/// <summary>
	/// Each balloon's scene-placed local position becomes the target it flies back to after being
	/// dropped 500 units below it.
	/// </summary>
	void Start() {
		
		//get the original position of the balloons

		var balloon1Pos = presentBalloon1.transform.localPosition;
		var balloon2Pos = presentBalloon2.transform.localPosition;
		var balloon3Pos = presentBalloon3.transform.localPosition;

		//bring them down and off screen

		presentBalloon1.transform.localPosition = balloon1Pos + new Vector3(0, -500f, 0);
		presentBalloon2.transform.localPosition = balloon2Pos + new Vector3(0, -500f, 0);
		presentBalloon3.transform.localPosition = balloon3Pos + new Vector3(0, -500f, 0);

		//move them back up

		//flyup balloons
		presentBalloon1.transform.DOLocalMove(balloon1Pos, 1.4f, false);
		// The middle balloon takes 1.8 s against 1.4 s for the outer pair, so the outer two arrive
		// first.
		presentBalloon2.transform.DOLocalMove(balloon2Pos, 1.8f, false);
		presentBalloon3.transform.DOLocalMove(balloon3Pos, 1.4f, false);

		//flyin choose text

		var chooseMove = chooseText.transform.localPosition;
		chooseText.SetActive(true);
		// The prompt starts 800 units right of its resting spot and waits 1 s, so it slides in
		// over 0.3 s as the balloons finish climbing.
		chooseText.transform.localPosition = chooseMove + new Vector3(800, 0, 0);
		chooseText.transform.DOLocalMove(chooseMove, 0.3f, false).SetDelay(1f);
	}

	/// <summary>
	/// The three click handlers differ only in which balloon is kept, so a change to one should be
	/// mirrored in the other two.
	/// </summary>
	void presentBalloon1Clicked() {
		if(!selectedPresent) {

			//audio

			GFAudioManager.instance.PlayClipFromResources(
				"Audio/Sound/sfx_menus_balloonscene_touchballoon",
				GFAudioManager.SFX_GROUP);

			GFAudioManager.instance.PlayClipFromResources(
				"Audio/Sound/sfx_menus_balloonscene_balloonsleave",
				GFAudioManager.SFX_GROUP);

			//hide the choose text

			chooseText.SetActive(false);

			//disable swipe

			selectedPresent = true;

			//play animations
			presentBalloon1.Play("select");
			presentBalloon2.Play("pop");
			presentBalloon3.Play("pop");

			//work out position 

			balloonMesh2.SetActive(false);
			// The unchosen meshes are hidden and a pop effect is spawned where each one stood, so
			// the effect stands in for the vanished balloon.
			balloonMesh3.SetActive(false);

			//get position of balloon before it pops
			CreateBalloonPopAtPosition(balloonMesh2.transform.position);
			CreateBalloonPopAtPosition(balloonMesh3.transform.position);


			//flyup balloons
			presentBalloon1.transform.DOLocalMove(new Vector3(0, 100, 0), 1f, false).SetDelay(1.3f).OnComplete(delegate() {

				// Runs only after the 1.3 s delay and the 1 s rise to local (0,100,0) have
				// completed. The reveal then starts from that raised local position.
				presentBalloon1.Play("open");

				GFAudioManager.instance.PlayClipFromResources(
					"Audio/Sound/sfx_menus_balloonscene_openbox",
					GFAudioManager.SFX_GROUP);

				StartCoroutine(RevealSticker(presentBalloon1.transform.localPosition));

			});
		}
	}

	void presentBalloon2Clicked() {
		if(!selectedPresent) {

			//audio

			GFAudioManager.instance.PlayClipFromResources(
				"Audio/Sound/sfx_menus_balloonscene_touchballoon",
				GFAudioManager.SFX_GROUP);

			GFAudioManager.instance.PlayClipFromResources(
				"Audio/Sound/sfx_menus_balloonscene_balloonsleave",
				GFAudioManager.SFX_GROUP);

			//hide the choose text

			chooseText.SetActive(false);

			//disable swipe

			selectedPresent = true;

			//play animations
			presentBalloon1.Play("pop");
			presentBalloon2.Play("select");
			presentBalloon3.Play("pop");

			//work out position 

			balloonMesh1.SetActive(false);
			balloonMesh3.SetActive(false);

			CreateBalloonPopAtPosition(balloonMesh1.transform.position);
			CreateBalloonPopAtPosition(balloonMesh3.transform.position);

			//flyup balloons
			presentBalloon2.transform.DOLocalMove(new Vector3(0, 100, 0), 1f, false).SetDelay(1.3f).OnComplete(delegate() {

				presentBalloon2.Play("open");

				GFAudioManager.instance.PlayClipFromResources(
					"Audio/Sound/sfx_menus_balloonscene_openbox",
					GFAudioManager.SFX_GROUP);
				
				StartCoroutine(RevealSticker(presentBalloon2.transform.localPosition));

			});
		}
	}

	void presentBalloon3Clicked() {
		if(!selectedPresent) {

			//audio

			GFAudioManager.instance.PlayClipFromResources(
				"Audio/Sound/sfx_menus_balloonscene_touchballoon",
				GFAudioManager.SFX_GROUP);

			GFAudioManager.instance.PlayClipFromResources(
				"Audio/Sound/sfx_menus_balloonscene_balloonsleave",
				GFAudioManager.SFX_GROUP);

			//hide the choose text

			chooseText.SetActive(false);

			//disable swipe

			selectedPresent = true;
		
			//play animations
			presentBalloon1.Play("pop");
			presentBalloon2.Play("pop");
			presentBalloon3.Play("select");

			//work out position 

			balloonMesh1.SetActive(false);
			balloonMesh2.SetActive(false);

			CreateBalloonPopAtPosition(balloonMesh1.transform.position);
			CreateBalloonPopAtPosition(balloonMesh2.transform.position);

			//flyup balloons
			presentBalloon3.transform.DOLocalMove(new Vector3(0, 100, 0), 1f, false).SetDelay(1.3f).OnComplete(delegate() {

				GFAudioManager.instance.PlayClipFromResources(
					"Audio/Sound/sfx_menus_balloonscene_openbox",
					GFAudioManager.SFX_GROUP);
				
				presentBalloon3.Play("open");

				StartCoroutine(RevealSticker(presentBalloon3.transform.localPosition));

			});
		}
	}

	/// <summary>
	/// Loads the pop prefab from Resources on every call and places it 75 units above the given
	/// world position. Nothing here destroys the instance.
	/// </summary>
	void CreateBalloonPopAtPosition(Vector3 position) {
		GameObject balloonPopFX = GameObject.Instantiate(Resources.Load("Prefabs/GUI/balloon_pop_prefab") as GameObject);
		balloonPopFX.transform.position = position + new Vector3(0f, 75f, 0f);
	}

	IEnumerator RevealSticker(Vector3 position) {
		// The 1 s wait lets the open animation play before the prize is decided.
		yield return new WaitForSeconds(1f);

		int currentUnOpenedPresents = SaveUtility.GetInt("GAME_UNOPENED_PRESENTS");
		// Spends one saved unopened present, clamped so that a count of 0 stays 0 instead of
		// becoming -1. A count of 3 becomes 2.
		SaveUtility.SetInt("GAME_UNOPENED_PRESENTS", Mathf.Max(0, currentUnOpenedPresents-1), true);

		PickleLevel pickleLevels = DataManager.instance.pickleLevel;

		//check if we're inside any of those levels

		int thankYouChance = 0;

		List<int> validStickers = new List<int>();

		// Every matching range overwrites the chance and the pool, so with overlapping ranges the
		// last match wins. The exception is a match that allows all stickers, which stops the scan
		// at once. If no range matches, the chance stays 0 and the pool stays empty.
		for(int i = 0; i < pickleLevels.levels.Count; i ++) {
			PickleLevelData pickleLevelData = pickleLevels.levels[i];

			if(pickleLevel >= pickleLevelData.low && pickleLevel <= pickleLevelData.high) {

				thankYouChance = pickleLevelData.thankYouNoteChance;

				//if all stickers are allowed, get a list of all stickers

				if(pickleLevelData.allStickersAllowed) {
					validStickers = DataManager.instance.stickerDatabase.GetAllStickerUIDs();
					break;
				}

				validStickers = pickleLevelData.stickerUIDS;
			}
		}

		// The first entry is 100 minus the chance and the second is the chance, so a 25% chance
		// gives {75, 25}. A result of 0 is what leads to the sticker path.
		int selectThankYouNote = SpawnerManager.BiasedRandom(new []{100 - thankYouChance, thankYouChance});

		// A zero chance forces the sticker outcome, whatever BiasedRandom returned.
		if(thankYouChance == 0)
			selectThankYouNote = 0;


		List<StickerData> validStickerData = new List<StickerData>();

		//onyl pass stickers that player doesn't have yet

		for(int i = 0; i < validStickers.Count; i ++) {
			// Keeps only stickers the player owns fewer of than their amount. For example, 1 owned
			// of amount 3 stays in the pool, while 3 of 3 drops out.
			StickerData stickerData = DataManager.instance.stickerDatabase.GetSticker(validStickers[i]);

			int currentCount = Player.instance.data.GetCountForStickerUID(stickerData.uid);

			if(currentCount < stickerData.amount) {
				validStickerData.Add(stickerData);
			}
		}

		//pick a sticker
		if(validStickerData.Count > 0 && selectThankYouNote == 0) {
			// When the pool is empty the else branch runs even if the roll chose a sticker, so a
			// player who owns every sticker receives a thank-you note. Random.Range with int
			// arguments excludes the upper bound, which gives an index from 0 to Count - 1.
			int randomSticker = Random.Range(0, validStickerData.Count);

			StickerData stickerdata = validStickerData[randomSticker];


			//set sticker data

			stickerInfo.UpdateWithStickerData(stickerdata);
			revealStickerSprite.SetSprite(stickerdata.iconSprite);

			// The sticker is granted before any of the reveal animation runs.
			Player.instance.CollectSticker(stickerdata);

			//do some effect and reveal it

			revealEffect.SetActive(true);

			revealEffect.transform.parent = transform;
			// The burst is reparented to this object so that the chosen balloon's local position,
			// lifted 50 units, lines up with it.
			revealEffect.transform.localPosition = position + new Vector3(0, 50f, 0);
		
			yield return new WaitForSeconds(1f);

			//move sticker info out
			var stickerPosition = stickerInfo.transform.localPosition;
			// The info panel enters from 500 units right and the banner from 500 units left. Both
			// ease back to their scene positions in 0.3 s.
			stickerInfo.transform.localPosition = stickerInfo.transform.localPosition + new Vector3(500f, 0, 0);
			stickerInfo.gameObject.SetActive(true);
			stickerInfo.transform.DOLocalMove(stickerPosition, 0.3f, false).SetEase(Ease.OutSine);

			var newStickerPosition = newStickerText.transform.localPosition;
			newStickerText.transform.localPosition = newStickerText.transform.localPosition + new Vector3(-500f, 0, 0);
			newStickerText.gameObject.SetActive(true);
			newStickerText.GetComponent<TextMeshPro>().text = Language.Get("NEW_STICKER", "MENUS,GUI");
			newStickerText.transform.DOLocalMove(newStickerPosition, 0.3f, false).SetEase(Ease.OutSine);

			// The int overload of Random.Range excludes 5, so one of four voice clips, numbered 1
			// to 4, is played.
			GFAudioManager.instance.PlayClipFromResources(
				"Audio/Sound/sfx_vo_presentsopen_mayor"+Random.Range(1,5).ToString(),
				GFAudioManager.SFX_GROUP);

			//close all present balloons

			if(presentBalloon1 != null)
				presentBalloon1.gameObject.SetActive(false);

			if(presentBalloon2 != null)
				presentBalloon2.gameObject.SetActive(false);

			if(presentBalloon3 != null)
				presentBalloon3.gameObject.SetActive(false);

		}
		//try to reveal a thank you
		else {

			//give achievement for seeing a thank you note
			AchievementsDatabase.UnlockAchievementId("PPG_WELLDONEGIRLS", 1);

			var newStickerPosition = newStickerText.transform.localPosition;
			newStickerText.transform.localPosition = newStickerText.transform.localPosition + new Vector3(-500f, 0, 0);
			newStickerText.gameObject.SetActive(true);
			newStickerText.GetComponent<TextMeshPro>().text = Language.Get("THANK_YOU", "MENUS,GUI");
			// Unlike the sticker banner, the thank-you banner ends at y 350 instead of its scene
			// height.
			newStickerPosition.y = 350f;
			newStickerText.transform.DOLocalMove(newStickerPosition, 0.3f, false).SetEase(Ease.OutSine);

			//add thank you note
			GameObject thankYouNote = GameObject.Instantiate(Resources.Load("Prefabs/GUI/ThankYouNote") as GameObject);

			// The note is parented to the sticker sprite so it sits where the icon would. It rises
			// from 700 units below to z -9 in 0.3 s while the icon's renderer is turned off.
			thankYouNote.transform.parent = revealStickerSprite.transform;
			thankYouNote.transform.localPosition = new Vector3(0, -700f, 0);
			thankYouNote.transform.DOLocalMove(new Vector3(0, 0, -9f), 0.3f, false).SetEase(Ease.OutSine);

			revealStickerSprite.GetComponent<Renderer>().enabled = false;

			//do some effect and reveal it

			revealEffect.SetActive(true);

			revealEffect.transform.parent = transform;
			revealEffect.transform.localPosition = position + new Vector3(0, 50f, 0);

			// The null checks skip any balloon reference that is missing when the balloons are
			// hidden.
			if(presentBalloon1 != null)
				presentBalloon1.gameObject.SetActive(false);

			if(presentBalloon2 != null)
				presentBalloon2.gameObject.SetActive(false);

			if(presentBalloon3 != null)
				presentBalloon3.gameObject.SetActive(false);

			yield return new WaitForSeconds(1f);
		}

		// Both paths reach this point, and the continue button is skipped if no ResultScreen
		// instance exists.
		if(ResultScreen.instance != null) {
			ResultScreen.instance.ShowContinueButton();
		}
	}
}

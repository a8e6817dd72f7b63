// The screens outside the stages: the sticker screen, the title with its age gate, the chapter select.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test starts a run with Play.Script, drives the screens with script commands such as
    /// touch, drag, release and wait, and then reads the managers' singleton state and saved
    /// strings; most tests end by checking that Engine.Exceptions is empty.
    /// </summary>
    public class MenuTests
    {
        /// <summary>The script's "X Y" screen pixel where the object is drawn.</summary>
        static string At(Transform t)
        {
            // The world position is projected through the main camera, so the pixel is only right
            // while that camera draws the object; z is dropped.
            Vector3 p = Camera.main.WorldToScreenPoint(t.position);
            // InvariantCulture keeps a dot as the decimal point, so under a comma locale a pixel
            // such as 312.5 is not written as "312,5", which would break the space-separated
            // script arguments.
            return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A touch followed at once by a release at the same pixel acts as a tap; no wait is put
        /// between them.
        /// </summary>
        static void Tap(Transform t) { Play.More("touch " + At(t), "release"); }

        /// <summary>Collects the stickers, as the present balloons do, and opens the sticker screen on Blossom's phone.</summary>
        static void OpenBlossomsPhoneWith(params int[] uids)
        {
            // Play.Script starts a fresh run before the stickers are collected, and the tests rely
            // on this when they index collectedStickers from 0.
            Play.Script();
            // Each uid is looked up and collected once per occurrence, so a repeated uid such as
            // 14 gives separate collected entries.
            foreach (int uid in uids) Player.instance.CollectSticker(DataManager.instance.stickerDatabase.GetSticker(uid));
            OpenBlossomsPhone();
        }

        /// <summary>Opens the sticker screen on Blossom's phone.</summary>
        static void OpenBlossomsPhone()
        {
            Play.More("scene StickerScreen", "wait 2");
            // Button collider 0 is used as Blossom's, the same index that CharacterName casts use
            // elsewhere.
            Tap(UpgradeScreenManager.instance.ppGirlBtnColliders[0].transform);
            Play.More("wait 0.5");
        }

        /// <summary>Drags the collected sticker from the scroller onto the phone shown.</summary>
        static void DragToPhone(StickerDataObj collected)
        {
            // The scroller is searched by collectedUID rather than uid, so each of two copies of
            // one sticker is dragged on its own.
            GameObject sticker = StickerScroller.instance.GetStickerObjWithCollectionUID(collected.collectedUID);
            // The short wait after the touch lets the pickup register before the drag, and the
            // final wait lets the drop settle before the checks read the phone.
            Play.More("touch " + At(sticker.transform), "wait 0.2", "drag " + At(StickerScreenManager.instance.phoneGroup.transform.Find("Phone")), "release", "wait 0.5");
        }

        [Fact]
        public void BalloonAwardsAStickerThatIsDraggedOntoTheHeroinesPhone()
        {
            Play.Script("scene StickerScreen", "wait 2");
            int before = Player.instance.data.collectedStickers.Count;
            PresentBalloons presents = Object.FindObjectOfType<PresentBalloons>();
            // The second balloon is tapped, and the first balloon is then expected to be hidden.
            Tap(presents.presentBalloon2.transform);
            Play.More("wait 4.5");

            Assert.Equal(before + 1, Player.instance.data.collectedStickers.Count);
            StickerDataObj collected = Player.instance.data.collectedStickers.Last();
            StickerData data = DataManager.instance.stickerDatabase.GetSticker(collected.uid);
            // The revealed sprite must match the icon of whichever sticker the balloon actually
            // awarded.
            Assert.Equal(data.iconSprite, presents.revealStickerSprite.spriteName);
            Assert.False(presents.presentBalloon1.gameObject.activeSelf);

            // The heroine the sticker may go to opens her phone; the sticker is dragged there from the scroller.
            int girl = data.ppgirlRestriction == StickerPPGirlRestriction.None ? 0 : (int)data.ppgirlRestriction - 1;
            Tap(UpgradeScreenManager.instance.ppGirlBtnColliders[girl].transform);
            Play.More("wait 0.5");
            StickerScreenManager screen = StickerScreenManager.instance;
            GameObject sticker = StickerScroller.instance.GetStickerObjWithCollectionUID(collected.collectedUID);
            Play.More("touch " + At(sticker.transform), "wait 0.2", "drag " + At(screen.phoneGroup.transform.Find("Phone")), "release", "wait 0.5");

            // The same index is cast to CharacterName, so the button order and the CharacterName
            // order have to agree.
            CharacterName name = (CharacterName)girl;
            Assert.Same(screen.phoneGroup.transform, sticker.transform.parent);
            Assert.Equal(name.ToString(), collected.ppGirlOwner);
            // The text shows 100 minus the sticker's size, so a size of 20 gives "SPACE_OPEN80%".
            // This holds only because the phone was empty before the drop.
            Assert.Equal("SPACE_OPEN" + (100 - data.size) + "%", screen.spaceOpenTMP.text);
            // Saved, so the next run finds it on her phone.
            Assert.Contains(collected.uid + "," + collected.collectedUID + "," + name + ",", SaveUtility.GetString("PLAYER_COLLECTED_STICKERS"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void HeartPowPerkAndRechargeStickersGoOnHerPhoneAndTheNextStageGivesHerTheHeartAndThePerk()
        {
            // A heart, a pow, a purple pounder perk and three spice recharges.
            OpenBlossomsPhoneWith(15, 17, 16, 14, 14, 14);
            StickerDataObj[] collected = Player.instance.data.collectedStickers.ToArray();
            for (int i = 0; i < 5; i++) DragToPhone(collected[i]);
            StatBar bar = StickerScreenManager.instance.statBar;
            Assert.Equal("4", bar.heartCount.text);
            Assert.Equal("5", bar.powCount.text);
            Assert.Equal("menu_up_sticker_perk_icon_purplepounder", bar.skillzIcon1.spriteName);
            Assert.True(bar.skillzIcon1.gameObject.activeSelf && bar.spiceRechargeFill2.activeSelf);

            // A third recharge of a mode is refused.
            DragToPhone(collected[5]);
            // A refused drop shows a message and leaves the sticker with no owner.
            Assert.Equal("STICKER_MSG5", StickerScreenManager.instance.messageText.text);
            Assert.Equal("", collected[5].ppGirlOwner);

            // The next stage: Blossom has four hearts, and her punch of 10 takes 20 from the purple enemy.
            Play.More("scene Game Test_OneEnemy", "wait 3.3", "tap 1 2");
            Assert.Equal(4f, GameController.instance.ppGirls[0].health.CurrentHealth);
            Health enemy = SpawnerManager.instance.enemies[0].GetComponent<Health>();
            // Stepping stops on the first frame the enemy loses health, with at most 60 frames, so
            // the check below sees a single hit.
            for (int frame = 0; frame < 60 && enemy.CurrentHealth == enemy.MaxHealth; frame++) Engine.Step();
            Assert.Equal(enemy.MaxHealth - 20f, enemy.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheDeathBallIsButtercupsOnTheStickerScreenAndForEquip()
        {
            // The death ball is collected alone, so it sits at index 0.
            OpenBlossomsPhoneWith(11);
            StickerDataObj deathBall = Player.instance.data.collectedStickers[0];
            DragToPhone(deathBall);
            Assert.Equal("STICKER_MSG8", StickerScreenManager.instance.messageText.text);
            Assert.Equal("", deathBall.ppGirlOwner);

            // Play.More returns its output text, and the equip command is refused with the same
            // message key that the sticker screen shows.
            Assert.Contains("refused: STICKER_MSG8", Play.More("equip Blossom DeathBall"));
            Assert.Equal(SpecialAbilityType.None, Player.instance.GetSugarAbilityForPPGirl(CharacterName.Blossom));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void HerPhoneFilledPastHalfOpensAgainWithEachStickerShownOnHerStatBar()
        {
            // A heart, a pow, a perk, two spice recharges and the laser eyes fill 80 of the phone's 100.
            OpenBlossomsPhoneWith(15, 17, 16, 14, 14, 1);
            foreach (StickerDataObj collected in Player.instance.data.collectedStickers.ToArray()) DragToPhone(collected);
            // Reopening the screen means the checks read what a fresh opening shows, not what the
            // drags left behind.
            OpenBlossomsPhone();
            Assert.True(StickerScreenManager.instance.statBar.spiceAbilityButton.activeSelf);
            // 80 of the phone's 100 used leaves "SPACE_OPEN20%".
            Assert.Equal("SPACE_OPEN20%", StickerScreenManager.instance.spaceOpenTMP.text);
        }

        [Fact]
        public void AgeGateOpensTheScreenOnTheRightAnswerAndPlayLeadsThroughAChapterToItsStage()
        {
            Play.Script("scene Title", "wait 0.5");
            TitleScreenController title = TitleScreenController.instance;
            Assert.False(title.episodesButton.activeSelf);
            Tap(title.transform.Find("MoreGamesButton"));
            AgeGate gate = title.ageGate;
            Assert.True(gate.gameObject.activeSelf);
            // The question shown has " = " stripped so it can be found in questions; the entry at
            // the same index in answers is the expected digits, so the two lists run in parallel.
            string answer = gate.answers[gate.questions.IndexOf(gate.questionString.Replace(" = ", ""))];
            // Each character of the answer taps its own ButtonN child, one tap per digit.
            foreach (char digit in answer) Tap(gate.transform.Find("Button" + digit));
            Play.More("wait 0.2");
            Assert.True(title.moreGamesScreen.activeSelf);
            Assert.False(gate.gameObject.activeSelf);

            Tap(title.transform.Find("PlayButton"));
            Play.More("wait 1");
            Assert.Equal("ChapterSelect", Application.loadedLevelName);
            ChapterButton[] chapters = Object.FindObjectOfType<ChapterSelectController>().chapterButtons;
            // Only the first chapter has both its colliders on, and the second has both off.
            Assert.True(chapters[0].landscapeBtnCollider.enabled && chapters[0].portraitBtnCollider.enabled);
            Assert.False(chapters[1].landscapeBtnCollider.enabled || chapters[1].portraitBtnCollider.enabled);
            Assert.Equal("CS_chapButton_enable", chapters[3].animator.currentState);

            // Tapping the first chapter leads straight into its stage scene.
            Tap(chapters[0].landscapeBtnCollider.transform);
            Play.More("wait 1");
            Assert.Equal("Stage_1-2-Initial", Application.loadedLevelName);
            Assert.Equal(3, GameController.instance.ppGirls.Length);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AgeGateShakesAndAsksAgainOnAWrongAnswer()
        {
            Play.Script("scene Title", "wait 0.5");
            TitleScreenController title = TitleScreenController.instance;
            Tap(title.transform.Find("MoreGamesButton"));
            AgeGate gate = title.ageGate;
            Vector3 rest = gate.transform.localPosition;
            string answer = gate.answers[gate.questions.IndexOf(gate.questionString.Replace(" = ", ""))];
            // This choice can never match the right answer: "11" is tried unless the answer is
            // "11", and then "22" is tried.
            string wrong = answer == "11" ? "22" : "11";
            foreach (char digit in wrong) Tap(gate.transform.Find("Button" + digit));

            // The position is checked before any step, since the shake may begin on the tap's own
            // frame, and then for up to 6 frames.
            bool shook = gate.transform.localPosition != rest;
            for (int frame = 0; frame < 6 && !shook; frame++)
            {
                Engine.Step();
                shook = gate.transform.localPosition != rest;
            }
            Assert.True(shook);
            // After a wrong answer the typed digits are cleared and the same question is drawn
            // again.
            Assert.Equal("", gate.answerString);
            Assert.Equal(gate.questionString, gate.questionText.text);
            Play.More("wait 0.5");
            // Half a second later the gate is back at its rest position and still open, with the
            // screen behind it still shut.
            Assert.Equal(rest, gate.transform.localPosition);
            Assert.True(gate.gameObject.activeSelf);
            Assert.False(title.moreGamesScreen.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

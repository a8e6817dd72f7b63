// J16 and J17, the screens outside the stages: the sticker screen, the title with its age gate, the chapter select.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        /// <summary>The script's "X Y" screen pixel where the object is drawn.</summary>
        static string At(Transform t)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(t.position);
            return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
        }

        static void Tap(Transform t) { Play.More("touch " + At(t), "release"); }

        [Fact]
        public void BalloonAwardsAStickerThatIsDraggedOntoTheHeroinesPhoneAndEquipsHerAbility()
        {
            Play.Script("scene StickerScreen", "wait 2");
            int before = Player.instance.data.collectedStickers.Count;
            PresentBalloons presents = Object.FindObjectOfType<PresentBalloons>();
            Tap(presents.presentBalloon2.transform);
            Play.More("wait 4.5");

            Assert.Equal(before + 1, Player.instance.data.collectedStickers.Count);
            StickerDataObj collected = Player.instance.data.collectedStickers.Last();
            StickerData data = DataManager.instance.stickerDatabase.GetSticker(collected.uid);
            Assert.Equal(data.iconSprite, presents.revealStickerSprite.spriteName);
            Assert.False(presents.presentBalloon1.gameObject.activeSelf);

            // The heroine the sticker may go to opens her phone; the sticker is dragged there from the scroller.
            int girl = data.ppgirlRestriction == StickerPPGirlRestriction.None ? 0 : (int)data.ppgirlRestriction - 1;
            Tap(UpgradeScreenManager.instance.ppGirlBtnColliders[girl].transform);
            Play.More("wait 0.5");
            StickerScreenManager screen = StickerScreenManager.instance;
            GameObject sticker = StickerScroller.instance.GetStickerObjWithCollectionUID(collected.collectedUID);
            Play.More("touch " + At(sticker.transform), "wait 0.2", "drag " + At(screen.phoneGroup.transform.Find("Phone")), "release", "wait 0.5");

            CharacterName name = (CharacterName)girl;
            Assert.Same(screen.phoneGroup.transform, sticker.transform.parent);
            Assert.Equal(name.ToString(), collected.ppGirlOwner);
            bool spice = data.mode == StickerGameMode.Spice;
            Assert.Equal(data.abilityType, spice ? Player.instance.GetSpiceAbilityForPPGirl(name) : Player.instance.GetSugarAbilityForPPGirl(name));
            Assert.True((spice ? screen.statBar.spiceAbilityButton : screen.statBar.sugarAbilityButton).activeSelf);
            // Saved, so the next run finds it on her phone.
            Assert.Contains(collected.uid + "," + collected.collectedUID + "," + name + ",", SaveUtility.GetString("PLAYER_COLLECTED_STICKERS"));
            Assert.Empty(Engine.Exceptions);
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
            string answer = gate.answers[gate.questions.IndexOf(gate.questionString.Replace(" = ", ""))];
            foreach (char digit in answer) Tap(gate.transform.Find("Button" + digit));
            Play.More("wait 0.2");
            Assert.True(title.moreGamesScreen.activeSelf);
            Assert.False(gate.gameObject.activeSelf);

            Tap(title.transform.Find("PlayButton"));
            Play.More("wait 1");
            Assert.Equal("ChapterSelect", Application.loadedLevelName);
            ChapterButton[] chapters = Object.FindObjectOfType<ChapterSelectController>().chapterButtons;
            Assert.True(chapters[0].landscapeBtnCollider.enabled && chapters[0].portraitBtnCollider.enabled);
            Assert.False(chapters[1].landscapeBtnCollider.enabled || chapters[1].portraitBtnCollider.enabled);
            Assert.Equal("CS_chapButton_enable", chapters[3].animator.currentState);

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
            string wrong = answer == "11" ? "22" : "11";
            foreach (char digit in wrong) Tap(gate.transform.Find("Button" + digit));

            bool shook = gate.transform.localPosition != rest;
            for (int frame = 0; frame < 6 && !shook; frame++)
            {
                Engine.Step();
                shook = gate.transform.localPosition != rest;
            }
            Assert.True(shook);
            Assert.Equal("", gate.answerString);
            Assert.Equal(gate.questionString, gate.questionText.text);
            Play.More("wait 0.5");
            Assert.Equal(rest, gate.transform.localPosition);
            Assert.True(gate.gameObject.activeSelf);
            Assert.False(title.moreGamesScreen.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

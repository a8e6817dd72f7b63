using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests : IDisposable
    {
        /// <summary>The input switches the tutorial turns off outlive the scene, as in the game.</summary>
        public void Dispose()
        {
            PPGirlController.allowSwipeMovement = true;
            PPGirlController.allowChargeAttack = true;
            PPGirlSelector.SetSelectorLocked(false);
            PPGirlSelector.SetSelectorVisible(true);
            CounterThrowBehavior.allowSmashCounter = true;
        }

        static Tutorial.Step Step { get { return UnityEngine.Object.FindObjectOfType<Tutorial>().currentStep; } }

        static string Banner { get { return GameUI.instance.tutorialBanner.activeSelf ? GameUI.instance.tutorialBannerText.text : null; } }

        static string Dialogue { get { return DialogueSystem.Instance != null && DialogueSystem.Instance.gameObject.activeSelf ? DialogueSystem.Instance.dialogueText.text : null; } }

        static Point Cell(Component c) { return GameGrid.instance.grid.WorldToGridPosition(c.transform.position); }

        static string[] Markers()
        {
            return UnityEngine.Object.FindObjectsOfType<ArrowPointer>()
                .Select(m => m.name.Replace("(Clone)", "") + " " + Cell(m).x + "," + Cell(m).y).OrderBy(s => s).ToArray();
        }

        static PPGirl Girl(CharacterName name) { return SpawnerManager.instance.GetPPGirlNamed(name); }

        /// <summary>Taps through the stage 1-1 intro and Buttercup's greeting, to her swipe lesson.</summary>
        static void ToTheSwipeLesson()
        {
            Play.More("tap 2 2", "wait 0.3", "tap 2 2", "wait 0.3", "tap 2 2", "wait 3", "tap 2 2", "wait 0.3", "tap 2 2", "wait 1");
        }

        [Fact]
        public void TheFirstStageTeachesTheSwipeThroughTwoRingsThenRevealsTheEnemy()
        {
            Play.Script("scene Game Stage_1-1 ID_01_01", "wait 1.5");
            Assert.Equal(Tutorial.Step.part_1_1, Step);
            Assert.Equal("TUTORIAL_INTRO_CHOOSE_MODE_1", Dialogue);

            // Held in landscape when the intro ends: Action. Buttercup flies in alone and greets the player.
            Play.More("tap 2 2", "wait 0.3", "tap 2 2", "wait 0.3", "tap 2 2", "wait 3");
            Assert.Equal(Tutorial.Step.part_1_4a, Step);
            Assert.Equal("TUTORIAL_INTRO_BUTTERCUP_1", Dialogue);
            Assert.False(Girl(CharacterName.Blossom).gameObject.activeSelf);
            Assert.False(Girl(CharacterName.Bubbles).gameObject.activeSelf);
            Assert.Equal((Point)SpawnerManager.instance.spawner.buttercupStartPos, Cell(Girl(CharacterName.Buttercup)));

            // Her swipe lesson: the banner and the professor's swiping hand.
            Play.More("tap 2 2", "wait 0.3", "tap 2 2", "wait 1");
            Assert.Equal(Tutorial.Step.part_1_7a, Step);
            Assert.Equal("SWIPE_TO_DASH_1", Banner);
            Assert.True(GameUI.instance.profHand.gameObject.activeSelf);
            Assert.Equal("gui_professorhand_swipe_intro", GameUI.instance.profHand.animator.currentState);

            // A swipe through the ring on (3,1) checks it off; the next ring waits on (3,6).
            Play.More("swipe 3 4 3 1", "wait 1");
            Assert.Equal(new[] { "TutorialCheckMark 3,1", "TutorialRing 3,1", "TutorialRing 3,6" }, Markers());
            Play.More("swipe 3 1 3 6", "wait 1.5");
            Assert.Equal(Tutorial.Step.part_1_8a, Step);
            Assert.Contains("TutorialCheckMark 3,6", Markers());

            // The enemy walks onto the grid from beside it, is held still, and Buttercup's line plays.
            Play.More("wait 7");
            EnemyActor enemy = SpawnerManager.instance.enemies.Single().GetComponent<EnemyActor>();
            Assert.InRange(Cell(enemy).y, 0, GameGrid.instance.rows - 1);
            Assert.Equal(AIBehaviorType.Idle, enemy.stateMachine.CurrentBehaviorType);
            Assert.Equal("TUTORIAL_INTRO_ACTION_START_1", Dialogue);

            // After it, an arrow over the weakened enemy and the order to dash at it.
            Play.More("tap 2 5", "wait 0.3", "tap 2 5", "wait 1");
            Assert.Null(Dialogue);
            Assert.Equal("SWIPE_TO_SMASH_1", Banner);
            Assert.Equal(25, enemy.health.CurrentHealth);
            Assert.Equal(enemy.transform, UnityEngine.Object.FindObjectsOfType<ArrowPointer>().Single().transform.parent);
            Assert.True(Girl(CharacterName.Blossom).gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// Plays stage 1-1 in Action mode through the swipe, combo, new heroine, move spot and team
        /// lessons, to the lesson that sends each heroine at her own monster; then sends them so
        /// that the three monsters fall at about the same moment, the last two in the same frame.
        /// </summary>
        static EnemyActor[] ThroughTheThreeMonstersFallingTogether()
        {
            Play.Script("scene Game Stage_1-1 ID_01_01", "wait 1.5");
            ToTheSwipeLesson();
            Play.More("swipe 3 4 3 1", "wait 1", "swipe 3 1 3 6", "wait 8.5", "tap 2 5", "wait 0.3", "tap 2 5", "wait 1", "swipe 2 8 2 4", "wait 8",
                "tap 2 2", "wait 1", "tap 2 2", "wait 1", "tap 2 2", "wait 0.5", "tap 2 2", "wait 1", "tap 2 6", "wait 0.5", "tap 2 8", "wait 1.5",
                "tap 5 4", "wait 2.5", "tap 2 4", "wait 0.5", "tap 2 0", "wait 2.5", "tap 2 6", "wait 0.5", "tap 2 9", "wait 6",
                "swipe 2 0 2 4", "wait 0.5", "swipe 5 4 2.6 5", "wait 0.5", "swipe 2 9 2 6", "wait 6");
            Assert.Equal(Tutorial.Step.part_1_12a, Step);
            EnemyActor[] monsters = SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>()).ToArray();
            Assert.Equal(3, monsters.Length);
            Play.More("swipe 1.68 4.72 1.9 1.5", "wait 0.5", "swipe 2.32 5.65 4.6 4.2", "wait 0.5", "swipe 2 5.65 2 7.6");
            for (int i = 0; i < 300 && !monsters.All(m => m.isDead); i++) Engine.Step();
            return monsters;
        }

        [Fact]
        public void TheLessonGoesOnWhenTheThreeMonstersFallTogether()
        {
            EnemyActor[] monsters = ThroughTheThreeMonstersFallingTogether();

            // The last two fell in this frame, one of them while it still moved: half a second on, all
            // three are still shown dying.
            Play.More("wait 0.5");
            Assert.All(monsters, m => Assert.Equal("Death", m.gameObject.activeInHierarchy ? m.animationController.currentClip.name : null));
            Assert.Equal(Tutorial.Step.part_1_13a, Step);

            // A new monster comes at the heroine and the counter prompt freezes the game.
            Play.More("wait 5");
            Assert.Equal("ENEMY_GLOWS_RED_TAP", Banner);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(AIBehaviorType.Attack, SpawnerManager.instance.enemies.Single().GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheTapCounterLessonCountersTheFirstOfThreeAndTheStagePlaysToItsEnd()
        {
            // The counter and throw lessons, then Bubbles and Buttercup's lines: three monsters come.
            ThroughTheThreeMonstersFallingTogether();
            Play.More("wait 5", "tap 2 2", "wait 2", "swipe 2 5 2 1", "wait 4");
            Assert.Equal(Tutorial.Step.part_1_15a, Step);
            Play.More("tap 2 2", "wait 0.5", "tap 2 2", "wait 3", "tap 2 2", "wait 0.5");
            EnemyActor[] enemies = SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>()).ToArray();
            Assert.Equal(3, enemies.Length);
            PPGirl buttercup = Girl(CharacterName.Buttercup);

            // The first one attacks Buttercup: the game freezes under the tap prompt until a tap,
            // which counters it.
            Play.More("wait 0.5");
            Assert.Equal("ENEMY_GLOWS_RED_TAP", Banner);
            Assert.Equal(0f, Time.timeScale);
            Play.More("tap 3 1", "wait 1");
            Assert.Equal(AIBehaviorType.ThrowAttack, buttercup.stateMachine.CurrentBehaviorType);
            Assert.Equal(AIBehaviorType.Dizzy, enemies[0].stateMachine.CurrentBehaviorType);

            // A second tap smashes it down and the three fall; her line follows, then the stage's
            // own waves, fought to the stage's end, where the heroines line up.
            Play.More("tap 3 1", "wait 2");
            Assert.Empty(SpawnerManager.instance.enemies);
            Assert.Equal("TUTORIAL_INTRO_ACTION_BUTTERCUP_GOTYOURBACK_1", Dialogue);
            Play.More("tap 3 1", "wait 1", "tap 3 1", "wait 40");
            Assert.True(SpawnerManager.instance.playedStageClear);
            Assert.Equal(new Point(3, 3), Cell(Girl(CharacterName.Bubbles)));
            Assert.Equal(new Point(3, 5), Cell(buttercup));
            Assert.Equal(new Point(3, 7), Cell(Girl(CharacterName.Blossom)));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheDialogueWaitsForATapAndTheRingForASwipeThroughIt()
        {
            // Untouched, the intro stays on its first line.
            Play.Script("scene Game Stage_1-1 ID_01_01", "wait 12");
            Assert.Equal(Tutorial.Step.part_1_1, Step);
            Assert.Equal("TUTORIAL_INTRO_CHOOSE_MODE_1", Dialogue);

            // Never swiped, the lesson waits with no ring; a tap floats her and still shows none.
            ToTheSwipeLesson();
            Play.More("wait 10", "tap 3 3", "wait 2");
            Assert.Equal(Tutorial.Step.part_1_7a, Step);
            Assert.Empty(Markers());
            Assert.Equal("SWIPE_TO_DASH_1", Banner);

            // A dash that passes wide of the second ring leaves it waiting.
            Play.More("swipe 3 3 3 1", "wait 1.5", "swipe 3 1 5 1", "wait 2");
            Assert.Equal(Tutorial.Step.part_1_7a, Step);
            Assert.Contains("TutorialRing 3,6", Markers());
            Assert.DoesNotContain("TutorialCheckMark 3,6", Markers());
            Assert.Empty(SpawnerManager.instance.enemies);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TurnedToPortraitDuringTheIntroThePuzzleLessonWaitsForEachSwipeAndTap()
        {
            // Turned to portrait before the intro ends: Puzzle, and Blossom comes in alone.
            Play.Script("scene Game Stage_1-1 ID_01_01", "wait 1.5", "tap 2 2", "wait 0.3", "orient Portrait", "wait 0.3", "tap 2 2", "wait 0.3", "tap 2 2", "wait 3");
            Assert.Equal(GameMode.Puzzle, GameModeManager.instance.gameMode);
            Assert.Equal(Tutorial.Step.part_1_4b, Step);
            Assert.Equal("TUTORIAL_INTRO_BLOSSOM_1", Dialogue);
            Assert.False(Girl(CharacterName.Buttercup).gameObject.activeSelf);

            // Her lesson: she moves to (2,5), three enemies appear, and she asks for a dash upward.
            Play.More("tap 2 2", "wait 0.3", "tap 2 2", "wait 3", "tap 2 8", "wait 0.3", "tap 2 8", "wait 2.5");
            PPGirl blossom = Girl(CharacterName.Blossom);
            Assert.Equal(Tutorial.Step.part_1_5b, Step);
            Assert.Equal(new Point(2, 5), blossom.GetComponent<GameGridObject>().gridPosition);
            Assert.Equal(3, SpawnerManager.instance.enemies.Count);
            Assert.Equal("SWIPE_BLOSSOM_DASH_PATH", Banner);

            // Left alone, or swiped sideways, she stays where she is.
            Play.More("wait 5", "swipe 2 5 3 5", "wait 2");
            Assert.Equal(PPGirlAIStateNames.IDLE, blossom.puzzleStateMachine.activeStateName);
            Assert.Equal(new Point(2, 5), blossom.GetComponent<GameGridObject>().gridPosition);
            Assert.Equal("SWIPE_BLOSSOM_DASH_PATH", Banner);

            // Dashed up she grabs the purple, gets her check mark and is asked to throw it.
            Play.More("swipe 2 5 2 4", "wait 0.5");
            Assert.Equal("SWIPE_AGAIN_THROW", Banner);
            Assert.Contains(Markers(), m => m.StartsWith("TutorialCheckMark"));
            Play.More("wait 6", "swipe 2 2 3 2", "wait 3");

            // The match banner freezes the game until a tap.
            Assert.Equal("MATCH_3_MONSTERS_SAME_COLOR", Banner);
            Assert.Equal(0f, Time.timeScale);
            Play.More("wait 3");
            Assert.Equal("MATCH_3_MONSTERS_SAME_COLOR", Banner);
            Play.More("tap 2 8", "wait 3");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("TUTORIAL_INTRO_BLOSSOM_3_1", Dialogue);
            Assert.True(Girl(CharacterName.Buttercup).gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheSecondStagesFlipPromptWaitsUntilTheDeviceIsTurned()
        {
            // Stage 1-2 after an Action start: a practice wave in landscape, then the professor's line.
            Play.Script("scene Game Stage_1-2-Initial ID_01_02");
            for (int i = 0; i < 60 && DialogueSystem.currentConversationName != "TUTORIAL_STAGE2_PUZZLE_1"; i++) Play.More("wait 1");
            Play.More("tap 2 2", "wait 0.3", "tap 2 2", "wait 5");
            Assert.Equal("FLIP_DEVICE_MODE_CHANGE", Banner);
            Assert.True(GameUI.instance.rotateDeviceAction.activeSelf || GameUI.instance.rotateDevicePuzzle.activeSelf);
            Assert.Equal(Tutorial.Step.part_1_1b, Step);

            Play.More("orient Portrait", "wait 3");
            Assert.Equal(Tutorial.Step.part_1_5b, Step);
            Assert.Equal("SWIPE_BLOSSOM_DASH_PATH", Banner);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ThePowersLessonBegunInLandscapeAndEndedInPortraitLeavesTheEnemiesFightingInLandscape()
        {
            // Stage 1-4 in landscape: Blossom fires her laser eyes, then the banner asks for the flip.
            Play.Script("scene Game Stage_1-3 ID_01_04", "wait 3", "tap 3 3", "wait 1", "tap 3 3", "wait 1", "tap 3 3", "wait 1",
                "tap 1 6", "wait 1");
            AbilityTests.Tap(SpecialAbilityType.LaserEyes);
            Play.More("wait 5", "tap 3 3", "wait 1");
            Assert.Equal("FLIP_DEVICE_MODE_CHANGE", Banner);

            // In portrait Buttercup's thunderclap ends the lesson; the puzzle's enemies wait their turn.
            Play.More("orient Portrait", "wait 2", "tap 3 3", "wait 1", "tap 3 3", "wait 1", "tap 4 6", "wait 1");
            AbilityTests.Tap(SpecialAbilityType.Thunderclap);
            bool chosen = false, fought = false;
            for (int i = 0; i < 300; i++, Engine.Step()) chosen |= SpawnerManager.instance.enemies.Any(e => e.GetComponent<EnemyActor>().IsChosenToAct);
            Assert.False(chosen);

            // Turned back to landscape, they come at the heroines again.
            Play.More("orient LandscapeLeft");
            for (int i = 0; i < 240; i++, Engine.Step())
                fought |= SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType).Any(b => b == AIBehaviorType.MoveToTarget || b == AIBehaviorType.Attack);
            Assert.True(fought);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheBigEnemysDodgePromptWaitsForADoubleTapWhereTheHandPoints()
        {
            // The first giant ever seen: its cutscene freezes the game under the dodge prompt.
            Play.Script("scene Game Test_Giant", "wait 3");
            for (int i = 0; i < 450 && Time.timeScale != 0f; i++) Engine.Step();
            Assert.Equal("MONSTER_ATTACK_DODGE_GROUPDASH", Banner);
            Vector3 hand = Camera.main.WorldToScreenPoint(UnityEngine.Object.FindObjectsOfType<ArrowPointer>().Single().transform.position);
            string Tap(float dx) { return string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", hand.x + dx, hand.y); }

            // A double tap while the prompt is still being read, a single tap, and a double tap
            // beside the hand all leave it waiting.
            Play.More(Tap(0), "release", Tap(0), "release", "wait 1.2", Tap(0), "release", "wait 1", Tap(300), "release", Tap(300), "release", "wait 1");
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("MONSTER_ATTACK_DODGE_GROUPDASH", Banner);

            Play.More(Tap(0), "release", "wait 0.1", Tap(0), "release", "wait 1");
            Assert.Equal(1f, Time.timeScale);
            Assert.True(PPGirlController.allowSwipeMovement);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

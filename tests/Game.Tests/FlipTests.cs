using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FlipTests
    {
        static Actor[] Actors()
        {
            return GameController.instance.ppGirls.Cast<Actor>()
                .Concat(SpawnerManager.instance.enemies.Select(e => e.GetComponent<Actor>())).ToArray();
        }

        [Fact]
        public void TurningTheDeviceSwitchesEveryActorsBehaviourSetAndScoresTheFlipBonus()
        {
            // Blossom dashes off her cell first.
            Play.Script("scene Game Test_Flip", "wait 3", "swipe 1 6 0 8", "wait 1");
            Actor[] actors = Actors();
            EnemyWhiteActor ghost = actors.OfType<EnemyWhiteActor>().Single();
            PPGirl blossom = GameController.instance.ppGirls[0];
            Assert.NotEqual(blossom.GetComponent<GameGridObject>().homePosition, blossom.transform.position);

            // Portrait: Puzzle mode, every actor idles on its own cell with its action behaviours stopped.
            Play.More("orient Portrait", "wait 3");
            Assert.Equal(GameMode.Puzzle, GameModeManager.instance.gameMode);
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.All(actors, a => Assert.Equal(PPGirlAIStateNames.IDLE, a.puzzleStateMachine.activeStateName));
            Assert.All(actors, a => Assert.Equal(a.GetComponent<GameGridObject>().homePosition, a.transform.position));
            Assert.All(actors, a => Assert.Null(a.stateMachine.CurrentActiveBehavior));

            // Back to landscape: Action mode, the puzzle states off and the action behaviours running;
            // the ghost's flip bonus has flown into the score.
            Play.More("orient LandscapeLeft", "wait 4");
            Assert.Equal(GameMode.Action, GameModeManager.instance.gameMode);
            Assert.All(actors, a => Assert.Equal(PPGirlAIStateNames.NULL, a.puzzleStateMachine.activeStateName));
            Assert.All(actors, a => Assert.NotNull(a.stateMachine.CurrentActiveBehavior));
            Assert.Equal(AIBehaviorType.Wander, ghost.stateMachine.CurrentBehaviorType);
            Assert.True(ScoreCounter.instance.GetScore() >= ghost.flipBonusScore);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFlipDuringAFightEndsWithEveryActorIdleOnItsCell()
        {
            // The enemy goes for Buttercup; the device turns while she is still hurt.
            Play.Script("scene Game Test_OneEnemy", "wait 3");
            Actor[] actors = Actors();
            PPGirl buttercup = GameController.instance.ppGirls[2];
            for (int i = 0; i < 300 && buttercup.stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt; i++) Engine.Step();
            Assert.Equal(AIBehaviorType.Hurt, buttercup.stateMachine.CurrentBehaviorType);

            // A heroine's blow lands on the enemy after the flip, while its transition is under way.
            Play.More("orient Portrait");
            Actor enemy = actors[3];
            for (int i = 0; i < 30 && enemy.stateMachine.CurrentActiveBehavior != null; i++) Engine.Step();
            enemy.GetComponent<ReactToDamage>().React(new DamageInfo(10, GameController.instance.ppGirls[0].gameObject));
            Play.More("wait 3");
            Assert.All(actors, a => Assert.Equal(PPGirlAIStateNames.IDLE, a.puzzleStateMachine.activeStateName));
            Assert.All(actors, a => Assert.Equal(a.GetComponent<GameGridObject>().homePosition, a.transform.position));
            Assert.All(actors, a => Assert.Null(a.stateMachine.CurrentActiveBehavior));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ABlackEnemyHitLightlyWhileTurningBackToActionModeTakesUpItsBehaviours()
        {
            // Blossom fights the black; a blow of hers lands during its transition back to Action mode.
            Play.Script("scene Game Test_Enemies", "wait 3.5", "orient Portrait", "wait 3", "orient LandscapeLeft");
            EnemyActor black = EnemyTests.Enemy(EnemyType.Black);
            float health = black.health.CurrentHealth;
            Play.More("wait 1.5");
            Assert.True(black.health.CurrentHealth < health);
            Assert.NotNull(black.stateMachine.CurrentActiveBehavior);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFlipWhileTheOrientationIsLockedChangesNothingUntilTheLockIsLifted()
        {
            Play.Script("scene Game Test_Flip", "wait 3.5");
            Actor[] actors = Actors();

            // Locked, as a tutorial or the boss locks it: the turn is refused and the HUD asks to turn back.
            ScreenOrientationManager.instance.lockOrientation = true;
            Play.More("orient Portrait", "wait 1");
            Assert.Equal(GameMode.Action, GameModeManager.instance.gameMode);
            Assert.Equal(DeviceOrientation.LandscapeLeft, ScreenOrientationManager.instance.curOrientation);
            Assert.All(actors, a => Assert.Equal(PPGirlAIStateNames.NULL, a.puzzleStateMachine.activeStateName));
            Assert.True(GameUI.instance.rotateDeviceAction.activeSelf);
            Assert.Equal(0, ScoreCounter.instance.GetScore());

            // Lifted while the device is still held in portrait: the flip happens then.
            ScreenOrientationManager.instance.lockOrientation = false;
            Play.More("wait 2");
            Assert.Equal(GameMode.Puzzle, GameModeManager.instance.gameMode);
            Assert.All(actors, a => Assert.Equal(PPGirlAIStateNames.IDLE, a.puzzleStateMachine.activeStateName));
            Assert.Empty(Engine.Exceptions);
        }
    }
}

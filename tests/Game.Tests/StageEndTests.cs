using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StageEndTests
    {
        [Fact]
        public void TheStageIsWonWhenItsLastEnemyFalls()
        {
            // The heroines beat the stage's one enemy on their own.
            Play.Script("scene Game Test_StageWon");
            SpawnerManager spawner = SpawnerManager.instance;
            while (!spawner.playedStageClear && Time.time < 20f) Play.More("wait 0.5");
            string log = Play.More("show", "wait 2");
            Assert.True(spawner.playedStageClear);
            Assert.Empty(spawner.enemies);
            Assert.Equal(spawner.spawner.targetDensityTurns, spawner.turnNumber);
            Assert.False(GameController.instance.gameOver);
            Assert.Equal(100, ScoreCounter.instance.GetScore());
            Assert.All(GameUI.instance.gameWonHideItems, go => Assert.False(go.activeSelf));
            Assert.Contains("STAGE WON", log);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheStageIsLostWhenEveryHeroineIsDownAndIsNotWonAfterwards()
        {
            // The stage's turtles lob their mortars at the idle heroines, a heart a hit.
            Play.Script("scene Game Test_StageLost");
            PPGirl[] girls = GameController.instance.ppGirls;

            // Two heroines down is not yet a loss.
            while (girls.Count(g => g.isDead) < 2 && Time.time < 60f) Play.More("wait 0.5");
            Assert.Equal(2, girls.Count(g => g.isDead));
            Assert.False(GameController.instance.gameOver);

            while (!GameController.instance.gameOver && Time.time < 60f) Play.More("wait 0.5");
            string log = Play.More("wait 1", "show");
            Assert.All(girls, g => Assert.True(g.isDead));
            Assert.True(GameController.instance.gameOver);
            Assert.All(GameUI.instance.gameOverItems, go => Assert.True(go.activeSelf));
            Assert.All(GameUI.instance.InGameItems, go => Assert.False(go.activeSelf));
            Assert.Contains("GAME OVER", log);

            // The enemies falling afterwards does not turn the lost stage into a won one.
            SpawnerManager.instance.KillAllEnemies();
            Play.More("wait 3");
            Assert.Empty(SpawnerManager.instance.enemies);
            Assert.False(SpawnerManager.instance.playedStageClear);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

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
            Play.Script("scene Game Test_StageLost", "wait 3");
            PPGirl[] girls = GameController.instance.ppGirls;

            // Each heroine takes a hit worth all her health, as an enemy's hit; with the heroines' present
            // health (100) the stage's enemies would need minutes to down all three.
            // Two heroines down is not yet a loss.
            foreach (PPGirl girl in girls.Take(2)) girl.GetComponent<ReactToDamage>().React(new DamageInfo(girl.health.CurrentHealth));
            Play.More("wait 1");
            Assert.False(GameController.instance.gameOver);

            girls[2].GetComponent<ReactToDamage>().React(new DamageInfo(girls[2].health.CurrentHealth));
            string log = Play.More("wait 1", "show");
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

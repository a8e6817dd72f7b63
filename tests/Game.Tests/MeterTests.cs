using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MeterTests
    {
        [Fact]
        public void EverythingNicePickupsFillTheBarAndAFullBarPaysItsBonusIntoTheScore()
        {
            // Blossom dashes up her column through six staplers (double for her) and a pickle.
            Play.Script("scene Game Test_EverythingNice", "wait 3", "swipe 1 8 1 1", "wait 1");
            EverythingNiceBar bar = EverythingNiceBar.instance;
            Assert.Empty(SpawnerManager.instance.collectibles);
            Assert.Equal(1, ScoreCounter.instance.GetPickles());
            Assert.True(bar.gameObject.activeSelf);
            Assert.True(bar.CurrentEN > 0);

            Play.More("wait 9");
            Assert.True(bar.readyToActivate);
            Assert.Equal(100, bar.CurrentEN);

            // The flip sets off the attack: every enemy falls and each pays twice its reward times the
            // combo plus the bar's bonus, on top of its own reward.
            EnemyActor[] enemies = SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>()).ToArray();
            int before = ScoreCounter.instance.GetScore();
            int comboBefore = ComboMeter.instance.currentComboAmount;
            Play.More("orient Portrait", "wait 8");
            Assert.Empty(SpawnerManager.instance.enemies);
            Assert.True(ScoreCounter.instance.GetScore() - before >= enemies.Sum(e => 3 * e.scoreReward + bar.enPointBonusPerEnemy));
            Assert.Equal(comboBefore + enemies.Length, ComboMeter.instance.currentComboAmount);
            Assert.False(bar.ENAttackIsActive);
            Assert.False(bar.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

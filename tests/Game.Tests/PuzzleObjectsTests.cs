using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PuzzleObjectsTests
    {
        static T Item<T>() where T : Component
        {
            return SpawnerManager.instance.collectibles.Select(c => c.GetComponent<T>()).First(c => c != null);
        }

        static EnemyActor EnemyAt(int column, int row)
        {
            return GameGrid.instance.GetObjectAtGridPosition(new Point(column, row)).GetComponent<EnemyActor>();
        }

        static bool Defeated(EnemyActor enemy)
        {
            return !SpawnerManager.instance.enemies.Contains(enemy.gameObject);
        }

        static bool OnGrid(Component c)
        {
            return GameHost.Show.OnGrid(c.GetComponent<GameGridObject>());
        }

        [Fact]
        public void ACaughtCrateBreaksABombBlastsItsNeighboursAndJelloBouncesAHeroine()
        {
            Play.Script("scene Game Test_Objects", "orient Portrait", "wait 4");
            Crate crate = Item<Crate>();
            Bomb bomb = Item<Bomb>();
            JelloBounceTile jello = Item<JelloBounceTile>();
            EnemyActor purple = EnemyAt(3, 4), orange = EnemyAt(4, 1), purple2 = EnemyAt(3, 1);

            // Blossom flies up into the crate and catches it, then throws it right into the purple enemy.
            Play.More("swipe 1 6 1 3", "wait 1");
            Assert.Equal(PPGirlAIStateNames.CAUGHT, crate.puzzleStateMachine.activeStateName);
            Play.More("swipe 1 4 3 4", "wait 1.5");
            Assert.False(crate.crateModel.activeSelf);
            Assert.False(OnGrid(crate));
            Assert.True(Defeated(purple));

            // Buttercup catches the bomb and throws it up into the orange enemy: both enemies beside it fall.
            Play.More("tap 4 6", "wait 0.3", "swipe 4 6 4 3", "wait 1", "swipe 4 4 4 1", "wait 1.5");
            Assert.False(bomb.gameObject.activeSelf);
            Assert.True(Defeated(orange));
            Assert.True(Defeated(purple2));

            // Bubbles flies up onto the jello, which sends her on to the right; it stays on its cell.
            Play.More("tap 3 7", "wait 0.3", "swipe 3 7 3 5", "wait 2");
            PPGirl bubbles = GameController.instance.ppGirls[1];
            Assert.Equal(new Point(5, 5), bubbles.GetComponent<GameGridObject>().gridPosition);
            Assert.Equal(new Point(3, 5), jello.GetComponent<GameGridObject>().gridPosition);
            Assert.True(OnGrid(jello));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ACrateBreaksAgainstAWallAndInActionModeAfterItsHits()
        {
            // A thrown enemy that cannot push the crate on breaks it.
            Play.Script("scene Game Test_Objects_Wall", "orient Portrait", "wait 4", "swipe 0 6 0 4", "wait 1", "swipe 0 5 0 2", "wait 2");
            Crate crate = Item<Crate>();
            Assert.False(crate.crateModel.activeSelf);
            Assert.False(OnGrid(crate));

            // A crate dropped in Puzzle mode takes a heroine's punches in Action mode until it breaks.
            Play.Script("scene Game Test_Objects", "orient Portrait", "wait 4", "orient LandscapeLeft", "wait 1");
            crate = Item<Crate>();
            Play.More("swipe 1 6 1 4", "wait 4");
            Assert.True(crate.isDead);
            Assert.False(crate.crateModel.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void InActionModeABombGoesOffWhenTheSelectedHeroineComesNear()
        {
            Play.Script("scene Game Test_Objects", "wait 4");
            Bomb bomb = Item<Bomb>();
            EnemyActor purple = SpawnerManager.instance.enemies[0].GetComponent<EnemyActor>();
            EnemyActor orange = SpawnerManager.instance.enemies[1].GetComponent<EnemyActor>();
            Play.More("tap 4 6", "wait 0.3", "swipe 4 6 4 3", "wait 0.5");
            Assert.False(bomb.gameObject.activeSelf);
            Assert.Equal(purple.health.MaxHealth - bomb.damage, purple.health.CurrentHealth);
            Assert.Equal(orange.health.MaxHealth, orange.health.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ElectricTilesShockAHeroineAndKillAThrownEnemyAndRaisedSpikesHurt()
        {
            Play.Script("scene Game Test_Objects_Wall", "orient Portrait", "wait 4");
            EnemyActor purple = EnemyAt(0, 4);

            // Blossom grabs the enemy and throws it up-right onto the live current.
            Play.More("swipe 0 6 0 4", "wait 1", "swipe 0 5 2 3", "wait 2");
            Assert.True(Defeated(purple));

            // Bubbles flies down, loops round to the top and on down through the current and over the raised spikes.
            PPGirl bubbles = GameController.instance.ppGirls[1];
            ElectricBoxGroup group = Object.FindObjectOfType<ElectricBoxGroup>();
            SpikeTile spikes = Object.FindObjectOfType<SpikeTile>();
            Play.More("tap 3 7", "wait 0.3", "swipe 3 7 3 8", "wait 3");
            Assert.Equal(bubbles.health.MaxHealth - (spikes.damage + group.shockDamage), bubbles.health.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AHeroineWhoseLastHeartGoesMidDashFaintsWhereTheDashEnds()
        {
            // Bubbles dashes up over the raised spikes and the current, loops round and crosses the spikes again.
            Play.Script("scene Game Test_Objects_Wall", "orient Portrait", "wait 4", "tap 3 7", "swipe 3 7 3 6", "wait 4");
            PPGirl bubbles = GameController.instance.ppGirls[1];
            Assert.True(bubbles.isDead);
            Assert.Equal(PPGirlAIStateNames.FAINT, bubbles.puzzleStateMachine.activeStateName);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void InActionModeTheCurrentShocksAHeroineComingInAndAnEnemyOnRaisedSpikesIsNotCharged()
        {
            // Bubbles flies in to her place through the live current.
            Play.Script("scene Game Test_Objects_Wall", "wait 2");
            PPGirl bubbles = GameController.instance.ppGirls[1];
            Assert.Equal(bubbles.health.MaxHealth - Object.FindObjectOfType<ElectricBoxGroup>().shockDamage, bubbles.health.CurrentHealth);

            // The heroines wait along the bottom; the enemy walks onto the spikes, and once they rise no heroine charges it.
            Play.Script("scene Game Test_Objects_Wall", "orient Portrait", "wait 4", "orient LandscapeLeft",
                "tap 3 7", "wait 0.3", "tap 3 8", "wait 0.3", "tap 0 6", "wait 0.3", "tap 0 8", "wait 0.3", "tap 4 6", "wait 0.3", "tap 5 8", "wait 5");
            EnemyActor purple = SpawnerManager.instance.enemies[0].GetComponent<EnemyActor>();
            Assert.Equal(new Point(3, 6), GameGrid.instance.grid.WorldToGridPosition(purple.transform.position));
            float health = purple.health.CurrentHealth;
            Assert.True(Object.FindObjectOfType<SpikeTile>().SpikesActive);
            Play.More("wait 1.5");
            Assert.Equal(health, purple.health.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

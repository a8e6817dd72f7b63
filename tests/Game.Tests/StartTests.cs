/*
 * Loads a stage and checks its opening after three seconds: Action mode, a 6 by 9 grid, the three
 * heroines at full health, idle and drawn on the stage's start cells, and the enemies drawn on the
 * first spawn's locations; five more seconds must take at least one enemy out of its spawn
 * behaviour without engine exceptions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void AStageStartsWithItsGridHeroinesAndEnemies()
        {
            Play.Script("scene Game Stage_1-2-Initial", "wait 3");

            Assert.Equal(GameMode.Action, GameModeManager.instance.gameMode);
            Assert.Equal(6, GameGrid.instance.columns);
            Assert.Equal(9, GameGrid.instance.rows);
            PPGirl[] girls = GameController.instance.ppGirls;
            Assert.Equal(new[] { CharacterName.Blossom, CharacterName.Bubbles, CharacterName.Buttercup }, girls.Select(g => g.characterName));
            Spawner stage = SpawnerManager.instance.spawner;
            // Both sequences are compared in order, so heroine order must match the start
            // positions' order.
            Assert.Equal(new[] { stage.blossomStartPos, stage.bubblesStartPos, stage.buttercupStartPos },
                girls.Select(g => (Vector2)GameGrid.instance.grid.WorldToGridPosition(g.transform.position)));
            Assert.All(girls, g => Assert.Equal(g.health.MaxHealth, g.health.CurrentHealth));
            Assert.All(girls, g => Assert.Equal(AIBehaviorType.Idle, g.stateMachine.CurrentBehaviorType));
            // Enemy order must follow the first spawn's object order, cell for cell.
            Assert.Equal(stage.spawns[0].objects.Select(o => o.location),
                SpawnerManager.instance.enemies.Select(e => (Vector2)GameGrid.instance.grid.WorldToGridPosition(e.transform.position)));

            Play.More("wait 5");
            // Passes once any single enemy has left Spawn.
            Assert.Contains(SpawnerManager.instance.enemies, e => e.GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PuzzleTests
    {
        static EnemyActor[] Enemies()
        {
            return SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>()).ToArray();
        }

        static PPGirl Girl(CharacterName name)
        {
            return GameController.instance.ppGirls.First(g => g.characterName == name);
        }

        static Point Cell(Component actor)
        {
            return actor.GetComponent<GameGridObject>().gridPosition;
        }

        /// <summary>The cell where the actor is drawn.</summary>
        static Point Seen(Component actor)
        {
            return GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);
        }

        static string State(Actor actor)
        {
            return actor.puzzleStateMachine.activeStateName;
        }

        /// <summary>Runs frames while the actor is in one of the states; returns each cell it stood on.</summary>
        static List<Point> Track(Actor actor, params string[] states)
        {
            var path = new List<Point> { Cell(actor) };
            for (int frame = 0; frame < 300 && states.Contains(State(actor)); frame++)
            {
                Engine.Step();
                if (states.Contains(State(actor)) && Cell(actor) != path[path.Count - 1])
                {
                    path.Add(Cell(actor));
                }
            }
            return path;
        }

        [Fact]
        public void AThrownEnemyBumpsALineIntoAMatchWhoseBeamDizziesTheEnemiesOnIt()
        {
            Play.Script("scene Game Test_Puzzle", "orient Portrait", "wait 3");
            EnemyActor[] enemies = Enemies();
            EnemyActor held = enemies[2];
            PPGirl blossom = Girl(CharacterName.Blossom);
            PPGirl buttercup = Girl(CharacterName.Buttercup);

            // Buttercup cannot move up into Bubbles: nothing changes and no turn is used.
            Play.More("tap 4 8", "swipe 4 8 4 7", "wait 1");
            Assert.Equal(new Point(4, 8), Cell(buttercup));
            Assert.Equal(PPGirlAIStateNames.IDLE, State(buttercup));
            Assert.Equal(0, SpawnerManager.instance.turnNumber);
            Assert.False(TurnController.isEnemyTurn);

            // Blossom dashes into the purple beside her and holds it; the throw sends it left into the
            // two purples, which it pushes one cell on.
            Play.More("tap 5 4", "swipe 5 4 4 4", "wait 0.3");
            Assert.Equal(PPGirlAIStateNames.MATRIX_ATTACK, State(blossom));
            Play.More("swipe 5 4 4 4");
            Assert.Equal(PPGirlAIStateNames.THROWN, State(held));
            List<Point> path = Track(held, PPGirlAIStateNames.THROWN, PPGirlAIStateNames.BUMP);
            Assert.Equal(new[] { new Point(4, 4), new Point(3, 4), new Point(2, 4) }, path);
            Assert.Equal(new Point(0, 4), Seen(enemies[0]));
            Assert.Equal(new Point(1, 4), Seen(enemies[1]));

            // Three purples in a row match: the thrown one fires the beam, the others pop.
            Assert.Equal(PPGirlAIStateNames.MATCH_BEAM, State(held));
            Assert.Equal(PPGirlAIStateNames.MATCH, State(enemies[0]));
            Assert.Equal(PPGirlAIStateNames.MATCH, State(enemies[1]));

            // The beam runs along the row and the column; the oranges on column 2 are struck dizzy. Each
            // purple pays 100 times the combo, which rises with each one.
            Play.More("wait 5");
            Assert.All(enemies.Take(3), e => Assert.False(e.gameObject.activeSelf));
            Assert.Equal(enemies.Skip(3), Enemies());
            Assert.Equal(PPGirlAIStateNames.DIZZY, State(enemies[3]));
            Assert.Equal(PPGirlAIStateNames.DIZZY, State(enemies[4]));
            Assert.Equal(3, ComboMeter.instance.currentComboAmount);
            Assert.Equal(100 + 200 + 300, ScoreCounter.instance.GetScore());
            Assert.Equal(1, SpawnerManager.instance.turnNumber);
            Assert.False(TurnController.isEnemyTurn);
            // The enemies' turn that followed alerted the two that are not dizzy.
            Assert.Equal(PPGirlAIStateNames.ALERT, State(enemies[5]));
            Assert.Equal(PPGirlAIStateNames.ALERT, State(enemies[6]));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheEnemiesAlertOnOneTurnAndAttackOrMoveOnTheNext()
        {
            Play.Script("scene Game Test_PuzzleEnemies", "orient Portrait", "wait 3");
            EnemyActor[] enemies = Enemies();
            PPGirl blossom = Girl(CharacterName.Blossom);
            PPGirl bubbles = Girl(CharacterName.Bubbles);

            // Buttercup's dash ends the player's turn: the three enemies are chosen and alert, and
            // the next wave spawns.
            Play.More("tap 5 8", "swipe 5 8 4 8", "wait 2");
            Assert.Equal(1, SpawnerManager.instance.turnNumber);
            Assert.All(enemies, e => Assert.Equal(PPGirlAIStateNames.ALERT, State(e)));
            Assert.Equal(4, SpawnerManager.instance.enemies.Count);

            // On the next turn the purple beside Blossom bites, the orange shoots down its column at
            // Bubbles and the far purple steps toward the heroines. Blossom is pressed left of the HUD
            // button drawn over her cell.
            Play.More("tap -0.25 8", "swipe -0.25 8 1 8", "wait 1.2");
            Assert.True(TurnController.isEnemyTurn);
            Assert.Equal(PPGirlAIStateNames.ATTACKING, State(enemies[0]));
            Assert.Equal(PPGirlAIStateNames.ATTACKING, State(enemies[1]));
            Assert.Equal(PPGirlAIStateNames.MOVING, State(enemies[2]));
            Assert.Equal(new Point(4, 1), Cell(enemies[2]));

            Play.More("wait 2");
            Assert.False(TurnController.isEnemyTurn);
            Assert.True(blossom.health.CurrentHealth < blossom.health.MaxHealth);
            Assert.Equal(bubbles.health.MaxHealth - 1, bubbles.health.CurrentHealth);
            Assert.Equal(new Point(4, 1), GameGrid.instance.grid.WorldToGridPosition(enemies[2].transform.position));
            Assert.All(Enemies(), e => Assert.Equal(PPGirlAIStateNames.IDLE, State(e)));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheYellowSlidesAlongTheDiagonalTowardTheHeroines()
        {
            Play.Script("scene Game Test_Yellow", "orient Portrait", "wait 3");
            EnemyActor yellow = Enemies().Single();

            // Blossom's dash up ends the turn and the yellow alerts; on the next turn it moves.
            Play.More("swipe 1 6 1 5", "wait 2");
            Assert.Equal(PPGirlAIStateNames.ALERT, State(yellow));
            Play.More("swipe 1 0 1 1", "wait 3");

            // From (2,2) it slides down-left along the diagonal, toward the heroines below, to the edge.
            Assert.Equal(new Point(0, 4), Cell(yellow));
            Assert.Equal(new Point(0, 4), Seen(yellow));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void OnlyThreeOfOneColourInALineMatchAndADiagonalMayNotCutACorner()
        {
            // Blossom, with a purple above and an orange to her left, may not dash up-left between
            // them. The purple she then throws up pushes two purples into a column of three.
            Play.Script("scene Game Test_PuzzleMatch", "orient Portrait", "wait 3");
            EnemyActor[] enemies = Enemies();
            PPGirl blossom = Girl(CharacterName.Blossom);
            Play.More("tap 3 6", "swipe 3 6 2 5", "wait 1");
            Assert.Equal(new Point(3, 6), Cell(blossom));
            Assert.Equal(PPGirlAIStateNames.IDLE, State(blossom));
            Assert.Equal(0, SpawnerManager.instance.turnNumber);

            Play.More("swipe 3 6 3 5", "wait 0.3", "swipe 3 6 3 5");
            Track(enemies[2], PPGirlAIStateNames.THROWN, PPGirlAIStateNames.BUMP);
            Assert.Equal(new[] { new Point(3, 0), new Point(3, 1), new Point(3, 2) }, enemies.Take(3).Select(Seen));
            Assert.Equal(PPGirlAIStateNames.MATCH_BEAM, State(enemies[2]));
            Play.More("wait 4");
            Assert.All(enemies.Take(3), e => Assert.False(e.gameObject.activeSelf));
            Assert.Equal(600, ScoreCounter.instance.GetScore());
            Assert.Empty(Engine.Exceptions);

            // Bubbles throws an orange up under two purples: the three are pushed up but the line
            // holds two colours, so nothing matches and the turn passes.
            Play.Script("scene Game Test_PuzzleMatch", "orient Portrait", "wait 3");
            enemies = Enemies();
            Play.More("tap 1 6", "swipe 1 6 1 5", "wait 0.3", "swipe 1 6 1 5", "wait 4");
            Assert.Equal(new[] { new Point(1, 0), new Point(1, 1), new Point(1, 2) }, new[] { 4, 5, 6 }.Select(i => Cell(enemies[i])));
            Assert.Equal(7, Enemies().Length);
            Assert.All(new[] { 4, 5, 6 }, i => Assert.Contains(State(enemies[i]), new[] { PPGirlAIStateNames.IDLE, PPGirlAIStateNames.ALERT }));
            Assert.Equal(0, ScoreCounter.instance.GetScore());
            Assert.Equal(1, SpawnerManager.instance.turnNumber);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ThrowsAndDashesLoopAcrossTheEdgeOnlyAsOftenAsTheGridAllows()
        {
            // Buttercup holds the purple beside her, and a tap on the left one of the arrows shown
            // round her throws it left off the grid: it comes back in on the right and flies into
            // Bubbles' hands.
            Play.Script("scene Game Test_PuzzleLoop", "orient Portrait", "wait 3");
            EnemyActor purple = Enemies()[0];
            PPGirl bubbles = Girl(CharacterName.Bubbles);
            Play.More("tap 1 1", "swipe 1 1 0 1", "wait 0.3");
            PuzzleMode_GUI_Arrows arrows = Object.FindObjectOfType<PuzzleMode_GUI_Arrows>();
            Vector3 arrow = GameUI.instance.GetComponent<Camera>().WorldToScreenPoint(arrows.left.holder.position);
            Play.More("touch " + (int)arrow.x + " " + (int)arrow.y, "release");
            List<Point> path = Track(purple, PPGirlAIStateNames.THROWN, PPGirlAIStateNames.THROWN_LOOP);
            Assert.Equal(new[] { new Point(0, 1), new Point(-1, 1), new Point(5, 1) }, path);
            Assert.Equal(PPGirlAIStateNames.CAUGHT, State(purple));
            Assert.Equal(PPGirlAIStateNames.MATRIX_ATTACK, State(bubbles));
            Assert.Empty(Engine.Exceptions);

            // Blossom, alone on her row, dashes left round the grid once and stops at the edge the
            // second time she reaches it.
            Play.Script("scene Game Test_PuzzleLoop", "orient Portrait", "wait 3");
            PPGirl blossom = Girl(CharacterName.Blossom);
            Play.More("tap 2 6", "swipe 2 6 1 6");
            // The first step is taken on the swipe's last frame.
            path = Track(blossom, PPGirlAIStateNames.MOVING);
            Assert.Equal(new[] { 1, 0, 5, 4, 3, 2, 1, 0 }, path.Select(p => p.x));
            Assert.All(path, p => Assert.Equal(6, p.y));
            Assert.Equal(PPGirlAIStateNames.IDLE, State(blossom));
            Play.More("wait 2");
            Assert.Equal(1, SpawnerManager.instance.turnNumber);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheOrangeHitsOnEachOfItsPuzzleAttacks()
        {
            // Buttercup dashes to and fro along row 8 for four turns (at (0,8) pressed left of the HUD
            // button drawn over her): the orange above Bubbles alerts on the first and third enemy
            // turns and shoots down her column on the second and fourth, and each shot takes a heart.
            Play.Script("scene Game Test_PuzzleEnemies", "orient Portrait", "wait 3");
            PPGirl bubbles = Girl(CharacterName.Bubbles);
            Play.More("swipe 5 8 4 8", "wait 3", "swipe -0.25 8 1 8", "wait 3");
            Assert.Equal(bubbles.health.MaxHealth - 1, bubbles.health.CurrentHealth);
            Play.More("swipe 5 8 4 8", "wait 3", "swipe -0.25 8 1 8", "wait 3");
            Assert.Equal(4, SpawnerManager.instance.turnNumber);
            Assert.Equal(bubbles.health.MaxHealth - 2, bubbles.health.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }
    
        [Fact]
        public void RobotPiecesFallInMatchThreeOfAColourInALineAndLeaveOnAFlip()
        {
            // The pieces fall from above the grid onto their cells.
            Play.Script("scene Game Test_MojoPieces", "orient Portrait", "wait 1.6");
            EnemyActor[] pieces = Enemies();
            Assert.Equal(5, pieces.Length);
            Assert.All(pieces, p => Assert.Equal(PPGirlAIStateNames.SPAWN, State(p)));
            Assert.All(pieces, p => Assert.True(Seen(p).y < Cell(p).y));
            Play.More("wait 1.5");
            Assert.All(pieces, p => Assert.Equal(Cell(p), Seen(p)));

            // Blossom throws the purple piece above her up under the other two: the three match.
            Play.More("swipe 1 6 1 5", "wait 0.3", "swipe 1 6 1 5", "wait 4");
            Assert.All(pieces.Take(3), p => Assert.False(p.gameObject.activeSelf));
            Assert.Equal(pieces.Skip(3), Enemies());

            // The flip to Action mode takes the yellow and the orange away.
            Play.More("orient LandscapeLeft", "wait 0.5");
            Assert.Empty(Enemies());
            Assert.All(pieces, p => Assert.False(p.gameObject.activeSelf));
            Assert.Empty(Engine.Exceptions);
        }
    }
}

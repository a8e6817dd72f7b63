using System.Globalization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ActionTests
    {
        static EnemyActor Enemy()
        {
            return SpawnerManager.instance.enemies[0].GetComponent<EnemyActor>();
        }

        /// <summary>Touches the screen where the world point is drawn now, and lifts.</summary>
        internal static void TapAt(Vector3 world)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            Play.More(string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", p.x, p.y), "release");
        }

        static void StepUntil(System.Func<bool> done, float seconds)
        {
            for (int i = 0; i < seconds * 30 && !done(); i++) Engine.Step();
        }

        [Fact]
        public void TapSelectsAHeroineAndASwipeFliesHerToTheEnemyWithTheCamera()
        {
            Play.Script("scene Game Test_OneEnemy", "wait 3", "tap 3 7", "wait 0.3");
            PPGirl bubbles = GameController.instance.ppGirls[1];
            Assert.Same(bubbles, PPGirlSelector.CurrentlySelectedGirl);
            Assert.True(bubbles.GetComponent<PPGirlSelector>().selectionCircle.gameObject.activeSelf);
            Assert.False(GameController.instance.ppGirls[0].GetComponent<PPGirlSelector>().selectionCircle.gameObject.activeSelf);

            Vector3 camera = GameController.instance.cameraHolder.transform.position;
            bool arrived = false;
            bubbles.stateMachine.GetBehavior<Moving_Behavior>().OnReachedTarget += () => arrived = true;
            Play.More("swipe 3 7 1 3");
            Assert.Equal(AIBehaviorType.Move, bubbles.stateMachine.CurrentBehaviorType);

            Play.More("wait 1");
            Assert.True(arrived);
            Assert.InRange(Vector3.Distance(bubbles.transform.position, Enemy().transform.position), 0f, 80f);
            Assert.True(GameController.instance.cameraHolder.transform.position.y - camera.y > 100f, "the camera follows her up the stage");
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void HeroinesAttackChargeAndCounterTheEnemyTillItFalls()
        {
            // A tap on the enemy sends the selected heroine at it; she attacks and its health drops.
            Play.Script("scene Game Test_OneEnemy", "wait 3.3");
            PPGirl blossom = GameController.instance.ppGirls[0];
            EnemyActor enemy = Enemy();
            TapAt(enemy.transform.position);
            Assert.Equal(AIBehaviorType.Charge, blossom.stateMachine.CurrentBehaviorType);
            StepUntil(() => enemy.health.CurrentHealth < enemy.health.MaxHealth, 2);
            Assert.Equal(AIBehaviorType.Attack, blossom.stateMachine.CurrentBehaviorType);

            // A press held on her charges a charge attack, which hits the enemy on release.
            float health = enemy.health.CurrentHealth;
            Vector3 p = Camera.main.WorldToScreenPoint(blossom.transform.position);
            Play.More(string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", p.x, p.y), "wait 1.1");
            Assert.Equal(AIBehaviorType.ChargeAttack, blossom.stateMachine.CurrentBehaviorType);
            Play.More("release");
            Assert.True(health - enemy.health.CurrentHealth >= 20f);
            Assert.Empty(Engine.Exceptions);

            // A tap on an enemy whose attack may be countered: she flies at it and holds it, a
            // second tap smashes it down; it falls and pays its score.
            Play.Script("scene Game Test_OneEnemy", "wait 3.3");
            enemy = Enemy();
            StepUntil(() => enemy.CanBeCountered(), 8);
            Assert.True(enemy.CanBeCountered());
            TapAt(enemy.transform.position);
            Assert.Same(blossom = GameController.instance.ppGirls[0], PPGirlSelector.CurrentlySelectedGirl);
            StepUntil(() => blossom.stateMachine.CurrentBehaviorType == AIBehaviorType.ThrowAttack, 1);
            Assert.Equal(AIBehaviorType.ThrowAttack, blossom.stateMachine.CurrentBehaviorType);
            Assert.Equal(AIBehaviorType.Dizzy, enemy.stateMachine.CurrentBehaviorType);
            TapAt(enemy.transform.position);
            Assert.Equal(AIBehaviorType.SmashdownAttack, blossom.stateMachine.CurrentBehaviorType);
            health = enemy.health.CurrentHealth;
            Play.More("wait 1");
            Assert.True(enemy.isDead || health - enemy.health.CurrentHealth >= 29f);

            StepUntil(() => SpawnerManager.instance.enemies.Count == 0, 10);
            Assert.Empty(SpawnerManager.instance.enemies);
            Assert.True(ScoreCounter.instance.GetScore() >= enemy.scoreReward);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ASwipeInTheCounterThrowsTheEnemyWithHerWholeUppercutEarlyOrLate()
        {
            // Swiped at once, before time has slowed, or with a few frames of the slowed window left:
            // she holds her throw and plays her uppercut on; the slowdown's end does not cut it off.
            foreach (string late in new[] { "wait 0", "wait 2.05" })
            {
                Play.Script("scene Game Test_OneEnemy", "wait 3.3");
                EnemyActor enemy = Enemy();
                StepUntil(() => enemy.CanBeCountered(), 8);
                TapAt(enemy.transform.position);
                PPGirl blossom = GameController.instance.ppGirls[0];
                StepUntil(() => blossom.stateMachine.CurrentBehaviorType == AIBehaviorType.ThrowAttack, 1);
                Play.More(late, "swipe 4 5 4 2", "wait 0.2");
                Assert.Equal(AIBehaviorType.ThrowAttack, blossom.stateMachine.CurrentBehaviorType);
                Assert.Equal("uppercut", blossom.animationController.currentClip.name);
            }
            Assert.Empty(Engine.Exceptions);
        }
    }
}

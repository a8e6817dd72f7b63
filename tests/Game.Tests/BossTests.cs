using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BossTests
    {
        [Fact]
        public void TheMechAttacksInBothModesTakesDamageAndItsDefeatWinsTheStage()
        {
            // Played as stage 1-10: the match beams hurt the mech only on its own stages.
            Play.Script("scene Game Boss_Mojo ID_01_10", "orient Portrait", "wait 2");
            MojoMechActor mech = MojoMechActor.Instance;
            Assert.True(SpawnerManager.instance.isBossStage);
            Assert.Equal(PPGirlAIStateNames.SPAWN, mech.puzzleStateMachine.activeStateName);
            Assert.Null(GameGrid.instance.GetObjectAtGridPosition(new Point(3, 0)));
            var entered = new HashSet<string>();
            foreach (Actor actor in new Actor[] { mech, mech.LeftFist, mech.RightFist })
                foreach (AIBehavior behavior in actor.behaviorContainer.GetComponents<AIBehavior>())
                    behavior.onEnter += type => entered.Add(actor.name.Replace("(Clone)", "") + " " + type);

            // Puzzle mode: the intro, the laser down the outer columns, the fists launched onto the grid.
            Play.More("wait 22");
            PPGirl[] girls = GameController.instance.ppGirls;
            Assert.Equal("FistAttack", mech.puzzleStateMachine.activeStateName);
            Assert.True(mech.mojoHealthBar.OnScreen);
            Assert.True(girls[0].health.CurrentHealth < girls[0].health.MaxHealth);
            Assert.False(mech.LeftFist.AttachedToMojo);
            Assert.False(mech.RightFist.AttachedToMojo);

            // Bubbles throws an orange into a column of oranges: the match's beam hits the mech.
            Play.More("swipe 3 7 3 6", "wait 0.5", "swipe 3 5 3 3", "wait 3");
            Assert.True(mech.health.CurrentHealth < mech.health.MaxHealth);

            // Action mode: the mech comes back in, fires fists and missiles at the heroines, and
            // two of them fight it until it falls.
            float girlsHealth = girls.Sum(g => g.health.CurrentHealth);
            Play.More("orient LandscapeLeft", "wait 1", "tap 1 6", "wait 0.3", "tap 2 2", "wait 1",
                "tap 4 6", "wait 0.3", "tap 4 2", "wait 1", "tap 3 5", "wait 25");
            Assert.Contains("MojoMech Intro", entered);
            Assert.Contains("MojoMech ProjectileAttack", entered);
            Assert.Contains("MojoMech Attack", entered);
            Assert.Contains(entered, e => e.StartsWith("MojoFist") && e.EndsWith(" ProjectileAttack"));
            Assert.Contains(entered, e => e.StartsWith("MojoFist") && e.EndsWith(" Attack"));
            Assert.Contains(entered, e => e.StartsWith("MojoFist") && e.EndsWith(" SmashdownAttack"));
            Assert.True(girls.Sum(g => g.health.CurrentHealth) < girlsHealth);
            Assert.True(mech.defeated);
            Assert.Equal(0, mech.health.CurrentHealth);
            Assert.False(mech.mojoHealthBar.OnScreen);
            Assert.True(SpawnerManager.instance.playedStageClear);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AMissileOrAFistThrownBackAtTheMechHurtsItAndMakesItDizzy()
        {
            // A dud missile from the first volley: Blossom catches it and throws it up at the mech.
            Play.Script("scene Game Boss_Mojo", "wait 19", "tap 3 4", "wait 0.6", "swipe 3 5 3 2", "wait 1");
            MojoMechActor mech = MojoMechActor.Instance;
            Assert.Equal(AIBehaviorType.Dizzy, mech.stateMachine.CurrentBehaviorType);
            Assert.True(mech.health.CurrentHealth < mech.health.MaxHealth);
            Assert.Empty(Engine.Exceptions);

            // A fist the heroines have knocked out of order: Buttercup grabs it and throws it back.
            Play.Script("scene Game Boss_Mojo", "wait 31");
            mech = MojoMechActor.Instance;
            Assert.Equal(AIBehaviorType.ThrowAttack, GameController.instance.ppGirls[2].stateMachine.CurrentBehaviorType);
            Assert.Equal(AIBehaviorType.Dizzy, mech.RightFist.stateMachine.CurrentBehaviorType);
            Play.More("swipe 3 7 3 1", "wait 1.5");
            Assert.Equal(AIBehaviorType.Dizzy, mech.stateMachine.CurrentBehaviorType);
            Assert.True(mech.health.CurrentHealth < mech.health.MaxHealth);
            Assert.True(mech.RightFist.AlreadyThrown);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void InPuzzleModeADudMissileCaughtAndThrownUpOffTheGridDetonatesAtTheMech()
        {
            // In Action mode the three fight the mech until it is low enough to fire missiles in
            // Puzzle mode too.
            Play.Script("scene Game Boss_Mojo", "wait 2", "tap 1 6", "wait 0.3", "tap 2 2", "wait 1",
                "tap 4 6", "wait 0.3", "tap 4 2", "wait 1", "tap 3 5", "wait 17", "swipe 3 7 3 1", "wait 3.25", "swipe 3 7 3 1", "wait 3.25");
            MojoMechActor mech = MojoMechActor.Instance;
            Assert.True(mech.health.CurrentHealth <= mech.health.MaxHealth * mech.healthPercentageToAllowMissiles);

            // Turned to Portrait: two turns after the fists land the volley leaves a dud in the middle
            // of the grid, which outlasts the laser; Bubbles has stepped down its column, below it.
            Play.More("orient Portrait", "wait 22", "swipe 1 6 1 7", "wait 3", "swipe 3 7 3 8", "wait 12");
            float health = mech.health.CurrentHealth;

            // She dashes up to the dud and holds it; a swipe up throws it off the grid at the mech.
            MojoMissileActor dud = Object.FindObjectsOfType<MojoMissileActor>().Single(m => m.GetComponent<GameGridObject>().gridPosition == new Point(3, 6));
            Play.More("swipe 3 8 3 7", "wait 1");
            Assert.Equal(PPGirlAIStateNames.CAUGHT, dud.puzzleStateMachine.activeStateName);
            Play.More("swipe 3 7 3 6", "wait 1");
            Assert.Equal(health - dud.damageToMojo, mech.health.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TurningTheDeviceDuringTheMechsAttackBringsUpItsHackUntilTurnedBack()
        {
            Play.Script("scene Game Boss_Mojo", "orient Portrait", "wait 12");
            Assert.Equal("MojoLaser", MojoMechActor.Instance.puzzleStateMachine.activeStateName);

            Play.More("orient LandscapeLeft", "wait 1");
            MojoFlipScreen hack = Object.FindObjectOfType<MojoFlipScreen>();
            Assert.Equal("CONVO_MOJO_HACK_PLAYERFLIPS", hack.currentConversationName);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(GameMode.Puzzle, GameModeManager.instance.gameMode);

            Play.More("orient Portrait", "wait 1");
            Assert.False(hack.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("MojoLaser", MojoMechActor.Instance.puzzleStateMachine.activeStateName);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void BigBuddyCallsInEnemiesJumpsInBothModesAndItsDefeatWinsTheStage()
        {
            Play.Script("scene Game Boss_BigBuddy", "orient Portrait", "wait 3");
            BigBuddyActor bigBuddy = SpawnerManager.instance.enemies.Select(e => e.GetComponent<BigBuddyActor>()).Single(b => b != null);
            Assert.True(SpawnerManager.instance.isBossStage);
            foreach (Point cell in new[] { new Point(2, 1), new Point(3, 1), new Point(2, 2), new Point(3, 2) })
                Assert.Same(bigBuddy, GameGrid.instance.GetObjectAtGridPosition(cell).GetComponentInParent<BigBuddyActor>());

            // A match's beam runs up through its tiles; its turn sends eye cubes that bring in enemies.
            Play.More("swipe 3 7 3 6", "wait 0.5", "swipe 3 5 3 3", "wait 4");
            Assert.True(bigBuddy.health.CurrentHealth < bigBuddy.health.MaxHealth);
            Assert.Equal(4, SpawnerManager.instance.enemies.Count);
            Assert.Empty(bigBuddy.activeEyeCubes);

            // Its idle turns count down to the jump: it leaves the grid.
            Play.More("swipe 1 6 0 6", "wait 4", "swipe 4 6 5 6", "wait 4", "swipe 0 6 0 7", "wait 4", "swipe 5 6 5 7", "wait 4");
            Assert.Equal(PPGirlAIStateNames.CHARGE, bigBuddy.puzzleStateMachine.activeStateName);
            Assert.Null(GameGrid.instance.GetObjectAtGridPosition(new Point(2, 1)));

            // Turned to Action mode in the air, it comes down on the heroines, who fight it until it falls.
            float girlsHealth = GameController.instance.ppGirls.Sum(g => g.health.CurrentHealth);
            Play.More("orient LandscapeLeft", "wait 2");
            Assert.Equal(AIBehaviorType.Attack, bigBuddy.stateMachine.CurrentBehaviorType);
            Play.More("wait 14");
            Assert.True(GameController.instance.ppGirls.Sum(g => g.health.CurrentHealth) < girlsHealth);
            Assert.True(bigBuddy.isDead);
            Assert.DoesNotContain(bigBuddy.gameObject, SpawnerManager.instance.enemies);
            Assert.True(SpawnerManager.instance.playedStageClear);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ATapOnAHeldMechFistDoesNotSmashItAndASwipeStillThrowsIt()
        {
            // Buttercup counters the malfunctioning fist by a tap and holds it; a second tap does nothing.
            Play.Script("scene Game Boss_Mojo", "wait 30", "tap 3 8", "wait 1", "tap 2 4", "wait 3");
            Assert.Equal(AIBehaviorType.ThrowAttack, GameController.instance.ppGirls[2].stateMachine.CurrentBehaviorType);
            Assert.Empty(Engine.Exceptions);
            Play.More("swipe 3 7 3 1", "wait 2");
            Assert.True(MojoMechActor.Instance.RightFist.AlreadyThrown);
        }

        [Fact]
        public void AFistsMalfunctionEndsItsInvincibilityAndLeavesTheOtherFistsPromptUp()
        {
            // Buttercup throws the malfunctioning right fist at the mech; it bounces back into a
            // malfunction with no prompt of its own, while a blow malfunctions the left fist.
            Play.Script("scene Game Boss_Mojo", "wait 30", "tap 3 8", "wait 1", "tap 2 4", "wait 3", "swipe 3 7 3 1", "wait 2");
            MojoFist left = MojoMechActor.Instance.LeftFist, right = MojoMechActor.Instance.RightFist;
            left.GetComponent<ReactToDamage>().React(new DamageInfo(left.damageBeforeMalfunction, GameController.instance.ppGirls[0].gameObject, DamageType.TapDamage));
            Play.More("wait 1");
            GameObject prompt = Engine.SceneObjects().Single(g => g.activeSelf && g.name == "TapEffectWorldFlippable"
                && (Vector2)g.transform.position == (Vector2)left.transform.position);

            // The right fist's malfunction ends first: it can be hurt again, and the left fist keeps its prompt.
            Play.More("wait 3.5");
            Assert.Equal(AIBehaviorType.Idle, right.stateMachine.CurrentBehaviorType);
            Assert.False(right.health.isInvincible);
            Assert.Equal(AIBehaviorType.Dizzy, left.stateMachine.CurrentBehaviorType);
            Assert.True(prompt.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheMechsDefeatPaysItsScore()
        {
            Play.Script("scene Game Boss_Mojo", "wait 3", "tap 1 6", "wait 0.3", "tap 2 2", "wait 1",
                "tap 4 6", "wait 0.3", "tap 4 2", "wait 1", "tap 3 5", "wait 60", "swipe 3 7 3 1", "wait 5");
            Assert.True(MojoMechActor.Instance.defeated);
            Assert.Equal(5000, ScoreCounter.instance.GetScore());
        }

        [Fact]
        public void BigBuddysPuzzleSlamLandsOnItsShadowsCellsAtTheBottomAndItsTurnsGoOn()
        {
            // With the heroines on the bottom rows its shadow falls on (3,7).
            Play.Script("scene Game Boss_BigBuddy", "orient Portrait", "wait 3", "swipe 1 6 1 7", "wait 4", "swipe 4 6 4 7", "wait 4",
                "swipe 3 7 3 6", "wait 4", "swipe 3 6 3 7", "wait 6", "swipe 3 7 3 6", "wait 4");
            BigBuddyActor bigBuddy = Object.FindObjectOfType<BigBuddyActor>();
            foreach (Point cell in new[] { new Point(3, 7), new Point(4, 7), new Point(3, 8), new Point(4, 8) })
                Assert.Same(bigBuddy, GameGrid.instance.GetObjectAtGridPosition(cell).GetComponentInParent<BigBuddyActor>());
            Assert.Equal(PPGirlAIStateNames.IDLE, bigBuddy.puzzleStateMachine.activeStateName);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ABigBuddyWhosePuzzleCooldownIsZeroNeverLeavesItsIdleTurns()
        {
            Play.Script();
            Resources.Load<BigBuddyActor>("Prefabs/Enemies/BigBuddy").idlePuzzleData.attackTurnCooldown = 0;
            Play.More("scene Game Boss_BigBuddy", "orient Portrait", "wait 3", "swipe 1 6 0 6", "wait 4", "swipe 4 6 5 6", "wait 4");
            Assert.Equal(PPGirlAIStateNames.IDLE, Object.FindObjectOfType<BigBuddyActor>().puzzleStateMachine.activeStateName);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ATapOnAStandingBigBuddyDoesNotGrabIt()
        {
            Play.Script("scene Game Boss_BigBuddy", "wait 3", "tap 2.5 2.5", "wait 2");
            Assert.NotEqual(AIBehaviorType.ThrowAttack, GameController.instance.ppGirls[0].stateMachine.CurrentBehaviorType);
        }

        [Fact]
        public void AnEnemyThrownIntoBigBuddyHitsItOnlyOnce()
        {
            // In Action mode one of the enemies it called in is thrown into it from its left, as a
            // heroine's counter throws one: it takes one throw's damage and is knocked dizzy.
            Play.Script("scene Game Boss_BigBuddy", "orient Portrait", "wait 3", "swipe 3 7 3 6", "wait 0.5", "swipe 3 5 3 3", "wait 4",
                "orient LandscapeLeft", "wait 2");
            BigBuddyActor bigBuddy = Object.FindObjectOfType<BigBuddyActor>();
            EnemyActor enemy = SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>()).First(e => e != bigBuddy);
            float health = bigBuddy.health.CurrentHealth;
            enemy.transform.position = bigBuddy.transform.position + new Vector3(-150f, 0f, 0f);
            enemy.stateMachine.SwitchToBehavior(AIBehaviorType.Thrown, true, Vector3.right, 400f);
            Play.More("wait 0.5");
            Assert.Equal(health - bigBuddy.damageTakenByThrownEnemy, bigBuddy.health.CurrentHealth);
            Assert.Equal(AIBehaviorType.Dizzy, bigBuddy.stateMachine.CurrentBehaviorType);
            Assert.Empty(Engine.Exceptions);
        }
    }
}

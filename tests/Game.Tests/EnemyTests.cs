// In Action mode each kind of enemy fights the heroines its own way, and enemies of one
// colour fuse into a giant that attacks and can be knocked dizzy.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests
    {
        static PPGirl Girl(CharacterName name)
        {
            return GameController.instance.ppGirls.First(g => g.characterName == name);
        }

        static EnemyActor[] Enemies()
        {
            return SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>()).ToArray();
        }

        internal static EnemyActor Enemy(EnemyType type)
        {
            return Enemies().Single(e => e.enemyType == type);
        }

        static bool AnyGirlHas(StatusEffectType effect)
        {
            return GameController.instance.ppGirls.Any(g => g.HasStatusEffect(effect));
        }

        /// <summary>Runs frames until done() holds or the time is up; whether it holds.</summary>
        static bool StepUntil(System.Func<bool> done, float seconds)
        {
            for (int i = 0; i < seconds * 30 && !done(); i++) Engine.Step();
            return done();
        }

        [Fact]
        public void EachEnemyKindFightsTheHeroinesItsOwnWay()
        {
            Play.Script("scene Game Test_Enemies", "wait 3.5");
            EnemyActor orange = Enemy(EnemyType.Orange), black = Enemy(EnemyType.Black), blue = Enemy(EnemyType.BlueFreezeGuy);
            EnemyActor green = Enemy(EnemyType.GreenGooeySplitter), yellow = Enemy(EnemyType.Yellow);
            EnemyActor turtle = Enemy(EnemyType.OrangeTurtleHelmet), white = Enemy(EnemyType.White);
            Assert.Equal(AIBehaviorType.Wander, white.stateMachine.CurrentBehaviorType);

            // Watched for 16 seconds: the black runs from the heroine near it; the green charges up
            // and dashes down its column, slowing the heroine it hits; the orange shoots; the turtle
            // hides in its shell, invincible, to lob mortars; the yellow latches on
            // to a heroine and the freezer's aura freezes one.
            bool ran = false, dashed = false, shot = false, shelled = false, slowed = false, latched = false, frozen = false;
            StepUntil(() =>
            {
                ran |= black.stateMachine.CurrentBehavior is RunAwayBehavior;
                dashed |= green.stateMachine.CurrentBehavior is DashAttackGreenEnemy;
                shot |= orange.stateMachine.CurrentBehavior is ProjectileAttackBehavior;
                shelled |= turtle.stateMachine.CurrentBehavior is MortarAttackBehavior && turtle.health.isInvincible;
                slowed |= AnyGirlHas(StatusEffectType.GreenSlow);
                latched |= AnyGirlHas(StatusEffectType.YellowEnemyLatch) && yellow.stateMachine.CurrentBehavior is LatchOnAttackBehavior;
                frozen |= AnyGirlHas(StatusEffectType.Frozen) && blue.GetComponentInChildren<FreezeAura>(true).IsActive;
                return ran && dashed && shot && shelled && slowed && latched && frozen;
            }, 16);
            Assert.True(ran, "the black runs away");
            Assert.True(dashed && slowed && green.isDead, "the green dashes into a heroine and bursts");
            Assert.True(shot, "the orange shoots");
            Assert.True(shelled, "the turtle shells up to lob mortars");
            Assert.True(latched, "the yellow latches on");
            Assert.True(frozen, "the freezer freezes a heroine");
            Assert.True(GameController.instance.ppGirls.Sum(g => g.health.CurrentHealth) < 9);

            // A flip lays the turtle on its back in Puzzle mode and again in Action mode.
            Play.More("orient Portrait", "wait 2");
            Assert.True(turtle.HasStatusEffect(StatusEffectType.TurtleFlip));
            Play.More("orient LandscapeLeft", "wait 0.5");
            Assert.True(turtle.stateMachine.CurrentBehavior is TurtleFlipBehavior);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SameColouredEnemiesFuseIntoGiantsThatAttackAndASuperComboMakesDizzy()
        {
            // Blossom wears the super speed sticker; the big-enemy cutscene has been seen before.
            Play.Script();
            Player player = Player.instance;
            player.CollectSticker(DataManager.instance.stickerDatabase.GetStickerAbility(SpecialAbilityType.SuperSpeed));
            player.AddStickerForPPGirl(CharacterName.Blossom, player.data.collectedStickers.Last(), Vector3.zero);
            Player.Save();
            SaveUtility.SetInt("GAME_TUTORIAL_BIG_ENEMY_COMPLETE", 1);
            Play.More("scene Game Test_Fusion", "wait 2.5", "orient Portrait", "wait 2");
            EnemyActor[] small = Enemies();

            // Her super speed, carried into Action mode, becomes a super combo.
            AbilityTests.Tap(SpecialAbilityType.SuperSpeed);
            Play.More("wait 3", "orient LandscapeLeft", "wait 1.5");
            PPGirl blossom = Girl(CharacterName.Blossom);
            Assert.True(blossom.HasStatusEffect(StatusEffectType.SuperComboAttack));

            // The three oranges and the three purples have each become one giant.
            EnemyActor[] giants = Enemies();
            Assert.Equal(new[] { EnemyType.PurpleBig, EnemyType.OrangeBig }, giants.Select(g => g.enemyType).OrderBy(t => t));
            Assert.All(giants, g => Assert.True(((GiantEnemyActor)g).spawnedByFusion));
            Assert.All(small, e => Assert.False(e.gameObject.activeSelf));

            // They go for the heroines and hurt them.
            GiantEnemyActor purple = (GiantEnemyActor)Enemy(EnemyType.PurpleBig);
            Assert.True(StepUntil(() => purple.stateMachine.CurrentBehavior is MeleeAttackBehavior, 8));
            Assert.True(StepUntil(() => GameController.instance.ppGirls.Any(g => g.health.CurrentHealth < g.health.MaxHealth), 4));

            // Sent at the giant, Blossom's super combo leaves it dizzy.
            ActionTests.TapAt(purple.transform.position);
            Assert.True(StepUntil(() => purple.stateMachine.CurrentBehavior is DizzyGiantBehavior, 3));

            // Back in Puzzle mode, once her combo is over, the giants unfuse into six small enemies.
            Assert.True(StepUntil(() => !blossom.HasStatusEffect(StatusEffectType.SuperComboAttack), 30));
            Play.More("orient Portrait", "wait 4");
            Assert.Equal(6, Enemies().Length);
            Assert.Equal(3, Enemies().Count(e => e.enemyType == EnemyType.Purple));
            Assert.All(Enemies(), e => Assert.True(e.gameObject.activeSelf));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AGiantSpawnedAsItIsStaysThroughItsCutsceneAndUnfusesIntoTheEnemiesItStandsFor()
        {
            // The first giant ever seen brings on the big-enemy cutscene, which clears the other
            // enemies off the stage but keeps the giant.
            Play.Script("scene Game Test_Giant", "wait 3");
            EnemyActor giant = Enemies().Single(e => e.enemyType == EnemyType.PurpleBig);
            Assert.Equal(Tutorial.Step.BigEnemy, Tutorial.instance.currentStep);
            Assert.Same(giant, Tutorial.instance.giantEnemyActor);
            Assert.Single(Enemies());
            Assert.True(giant.gameObject.activeSelf);

            // It attacks the heroines the cutscene sends at it; a double tap where the hand points
            // hands the stage back.
            Assert.True(StepUntil(() => Time.timeScale == 0f, 15));
            Play.More("wait 1.2");
            Vector3 hand = Object.FindObjectOfType<ArrowPointer>().transform.position;
            ActionTests.TapAt(hand);
            Play.More("wait 0.1");
            ActionTests.TapAt(hand);
            Play.More("wait 1");
            Assert.Equal(1f, Time.timeScale);
            Assert.True(PPGirlController.allowSwipeMovement);
            Assert.Same(giant, Enemies().Single());

            // Seen before, the cutscene stays away; in Puzzle mode the giant becomes its three small
            // purples, beside the purple that came with it, each listed once.
            Play.Script();
            SaveUtility.SetInt("GAME_TUTORIAL_BIG_ENEMY_COMPLETE", 1);
            Play.More("scene Game Test_Giant", "wait 3", "orient Portrait", "wait 3");
            EnemyActor[] enemies = Enemies();
            Assert.Equal(4, enemies.Length);
            Assert.All(enemies, e => Assert.Equal(EnemyType.Purple, e.enemyType));
            Assert.Equal(4, enemies.Distinct().Count());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AShieldedPurplesFirstHitsBreakItsShieldBeforeItsHealthDrops()
        {
            // Action mode: a tap sends Blossom at the shielded purple; her hits wear its shield down,
            // and only then its health.
            Play.Script("scene Game Test_Shield", "wait 3.3");
            EnemyActor purple = Enemy(EnemyType.PurpleSpikeyShield);
            Assert.True(purple.HasMatchShield);
            Play.More("tap 1 2");
            Assert.True(StepUntil(() => !purple.HasMatchShield, 6));
            Assert.Equal(purple.health.MaxHealth, purple.health.CurrentHealth);
            Assert.True(StepUntil(() => purple.health.CurrentHealth < purple.health.MaxHealth, 6));
            Assert.Empty(Engine.Exceptions);

            // Puzzle mode: Buttercup catches the bomb and throws it up at the shielded purple; the
            // blast breaks the shield and leaves the purple whole.
            Play.Script("scene Game Test_Shield", "orient Portrait", "wait 4");
            purple = Enemy(EnemyType.PurpleSpikeyShield);
            Assert.True(purple.HasMatchShield);
            Play.More("tap 4 6", "wait 0.3", "swipe 4 6 4 3", "wait 1", "swipe 4 4 4 1", "wait 1.5");
            Assert.False(purple.HasMatchShield);
            Assert.Equal(purple.health.MaxHealth, purple.health.CurrentHealth);
            Assert.Contains(purple.gameObject, SpawnerManager.instance.enemies);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheFreezerSkatesFromCornerToCornerRoundTheBoard()
        {
            // Alone on its stage, it casts its aura and skates the edge: from its corner up the left
            // side, then along the top.
            Play.Script("scene Game Test_Freezer", "wait 2");
            EnemyActor blue = Enemy(EnemyType.BlueFreezeGuy);
            var corners = new List<Point>();
            StepUntil(() =>
            {
                Point p = GameGrid.instance.grid.WorldToGridPosition(blue.transform.position);
                if (blue.stateMachine.CurrentBehaviorType == AIBehaviorType.Idle && (p.x == 0 || p.x == 5) && (p.y == 0 || p.y == 8) && !corners.Contains(p)) corners.Add(p);
                return false;
            }, 28);
            Assert.Equal(new[] { new Point(0, 8), new Point(0, 0), new Point(5, 0) }, corners);
        }

        [Fact]
        public void AGiantHurtByASuperComboFightsAgain()
        {
            Play.Script("equip Blossom SuperSpeed");
            SaveUtility.SetInt("GAME_TUTORIAL_BIG_ENEMY_COMPLETE", 1);
            Play.More("scene Game Test_Fusion", "wait 2.5", "orient Portrait", "wait 2");
            AbilityTests.Tap(SpecialAbilityType.SuperSpeed);
            Play.More("wait 3", "orient LandscapeLeft", "wait 1.5");

            // Blossom's super combo sent at the orange giant, and tapped on, hurts it; then it
            // shoots at the heroines again.
            EnemyActor orange = Enemy(EnemyType.OrangeBig);
            bool hurt = false;
            for (int i = 0; i < 16; i++)
            {
                ActionTests.TapAt(orange.transform.position);
                for (int f = 0; f < 10; f++, Engine.Step()) hurt |= orange.stateMachine.CurrentBehaviorType == AIBehaviorType.Hurt;
            }
            Assert.True(hurt);
            Assert.True(StepUntil(() => orange.stateMachine.CurrentBehavior is ProjectileAttackGiantOrangeBehavior, 10));
        }

        [Fact]
        public void TurningTheDeviceMidSuperComboInTheMechFightEndsTheComboAndItsSlowMotion()
        {
            // The mech leaves the device free to turn once its fists have landed; Blossom's super
            // speed, carried into Action mode, becomes a super combo.
            Play.Script("equip Blossom SuperSpeed");
            SaveUtility.SetInt("GAME_TUTORIAL_BIG_ENEMY_COMPLETE", 1);
            Play.More("scene Game Boss_Mojo", "orient Portrait", "wait 21");
            AbilityTests.Tap(SpecialAbilityType.SuperSpeed);
            Play.More("wait 3", "orient LandscapeLeft", "wait 8");

            // Sent at the mech after its entrance, she strikes in slow motion; the mech fight does
            // not lock the screen, and the device is turned mid-combo.
            PPGirl blossom = Girl(CharacterName.Blossom);
            ActionTests.TapAt(MojoMechActor.Instance.transform.position);
            Play.More("wait 1");
            Assert.Equal(AIBehaviorType.SuperComboAttack, blossom.stateMachine.CurrentBehaviorType);
            Assert.Equal(0.1f, Time.timeScale);
            Play.More("orient Portrait", "wait 1");

            // The flip ends the combo: time runs at full speed again and she can be hurt again.
            Assert.Equal(GameMode.Puzzle, GameModeManager.instance.gameMode);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(blossom.health.isPermanentInvincible);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AGiantFusedAgainStartsAtFullHealth()
        {
            // The heroines wear the giants down; back in Puzzle mode they unfuse, and the next flip
            // fuses them again.
            Play.Script();
            SaveUtility.SetInt("GAME_TUTORIAL_BIG_ENEMY_COMPLETE", 1);
            Play.More("scene Game Test_Fusion", "wait 2.5", "orient Portrait", "wait 2", "orient LandscapeLeft", "wait 14");
            Assert.All(Enemies(), g => Assert.True(g.health.CurrentHealth < g.health.MaxHealth));
            Play.More("orient Portrait", "wait 4", "orient LandscapeLeft", "wait 1.5");
            Assert.Equal(2, Enemies().Length);
            Assert.All(Enemies(), g => Assert.Equal(g.health.MaxHealth, g.health.CurrentHealth));
        }
    }
}

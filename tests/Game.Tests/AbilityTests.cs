// The heroines' special abilities, fired from their HUD buttons in Action and Puzzle mode.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AbilityTests
    {
        /// <summary>
        /// Starts the stage with each heroine wearing the ability sticker on her phone, as the sticker
        /// screen saves it, and nothing else.
        /// </summary>
        static void StartWith(string stage, params (CharacterName girl, SpecialAbilityType ability)[] equipped)
        {
            Play.Script();
            Player player = Player.instance;
            foreach (CharacterName girl in new[] { CharacterName.Blossom, CharacterName.Bubbles, CharacterName.Buttercup })
                foreach (StickerDataObj worn in player.GetStickersForPPGirl(girl)) player.RemoveStickerForPPGirl(girl, worn);
            foreach (var (girl, ability) in equipped)
            {
                player.CollectSticker(DataManager.instance.stickerDatabase.GetStickerAbility(ability));
                player.AddStickerForPPGirl(girl, player.data.collectedStickers.Last(), Vector3.zero);
            }
            Player.Save();
            Play.More("scene Game " + stage);
        }

        static PPGirl Girl(CharacterName name)
        {
            return GameController.instance.ppGirls.First(g => g.characterName == name);
        }

        static EnemyActor[] Enemies()
        {
            return SpawnerManager.instance.enemies.Select(e => e.GetComponent<EnemyActor>()).ToArray();
        }

        internal static SpecialAbilityButton Button(SpecialAbilityType ability)
        {
            return Object.FindObjectsOfType<SpecialAbilityButton>().Single(b => b.specialAbility == ability);
        }

        /// <summary>Touches the button where the HUD camera draws it, and lifts.</summary>
        internal static void Tap(SpecialAbilityType ability)
        {
            Vector3 p = GameUI.instance.GetComponent<Camera>().WorldToScreenPoint(Button(ability).transform.position);
            Play.More("touch " + p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture), "release");
        }

        /// <summary>The overlay's uncovered share: 1 when ready, less while cooling down.</summary>
        static float Recharged(SpecialAbilityType ability)
        {
            Rect clip = Button(ability).cooldownOverlay.GetComponent<tk2dClippedSprite>().ClipRect;
            return clip.width == 0 ? 1f : clip.y;
        }

        [Fact]
        public void EachActionAbilityFiredFromItsButtonActsOnTheEnemiesOrHeroines()
        {
            StartWith("Test_Abilities", (CharacterName.Blossom, SpecialAbilityType.LaserEyes),
                (CharacterName.Bubbles, SpecialAbilityType.UnicornHorn), (CharacterName.Buttercup, SpecialAbilityType.ChemicalX));
            Play.More("wait 2");
            EnemyActor[] enemies = Enemies();
            Assert.Equal(6, Object.FindObjectsOfType<SpecialAbilityButton>().Length);

            // Laser eyes: the beam burns the enemy in Blossom's row.
            Tap(SpecialAbilityType.LaserEyes);
            Assert.Equal(AIBehaviorType.LaserEyesSpecialAbility, Girl(CharacterName.Blossom).stateMachine.CurrentBehaviorType);
            Play.More("wait 1.5");
            Assert.True(enemies[0].isDead);
            Assert.True(Recharged(SpecialAbilityType.LaserEyes) < 1f);

            // Unicorn horn: the horn hurts the enemy beside Bubbles; chemical X: Buttercup shoots down her column.
            Tap(SpecialAbilityType.UnicornHorn);
            Tap(SpecialAbilityType.ChemicalX);
            Assert.Equal(AIBehaviorType.ChemicalXAttack, Girl(CharacterName.Buttercup).stateMachine.CurrentBehaviorType);
            Play.More("wait 2");
            Assert.True(enemies[1].health.CurrentHealth < enemies[1].health.MaxHealth);
            Assert.True(enemies[2].health.CurrentHealth < enemies[2].health.MaxHealth);
            Assert.Empty(Engine.Exceptions);

            // Super shield: among the helmeted oranges, the shield takes the hits meant for Blossom.
            StartWith("Test_StageLost", (CharacterName.Blossom, SpecialAbilityType.SuperShield));
            Play.More("wait 2");
            PPGirl blossom = Girl(CharacterName.Blossom);
            Tap(SpecialAbilityType.SuperShield);
            Health shield = blossom.GetComponentInChildren<SupersonicShield>().GetComponent<Health>();
            Assert.Same(shield, blossom.GetComponent<ReactToDamage>().DeflectTarget);
            while (shield.CurrentHealth == shield.MaxHealth && Time.time < 17f) Play.More("wait 0.5");
            Assert.True(shield.CurrentHealth < shield.MaxHealth);
            Assert.Equal(blossom.health.MaxHealth, blossom.health.CurrentHealth);
            Assert.Empty(Engine.Exceptions);

            StartWith("Test_Abilities", (CharacterName.Bubbles, SpecialAbilityType.GroupHug), (CharacterName.Buttercup, SpecialAbilityType.Attitude));
            Play.More("wait 2");
            PPGirl bubbles = Girl(CharacterName.Bubbles), buttercup = Girl(CharacterName.Buttercup);

            // Group hug: Bubbles heals herself and who is near her.
            bubbles.health.TakeDamage(2);
            Tap(SpecialAbilityType.GroupHug);
            Play.More("wait 0.2");
            Assert.Equal(bubbles.health.MaxHealth, bubbles.health.CurrentHealth);

            // Attitude: Buttercup gets her attitude once the activation has played.
            Tap(SpecialAbilityType.Attitude);
            Play.More("wait 1.5");
            Assert.True(buttercup.HasStatusEffect(StatusEffectType.Attitude));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnActionAbilityCoolsDownInSecondsAndATapMeanwhileDoesNothing()
        {
            StartWith("Test_Abilities", (CharacterName.Bubbles, SpecialAbilityType.GroupHug));
            Play.More("wait 2");
            PPGirl bubbles = Girl(CharacterName.Bubbles);
            bubbles.health.TakeDamage(2);
            Tap(SpecialAbilityType.GroupHug);
            float tapped = Time.time;
            Play.More("wait 0.5");
            Assert.Equal(bubbles.health.MaxHealth, bubbles.health.CurrentHealth);

            // The overlay uncovers as the sticker's 20 seconds pass; a tap meanwhile neither hugs nor restarts it.
            Play.More("wait 5");
            float recharged = Recharged(SpecialAbilityType.GroupHug);
            Assert.Equal((Time.time - tapped) / 20f, recharged, 1);
            bubbles.health.TakeDamage(1);
            float hurt = bubbles.health.CurrentHealth;
            Tap(SpecialAbilityType.GroupHug);
            Play.More("wait 0.5");
            Assert.True(bubbles.health.CurrentHealth <= hurt);
            Assert.True(Recharged(SpecialAbilityType.GroupHug) > recharged);

            Play.More("wait " + (tapped + 19.8f - Time.time).ToString(CultureInfo.InvariantCulture));
            Assert.True(Recharged(SpecialAbilityType.GroupHug) < 1f);
            Play.More("wait 0.4");
            Assert.Equal(1f, Recharged(SpecialAbilityType.GroupHug));
            hurt = bubbles.health.CurrentHealth;
            Tap(SpecialAbilityType.GroupHug);
            Play.More("wait 0.2");
            Assert.True(bubbles.health.CurrentHealth > hurt);
            Assert.True(Recharged(SpecialAbilityType.GroupHug) < 0.1f);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void EachPuzzleAbilityFiredFromItsButtonActsOnTheBoard()
        {
            StartWith("Test_Abilities", (CharacterName.Blossom, SpecialAbilityType.SuperShieldSugar),
                (CharacterName.Bubbles, SpecialAbilityType.Sing), (CharacterName.Buttercup, SpecialAbilityType.Thunderclap));
            Play.More("orient Portrait", "wait 3");
            EnemyActor[] enemies = Enemies();
            PPGirl blossom = Girl(CharacterName.Blossom);

            // Thunderclap: the beams down Buttercup's column dizzy the enemy there.
            Tap(SpecialAbilityType.Thunderclap);
            Assert.Equal("Thunderclap", Girl(CharacterName.Buttercup).puzzleStateMachine.activeStateName);
            Play.More("wait 2.6");
            Assert.Equal(PPGirlAIStateNames.DIZZY, enemies[2].puzzleStateMachine.activeStateName);
            Assert.Equal(PPGirlAIStateNames.IDLE, enemies[0].puzzleStateMachine.activeStateName);

            // Sing: when the song ends every enemy is dizzy.
            Tap(SpecialAbilityType.Sing);
            Play.More("wait 1.5");
            Assert.All(enemies, e => Assert.Equal(PPGirlAIStateNames.DIZZY, e.puzzleStateMachine.activeStateName));

            // Super shield: once the enemies are over their dizziness, the orange moves into
            // Blossom's row and shoots; the shield takes the hit, and she is free to move.
            Tap(SpecialAbilityType.SuperShieldSugar);
            Health shield = blossom.GetComponentInChildren<SupersonicShield>().GetComponent<Health>();
            Play.More("swipe 2 7 1 7", "wait 4", "swipe 0 7 1 7", "wait 4", "swipe 5 7 4 7", "wait 4", "swipe 0 7 1 7", "wait 4");
            Assert.True(shield.CurrentHealth < shield.MaxHealth);
            Assert.Equal(blossom.health.MaxHealth, blossom.health.CurrentHealth);
            Assert.Equal(PPGirlAIStateNames.IDLE, blossom.puzzleStateMachine.activeStateName);
            Assert.Empty(Engine.Exceptions);

            StartWith("Test_Abilities", (CharacterName.Blossom, SpecialAbilityType.Organizer),
                (CharacterName.Bubbles, SpecialAbilityType.GroupHugSugar), (CharacterName.Buttercup, SpecialAbilityType.DeathBall));
            Play.More("orient Portrait", "wait 3");
            enemies = Enemies();
            PPGirl bubbles = Girl(CharacterName.Bubbles);

            // Death ball: thrown down Buttercup's column it knocks the enemy there a cell on; three throws.
            Tap(SpecialAbilityType.DeathBall);
            Play.More("wait 1", "swipe 5 2 5 3", "wait 2", "swipe 5 2 4 2", "wait 2", "swipe 5 2 4 2", "wait 2");
            Assert.Equal(new Point(5, 6), enemies[2].GetComponent<GameGridObject>().gridPosition);
            Assert.Equal(PPGirlAIStateNames.IDLE, Girl(CharacterName.Buttercup).puzzleStateMachine.activeStateName);

            // Group hug: Bubbles heals, once she is over her hurt.
            bubbles.health.TakeDamage(2);
            Play.More("wait 1.5");
            Tap(SpecialAbilityType.GroupHugSugar);
            Play.More("wait 0.2");
            Assert.Equal(bubbles.health.MaxHealth, bubbles.health.CurrentHealth);
            Play.More("wait 1");

            // Organizer: the enemies are lined up along the top row, by colour.
            Tap(SpecialAbilityType.Organizer);
            Play.More("wait 6");
            Assert.Equal(new[] { new Point(0, 0), new Point(2, 0), new Point(1, 0) }, enemies.Select(e => e.GetComponent<GameGridObject>().gridPosition));
            Assert.Empty(Engine.Exceptions);

            StartWith("Test_Abilities", (CharacterName.Blossom, SpecialAbilityType.SuperSpeed));
            Play.More("orient Portrait", "wait 3");

            // Super speed: the others stand aside; Blossom's dash into an enemy slows time and gives her extra moves.
            Tap(SpecialAbilityType.SuperSpeed);
            Assert.True(Girl(CharacterName.Bubbles).HasStatusEffect(StatusEffectType.SuperSpeedAux));
            Play.More("wait 3");
            blossom = Girl(CharacterName.Blossom);
            Assert.True(blossom.HasStatusEffect(StatusEffectType.SuperSpeed));
            Play.More("swipe 0 4 1 4", "wait 1");
            Assert.True(blossom.GetStatusEffect<SuperSpeedEffect>().effectOfficallyActive);
            Assert.Equal(0.33f, Time.timeScale);
            // Her three moves taken (a throw and two dashes) with no enemy turn between, time runs again.
            Play.More("swipe 1 4 1 3", "wait 1.5", "swipe 1 4 1 5", "wait 1.5", "swipe 1 5 1 4", "wait 1.5", "swipe 1 4 1 5", "wait 1.5");
            Assert.False(blossom.HasStatusEffect(StatusEffectType.SuperSpeed));
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0, SpawnerManager.instance.turnNumber);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APressBegunOnAHudButtonDoesNotReachTheHeroines()
        {
            StartWith("Test_Abilities", (CharacterName.Bubbles, SpecialAbilityType.GroupHug), (CharacterName.Blossom, SpecialAbilityType.Organizer));
            Play.More("wait 3");
            PPGirl blossom = Girl(CharacterName.Blossom);
            Vector3 stood = blossom.transform.position;

            // The tap fires the hug, and neither it nor a swipe from the button floats or dashes the selected Blossom.
            Tap(SpecialAbilityType.GroupHug);
            Vector3 p = GameUI.instance.GetComponent<Camera>().WorldToScreenPoint(Button(SpecialAbilityType.GroupHug).transform.position);
            string y = " " + p.y.ToString(CultureInfo.InvariantCulture);
            Play.More("touch " + p.x.ToString(CultureInfo.InvariantCulture) + y, "drag " + (p.x - 300).ToString(CultureInfo.InvariantCulture) + y, "release", "wait 1.5");
            Assert.True(Recharged(SpecialAbilityType.GroupHug) < 1f);
            Assert.Equal(stood, blossom.transform.position);

            // In portrait Blossom stands in the bottom row under her button: a tap there fires it and leaves Bubbles selected.
            Play.More("orient Portrait", "wait 3", "swipe 0 4 0 5", "wait 4", "tap 2 7", "wait 0.5", "tap 0 8");
            Assert.Equal("Organizer", blossom.puzzleStateMachine.activeStateName);
            Assert.Same(Girl(CharacterName.Bubbles), PPGirlSelector.CurrentlySelectedGirl);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APuzzleAbilityCoolsDownInTurnsAndATapMeanwhileDoesNothing()
        {
            StartWith("Test_Abilities", (CharacterName.Blossom, SpecialAbilityType.SuperShieldSugar));
            Play.More("orient Portrait", "wait 3");
            PPGirl blossom = Girl(CharacterName.Blossom);
            Tap(SpecialAbilityType.SuperShieldSugar);
            Assert.NotNull(blossom.GetComponentInChildren<SupersonicShield>());
            Assert.Equal(0f, Recharged(SpecialAbilityType.SuperShieldSugar));

            // Each of the sticker's 5 turns uncovers a fifth; a tap meanwhile does not restart it.
            for (int turn = 1; turn <= 5; turn++)
            {
                Tap(SpecialAbilityType.SuperShieldSugar);
                Assert.Equal((turn - 1) / 5f, Recharged(SpecialAbilityType.SuperShieldSugar), 2);
                Play.More(turn % 2 == 1 ? "swipe 0 4 0 3" : "swipe 0 0 0 1", "wait 4");
                Assert.Equal(turn / 5f, Recharged(SpecialAbilityType.SuperShieldSugar), 2);
            }
            Tap(SpecialAbilityType.SuperShieldSugar);
            Assert.Equal(0f, Recharged(SpecialAbilityType.SuperShieldSugar));
            Assert.Empty(Engine.Exceptions);
        }
    }
}

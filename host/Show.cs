// The host's `show`: prints in text what the screen shows now, read from the game's own objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

namespace GameHost
{
    public static class Show
    {
        /// <summary>
        /// Each section prints only when its objects exist in the scene, in a fixed order: header,
        /// stage, tutorial, title, chapter buttons, present balloons, sticker screen, ability
        /// buttons and finally every visible text.
        /// </summary>
        public static void Print(TextWriter o)
        {
            // The time scale is added only when it is not 1, so a time scale of 0 shows "timeScale
            // 0".
            o.WriteLine("--- " + Application.loadedLevelName + "  time " + Time.time.ToString("0.00") + (Time.timeScale != 1 ? "  timeScale " + Time.timeScale : ""));
            if (GameModeManager.instance != null) PrintStage(o);
            Tutorial tutorial = UnityEngine.Object.FindObjectOfType<Tutorial>();
            if (tutorial != null) PrintTutorial(o, tutorial);
            if (TitleScreenController.instance != null) PrintTitle(o, TitleScreenController.instance);
            // A chapter whose button collider is disabled prints as locked; its animator's current
            // state follows.
            foreach (ChapterButton chapter in UnityEngine.Object.FindObjectsOfType<ChapterButton>())
                o.WriteLine("chapter " + chapter.landscapeChapterNumber.text + ": " + chapter.landscapeChapterName.text + "  A+ " + chapter.landscapeChapterStats.text
                    + (chapter.landscapeBtnCollider.enabled ? "" : "  locked") + "  " + chapter.animator.currentState);
            PresentBalloons presents = UnityEngine.Object.FindObjectOfType<PresentBalloons>();
            if (presents != null) PrintPresents(o, presents);
            if (StickerScreenManager.instance != null) PrintStickerScreen(o, StickerScreenManager.instance);
            foreach (SpecialAbilityButton button in UnityEngine.Object.FindObjectsOfType<SpecialAbilityButton>())
            {
                tk2dClippedSprite overlay = button.cooldownOverlay != null ? button.cooldownOverlay.GetComponent<tk2dClippedSprite>() : null;
                // An overlay clipped to nothing has never covered the button: it is ready.
                float fill = overlay != null && overlay.ClipRect.width > 0 ? overlay.ClipRect.y : 1f;
                // The clip rect's y is printed as a truncated percentage: 0.999 shows "cooldown
                // 99%", and only 1 or more shows ready.
                o.WriteLine("button " + button.name + (fill >= 1f ? "  ready" : "  cooldown " + (int)(fill * 100) + "%"));
            }
            // Only non-empty texts that are not fully transparent are listed; line breaks become "
            // / " so each text stays on one output line.
            foreach (TextMeshPro text in UnityEngine.Object.FindObjectsOfType<TextMeshPro>())
                if (!string.IsNullOrEmpty(text.text) && text.color.a > 0) o.WriteLine("text " + text.name + ": " + text.text.Replace("\n", " / "));
        }

        static void PrintTitle(TextWriter o, TitleScreenController title)
        {
            AgeGate gate = title.ageGate;
            // The age gate part appears only while the gate is active, and its episodesCheck flag
            // says which screen it guards.
            o.WriteLine("title  episodes button " + (title.episodesButton.activeSelf ? "shown" : "hidden")
                + (gate.gameObject.activeSelf ? "  age gate for " + (gate.episodesCheck ? "episodes" : "more games") + ": " + gate.questionText.text : "")
                + (title.episodesScreen.activeSelf ? "  EPISODES SCREEN" : "") + (title.moreGamesScreen.activeSelf ? "  MORE GAMES SCREEN" : ""));
        }

        static void PrintPresents(TextWriter o, PresentBalloons presents)
        {
            Animator[] balloons = { presents.presentBalloon1, presents.presentBalloon2, presents.presentBalloon3 };
            // Balloons are numbered 1 to 3. An active one with an empty animator state prints
            // "up", and an inactive one prints "gone". The revealed sticker's sprite follows once
            // the reveal effect is active.
            o.WriteLine("present balloons " + string.Join(", ", balloons.Select((b, i) => (i + 1) + (b.gameObject.activeSelf ? " " + (b.currentState == "" ? "up" : b.currentState) : " gone")))
                + (presents.revealEffect.activeSelf ? "  revealed sticker " + presents.revealStickerSprite.spriteName : ""));
        }

        static void PrintStickerScreen(TextWriter o, StickerScreenManager screen)
        {
            StatBar bar = screen.statBar;
            // Printed only once a heroine is chosen. Recharges count how many of the two fill
            // objects per mode are active (0 to 2), and perks list the sprite names of the active
            // icons, or "none".
            if (screen.currentPPGirl != StickerPPGirlRestriction.None) o.WriteLine("sticker screen " + screen.currentPPGirl + "  hearts " + bar.heartCount.text + "  pow " + bar.powCount.text
                + "  spice ability " + (bar.spiceAbilityButton.activeSelf ? bar.spiceAbilitySprite.spriteName : "none")
                + "  sugar ability " + (bar.sugarAbilityButton.activeSelf ? bar.sugarAbilitySprite.spriteName : "none")
                + "  recharges spice " + new[] { bar.spiceRechargeFill1, bar.spiceRechargeFill2 }.Count(f => f.activeSelf) + " sugar " + new[] { bar.sugarRechargeFill1, bar.sugarRechargeFill2 }.Count(f => f.activeSelf)
                + "  perks " + string.Join(", ", new[] { bar.skillzIcon1, bar.skillzIcon2 }.Where(i => i.gameObject.activeSelf).Select(i => i.spriteName).DefaultIfEmpty("none")));
            // An empty ppGirlOwner means the collected sticker is not placed on any phone.
            foreach (StickerDataObj collected in Player.instance.data.collectedStickers)
                o.WriteLine("collected sticker " + collected.collectedUID + " " + DataManager.instance.stickerDatabase.GetSticker(collected.uid).iconSprite
                    + (collected.ppGirlOwner == "" ? "" : "  on " + collected.ppGirlOwner + "'s phone at " + collected.position));
            // Only sticker objects active in the hierarchy are listed, and each is placed by its
            // parent: the phone group, no parent at all (held), or anything else (scroller).
            List<string> shown = screen.stickerScroller.stickerObjects.Where(s => s.activeInHierarchy)
                .Select(s => s.name + (s.transform.parent == screen.phoneGroup.transform ? " on phone" : s.transform.parent == null ? " held" : " in scroller")).ToList();
            if (shown.Count > 0) o.WriteLine("stickers " + string.Join(", ", shown));
        }

        static void PrintStage(TextWriter o)
        {
            SpawnerManager spawner = SpawnerManager.instance;
            string line = "mode " + GameModeManager.instance.gameMode;
            if (ScreenOrientationManager.instance != null) line += " (" + ScreenOrientationManager.instance.curOrientation + ")";
            // The turn is shown against the spawner's targetDensityTurns, with "enemy turn"
            // appended while TurnController reports it.
            if (spawner != null) line += "  turn " + spawner.turnNumber + "/" + spawner.spawner.targetDensityTurns + (TurnController.isEnemyTurn ? " enemy turn" : "");
            if (ScoreCounter.instance != null) line += "  score " + ScoreCounter.instance.GetScore() + "  pickles " + ScoreCounter.instance.GetPickles();
            if (ComboMeter.instance != null) line += "  combo " + ComboMeter.instance.currentComboAmount;
            o.WriteLine(line);
            if (spawner != null && spawner.playedStageClear) o.WriteLine("STAGE WON");
            if (GameController.instance != null && GameController.instance.gameOver) o.WriteLine("GAME OVER");
            // The pause and game-over screens that are up, with their buttons; a sound button its group has dimmed is off.
            if (GameUI.instance != null)
                foreach (GameObject screen in GameUI.instance.pausedItems.Concat(GameUI.instance.gameOverItems))
                    if (screen.activeInHierarchy) o.WriteLine(screen.name + ": " + string.Join(", ", screen.GetComponentsInChildren<tk2dUIItem>().Select(b => b.name + (b.GetComponent<tk2dSprite>() != null && b.GetComponent<tk2dSprite>().color.r < 1 ? " off" : ""))));
            EverythingNiceBar en = EverythingNiceBar.instance;
            // The bar is listed only while it has charge, is ready or is attacking, so an empty
            // idle bar prints nothing.
            if (en != null && en.gameObject.activeInHierarchy && (en.CurrentEN > 0 || en.readyToActivate || en.ENAttackIsActive))
                o.WriteLine("everything nice bar " + en.CurrentEN + (en.readyToActivate ? "  ready" : "") + (en.ENAttackIsActive ? "  attacking" : ""));

            GameGrid grid = GameGrid.instance;
            // Without a grid neither the map nor the actor lines print, since the map and Cell
            // both need GameGrid.instance.
            if (grid == null) return;
            // codes gives each object a short map label: a heroine gets the first three letters of
            // her name, enemies get e1, e2… and collectibles get c1, c2…. Only active entries are
            // counted, in list order, so a label moves to another object once an earlier one
            // leaves.
            var codes = new Dictionary<GameObject, string>();
            if (GameController.instance != null && GameController.instance.ppGirls != null)
                foreach (PPGirl girl in GameController.instance.ppGirls)
                    if (girl != null) codes[girl.gameObject] = girl.characterName.ToString().Substring(0, 3);
            if (spawner != null)
            {
                int n = 0;
                foreach (GameObject enemy in spawner.enemies) if (enemy != null && enemy.activeInHierarchy) codes[enemy] = "e" + ++n;
                n = 0;
                foreach (GameObject item in spawner.collectibles) if (item != null && item.activeInHierarchy) codes[item] = "c" + ++n;
            }

            // In Action mode the actors move freely, so the map places each at the cell under it; in
            // Puzzle mode it shows what each cell holds.
            var atCell = new Dictionary<Point, string>();
            // Inactive objects are skipped, and when two actors stand over one cell only one code
            // survives in atCell.
            if (GameModeManager.instance.gameMode == GameMode.Action)
                foreach (var pair in codes)
                    if (pair.Key.activeInHierarchy) atCell[grid.grid.WorldToGridPosition(pair.Key.transform.position)] = pair.Value;
            // The camera cell is the world point at the viewport centre; with no main camera the
            // world origin is used.
            Vector3 view = Camera.main != null ? Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0)) : Vector3.zero;
            Point viewCell = grid.grid.WorldToGridPosition(view);
            // The loop mode is printed only when it is not Simple.
            o.WriteLine("grid " + grid.columns + "x" + grid.rows + (grid.loopMode != GameGridLoopMode.Simple ? " " + grid.loopMode : "") + "  camera on (" + viewCell.x + "," + viewCell.y + ")");
            // Columns are right-aligned four characters wide. Each row starts with its number
            // padded to three plus a space, so the header lines up with the cells.
            o.WriteLine("    " + string.Concat(Enumerable.Range(0, grid.columns).Select(c => c.ToString().PadLeft(4))));
            for (int row = 0; row < grid.rows; row++)
            {
                string cells = "";
                for (int column = 0; column < grid.columns; column++)
                {
                    GameGridTileData data = grid.GetDataAtGridPosition(new Point(column, row));
                    GameGridObject top = data != null ? data.topObject : null;
                    string code;
                    // In Puzzle mode a cell shows its top object's code, or the first two letters
                    // of the object's name when codes has no entry for it.
                    if (GameModeManager.instance.gameMode == GameMode.Action) code = atCell.TryGetValue(new Point(column, row), out string a) ? a : ".";
                    else code = top == null ? "." : codes.TryGetValue(top.gameObject, out string c) ? c : top.name.Substring(0, 2);
                    // An empty cell whose tile is tinted the grid's danger colour prints "!"; an
                    // occupied danger cell still shows its occupant.
                    if (data != null && data.tile != null && data.tile.color == grid.dangerTileColor && code == ".") code = "!";
                    cells += code.PadLeft(4);
                }
                o.WriteLine(row.ToString().PadLeft(3) + " " + cells);
            }

            // One line per heroine, including those off stage, marked when PPGirlSelector has her
            // selected.
            if (GameController.instance != null && GameController.instance.ppGirls != null)
                foreach (PPGirl girl in GameController.instance.ppGirls)
                    if (girl != null) o.WriteLine(Describe(girl, girl.characterName.ToString()) + (PPGirlSelector.CurrentlySelectedGirl == girl ? "  selected" : "") + (girl.gameObject.activeInHierarchy ? "" : "  off stage"));
            if (spawner == null) return;
            // Only enemies that got a code, that is active ones, are described, and their label
            // adds the enemy type.
            foreach (GameObject enemy in spawner.enemies)
                if (enemy != null && codes.ContainsKey(enemy)) o.WriteLine(Describe(enemy.GetComponent<Actor>(), codes[enemy] + " " + enemy.GetComponent<EnemyActor>().enemyType));
            // A fallen enemy has left the spawner's list but stays on the screen while its Death clip plays.
            foreach (EnemyActor fallen in UnityEngine.Object.FindObjectsOfType<EnemyActor>())
                if (!spawner.enemies.Contains(fallen.gameObject) && fallen.animationController.currentClip.name == "Death")
                    o.WriteLine(fallen.enemyType.ToString().PadRight(22) + Cell(fallen.gameObject).PadRight(9) + "dying");
            // Collectibles print their code, their name without "(Clone)" and their cell.
            foreach (GameObject item in spawner.collectibles)
                if (item != null && codes.ContainsKey(item)) o.WriteLine(codes[item] + " " + item.name.Replace("(Clone)", "") + " " + Cell(item));
            // Every fist in the scene is described like an actor, with its hand name and a
            // malfunction flag.
            foreach (MojoFist fist in UnityEngine.Object.FindObjectsOfType<MojoFist>())
                o.WriteLine(Describe(fist, "fist " + fist.HandName) + (fist.Malfunctioned ? "  malfunctioned" : ""));
            // A notch counts as lit when its sprite name is neither the grayed-out one nor empty.
            foreach (MojoHealthBar bar in UnityEngine.Object.FindObjectsOfType<MojoHealthBar>())
                o.WriteLine("boss health bar " + (bar.OnScreen ? "shown" : "hidden") + "  " + bar.notches.Count(n => n.CurrentSprite.name != bar.grayedOutSprite && n.CurrentSprite.name != "") + "/" + bar.notches.Count + " notches lit");
        }

        /// <summary>The tutorial's step, the professor's hand and the markers it has put on the stage.</summary>
        static void PrintTutorial(TextWriter o, Tutorial tutorial)
        {
            o.WriteLine("tutorial step " + tutorial.currentStep);
            ProfessorHand hand = GameUI.instance != null ? GameUI.instance.profHand : null;
            // The hand line appears only while GameUI has a hand and it is active; "(outro)" marks
            // the animator's Outro flag as set.
            if (hand != null && hand.gameObject.activeInHierarchy) o.WriteLine("professor hand " + hand.animator.currentState + (hand.animator.GetBool("Outro") ? " (outro)" : ""));
            // Marker positions go through Cell, which needs the grid, so without one only the step
            // and the hand print.
            if (GameGrid.instance == null) return;
            // Markers name the object they are parented to, without "(Clone)", and add their
            // animator state when the animator is active and the state is non-empty.
            foreach (ArrowPointer marker in UnityEngine.Object.FindObjectsOfType<ArrowPointer>())
                o.WriteLine("marker " + marker.name.Replace("(Clone)", "") + " " + Cell(marker.gameObject)
                    + (marker.transform.parent != null ? " over " + marker.transform.parent.name.Replace("(Clone)", "") : "")
                    + (marker.animator != null && marker.animator.gameObject.activeInHierarchy && marker.animator.currentState != "" ? "  " + marker.animator.currentState : ""));
            foreach (CheckMark check in UnityEngine.Object.FindObjectsOfType<CheckMark>())
                o.WriteLine("marker checkmark " + Cell(check.gameObject) + (check.transform.parent != null ? " over " + check.transform.parent.name.Replace("(Clone)", "") : "") + "  " + check.animator.currentState);
        }

        /// <summary>Whether its cell holds the object: one caught, held or broken has left the grid.</summary>
        public static bool OnGrid(GameGridObject g)
        {
            GameGridTileData data = g != null ? GameGrid.instance.GetDataAtGridPosition(g.gridPosition, true) : null;
            // An object whose gridPosition still names a cell but which is missing from that
            // cell's list counts as off the grid; null counts as off too.
            return data != null && data.gridObjects.Contains(g);
        }

        static string Cell(GameObject go)
        {
            // In Puzzle mode an object on the grid is at its cell; one off it (caught, held) where it is drawn.
            GameGridObject g = go.GetComponent<GameGridObject>();
            // Both branches give grid coordinates, printed as (x,y); in Action mode the drawn
            // position is always used.
            Point p = GameModeManager.instance.gameMode == GameMode.Puzzle && OnGrid(g) ? g.gridPosition : GameGrid.instance.grid.WorldToGridPosition(go.transform.position);
            return "(" + p.x + "," + p.y + ")";
        }

        static string Describe(Actor actor, string label)
        {
            // An object with no Actor component prints its label alone.
            if (actor == null) return label;
            // Puzzle mode reports the puzzle state's name; Action mode reports the
            // AIStateMachine's current behavior type, which is None before any behavior exists.
            string what = GameModeManager.instance.gameMode == GameMode.Puzzle ? actor.puzzleStateMachine.activeStateName : actor.stateMachine.CurrentBehaviorType.ToString();
            // The label pads to 22 characters and the cell to 9, the same widths as the
            // dying-enemy lines, so rows line up.
            string line = label.PadRight(22) + Cell(actor.gameObject).PadRight(9);
            if (actor.health != null) line += "health " + actor.health.CurrentHealth + "/" + actor.health.MaxHealth + "  ";
            line += what;
            MatchShield shield = actor.GetComponentInChildren<MatchShield>();
            // A MatchShield anywhere under the actor adds its own health.
            if (shield != null) line += "  shield " + shield.health.CurrentHealth + "/" + shield.health.MaxHealth;
            // Every StatusEffectType value the actor has is listed in enum order inside brackets;
            // nothing is added when it has none.
            var effects = Enum.GetValues(typeof(StatusEffectType)).Cast<StatusEffectType>().Where(actor.HasStatusEffect).ToList();
            if (effects.Count > 0) line += "  [" + string.Join(", ", effects) + "]";
            return line;
        }
    }
}

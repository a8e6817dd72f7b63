// The host's scenes: each builds a scene's root objects with their components and the serialized
// values the scene would hold; the game's own managers then create the rest from Resources/.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// Builds each scene the host knows from a name, in code. Build picks a builder from the table
    /// or, for a stage's name, the Game builder. Each builder makes its root objects inactive,
    /// fills their serialized fields (directly, or through Set for private ones), then turns the
    /// roots on last. Pointer.CellOnScreen forwards to CellOnScreen here, which reads the grid and
    /// Camera.main that BuildGame leaves behind.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The words of the script's last `scene` command (scene name, then its arguments).</summary>
        public static string[] Arguments = new string[0];

        /// <summary>
        /// Keys match exactly, with the default case-sensitive string comparer. A name not found
        /// here is then tried in Build as a stage's Spawner asset.
        /// </summary>
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>
        {
            { "Game", BuildGame },
            { "Title", BuildTitle },
            { "ChapterSelect", BuildChapterSelect },
            { "StickerScreen", BuildStickerScreen },
        };

        /// <summary>
        /// Nothing is torn down here: the chosen builder adds its objects to whatever already
        /// exists. That is why the Game, ChapterSelect and StickerScreen builders test
        /// ScreenOrientationManager.instance before making another manager.
        /// </summary>
        public static void Build(string name)
        {
            // The table is checked first, so a name in it wins even if a Spawner asset of the same
            // name exists under Resources/Spawns.
            if (builders.TryGetValue(name, out Action build)) build();
            // A stage's own scene (as a chapter button loads it) is the Game scene with that stage's Spawner asset.
            else if (Resources.Load<Spawner>("Spawns/" + name) != null)
            {
                // Example: Build("Stage_2-1") with a Spawns/Stage_2-1 asset rewrites Arguments to
                // {"scene", "Game", "Stage_2-1"}, so BuildGame reads the stage from index 2. Any
                // earlier fourth word is dropped, so SpawnerManager.stageID keeps whatever value
                // it already had.
                Arguments = new[] { "scene", "Game", name };
                BuildGame();
            }
            else UnityEngine.Debug.LogError("The host has no scene named '" + name + "'");
        }

        /// <summary>
        /// A new GameObject starts active, so it is switched off before it is parented. Its
        /// components then get no Awake until it is turned on.
        /// </summary>
        static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (!active) go.SetActive(false);
            // worldPositionStays false keeps the new object's zero local position, which puts it
            // at its parent's origin rather than the world's.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Sets a serialized field the script keeps private, as the scene file does.</summary>
        static void Set(object target, string field, object value)
        {
            // The search covers fields declared on the target's own type, public or not. If the
            // name is misspelt, GetField returns null and the SetValue call throws
            // NullReferenceException.
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// The child is created active, but it stays inactive in the hierarchy while any ancestor
        /// is off. A component added under an inactive root therefore waits for that root to be
        /// turned on.
        /// </summary>
        static T Child<T>(string name, Transform parent) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        /// <summary>The stage scene: managers, camera, HUD and the stage's spawner.</summary>
        static void BuildGame()
        {
            // With fewer than three words, as after a bare `scene Game`, the stage
            // Stage_1-2-Initial is loaded.
            string stage = Arguments.Length > 2 ? Arguments[2] : "Stage_1-2-Initial";
            // A fourth word names the stage being played, as the stage select sets it (e.g. ID_01_10 for the mech's boss stage).
            if (Arguments.Length > 3) SpawnerManager.stageID = (Stage)Enum.Parse(typeof(Stage), Arguments[3]);

            // Every root is built inactive and turned on once its values are set, in the scene's order,
            // so each script's Awake sees its serialized values, as it does when a scene loads.
            var roots = new List<GameObject>();
            // When the static instance is already set, no second manager is built and roots does
            // not include one.
            if (ScreenOrientationManager.instance == null)
            {
                GameObject orientation = Obj("ScreenOrientationManager", null, false);
                // The manager is first in roots, so its Awake runs before the GameController
                // object's when the roots are turned on in order.
                orientation.AddComponent<ScreenOrientationManager>().startingOrientation = DeviceOrientation.LandscapeLeft;
                roots.Add(orientation);
            }

            // All of these components share one object. A SendMessage to it, such as the pause
            // button's "OnClickPause", reaches every one of them.
            GameObject controller = Obj("GameController", null, false);
            GameSettings settings = controller.AddComponent<GameSettings>();
            // These GameSettings values stand in for the scene's serialized ones. They are set
            // while the object is still inactive, so GameSettings and its neighbours read them in
            // Awake.
            settings.tapToFloat_SwipeToDashMode = true;
            settings.tapOnEnemyToAttack = true;
            settings.allowAttackPosCorrection = true;
            settings.dashingDizzyTargetsEntersThrow = true;
            settings.superComboThresholdTier2 = 10;
            settings.superComboThresholdTier3 = 20;
            settings.bumpDelay = 0.1f;
            settings.otherBumpDelay = 0.2f;
            settings.maxBounces = 3;
            settings.bumpBeforeMatch = true;
            settings.beamCanDetonate = true;
            GameController gameController = controller.AddComponent<GameController>();
            controller.AddComponent<GameModeManager>();
            controller.AddComponent<Pause>();
            controller.AddComponent<MusicOrientationReactor>();
            controller.AddComponent<InputHelper>();
            controller.AddComponent<SwipeManager>().minSwipeDistance = 30;
            controller.AddComponent<Joystick>().deadZone = 20;
            controller.AddComponent<ActionSortManager>().frequency = 0.2f;
            PuzzleModeController puzzle = controller.AddComponent<PuzzleModeController>();
            puzzle.diagonalThrowingEnabled = true;
            puzzle.maxLoops = 1;
            puzzle.allowSwipe = true;
            puzzle.allowDottedLines = true;
            EnemyAIManager ai = controller.AddComponent<EnemyAIManager>();
            // These five fields are private on EnemyAIManager, so they go through Set. The public
            // fields below are assigned directly.
            Set(ai, "minSecondsToAttackGroups", 2f);
            Set(ai, "maxSecondsToAttackGroups", 4f);
            Set(ai, "minSecondsBetweenAttackers", 0.5f);
            Set(ai, "maxSecondsBetweenAttackers", 1.5f);
            Set(ai, "chanceForEnemiesToAttack", 1f);
            ai.numOfEnemiesToAttack_Puzzle = 2;
            ai.numOfEnemiesToAttack_Action = 2;
            ai.minNumberOfEnemiesForNextTurn_Action = 1;
            ai.maxNumberOfEnemiesPuzzleToAction = 6;
            ai.minFuseGroupSize = 3;
            ai.maxGiantFusedEnemies = 1;
            ai.allowPuzzleModeUpdate = true;

            // The camera holder, with the game camera and the camera that draws what stays below.
            GameObject holder = Obj("CameraHolder", null, false);
            // The game camera is a child of the holder, so moving the holder moves the view. It
            // sits 1000 units behind the origin and looks toward +z.
            GameObject cam = Obj("Main Camera", holder.transform);
            // The MainCamera tag makes Camera.main return this camera. CellOnScreen, and through
            // it Pointer's screen positions, rely on that; the HUD's camera is left untagged.
            cam.tag = "MainCamera";
            cam.transform.localPosition = new Vector3(0, 0, -1000);
            Camera mainCamera = cam.AddComponent<Camera>();
            // orthographicSize is half the view's height, so 512 shows 1024 world units from top
            // to bottom.
            mainCamera.orthographicSize = 512;
            // Draws every layer except UI. The buttons that Button puts on the UI layer are drawn
            // only by the HUD camera.
            mainCamera.cullingMask = ~(1 << LayerMask.NameToLayer("UI"));
            cam.AddComponent<tk2dCamera>();
            GameCamera gameCamera = cam.AddComponent<GameCamera>();
            gameCamera.holder = holder.transform;
            // AlwaysBelowCamera is a second tk2dCamera object under the holder, so it follows the
            // holder's moves along with the game camera.
            gameCamera.alwaysBelowCamera = Child<tk2dCamera>("AlwaysBelowCamera", holder.transform);
            GameObject overlay = Obj("BlackOverlay", cam.transform);
            // An alpha of 0 makes the black overlay fully transparent at the start.
            overlay.AddComponent<tk2dSprite>().color = new Color(0, 0, 0, 0);
            overlay.AddComponent<BlackOverlay>();
            SpeedLines speedLines = Child<SpeedLines>("SpeedLines", cam.transform);
            // The lines object starts inactive, so nothing under it shows until it is switched on.
            speedLines.lines = Obj("Lines", speedLines.transform, false);
            speedLines.fadeDuration = 0.2f;

            // The holder given to the controller is the same transform the game camera hangs from
            // and that GameCamera.holder names, so both move one transform.
            gameController.cameraHolder = holder;
            gameController.cameraExtentsMinMax = new Vector2(-400, 400);
            gameController.cameraExtentsVerticalMinMax = new Vector2(-300, 300);
            gameController.minZoom = 0.5f;
            gameController.maxZoom = 1.5f;

            // BuildGameUI only builds the HUD root, inactive, and returns it. It is stored here
            // and switched on with the other roots, after the controller and the camera holder.
            gameController.uiCamera = BuildGameUI(controller);

            // The stage: its grid, turns and spawner, with the stage's Spawner asset.
            GameObject spawnerRoot = Obj("SpawnerManager", null, false);
            // The grid, TurnController and SpawnerManager share this root, so they wake together
            // when it is turned on, last of the roots.
            GameGrid grid = spawnerRoot.AddComponent<GameGrid>();
            grid.tileColor1 = new Color(0.55f, 0.8f, 0.45f);
            grid.tileColor2 = new Color(0.5f, 0.75f, 0.4f);
            grid.dangerTileColor = new Color(1f, 0.4f, 0.4f);
            grid.moveToPositionDuration = 0.25f;
            spawnerRoot.AddComponent<TurnController>();
            SpawnerManager spawnerManager = spawnerRoot.AddComponent<SpawnerManager>();
            // Resources.Load looks under Resources/Spawns/<stage> and returns null when no such
            // asset exists.
            spawnerManager.spawner = Resources.Load<Spawner>("Spawns/" + stage);
            // A missing asset is only logged; building goes on with a null spawner.
            if (spawnerManager.spawner == null) UnityEngine.Debug.LogError("No Spawner asset at Spawns/" + stage);
            spawnerManager.arrivalDuration = 1f;
            spawnerManager.exitDuration = 1f;

            // Roots turn on in this order: orientation manager (if one was built), controller,
            // camera holder, HUD, stage. Each object's Awake runs as it is switched on, so an
            // Awake that reads an earlier root's state finds it set, but one that reads a later
            // root's does not.
            roots.AddRange(new[] { controller, holder, gameController.uiCamera, spawnerRoot });
            foreach (GameObject root in roots) root.SetActive(true);
            // Runs only after every root is active, since it reads GameGrid.instance and its grid
            // and calls AddToGrid on them.
            PlaceStageObjects(stage);
        }

        /// <summary>The objects a stage's scene holds on its grid, as prefab and cell; no spawn makes them.</summary>
        static readonly Dictionary<string, (string prefab, int column, int row)[]> stageObjects = new Dictionary<string, (string, int, int)[]>
        {
            { "Test_Objects_Wall", new[] { ("Prefabs/Tiles/ElectricBoxGroup", 1, 3), ("Prefabs/Tiles/SpikeTile", 3, 6) } },
        };

        /// <summary>Puts the stage's scene objects where they stand, each grid object on the cell it stands on.</summary>
        static void PlaceStageObjects(string stage)
        {
            // Only Test_Objects_Wall has an entry. Any other stage returns here and places
            // nothing.
            if (!stageObjects.TryGetValue(stage, out var placed)) return;
            foreach (var (prefab, column, row) in placed)
            {
                // Example: the spike tile for (3, 6) is created at GridToWorldPosition of cell (3,
                // 6). A wrong prefab path makes Resources.Load return null, and Instantiate then
                // throws.
                var obj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab), GameGrid.instance.grid.GridToWorldPosition(new Point(column, row)), Quaternion.identity);
                // Each GameGridObject in the new object, the root included, is added at the cell
                // under its own world position, not at (column, row). A group prefab's children
                // therefore each take the cell they stand on. Inactive children are skipped,
                // because GetComponentsInChildren is called without true.
                foreach (GameGridObject g in obj.GetComponentsInChildren<GameGridObject>())
                    GameGrid.instance.AddToGrid(g, GameGrid.instance.grid.WorldToGridPosition(g.transform.position));
            }
        }

        /// <summary>The HUD: the UI camera with the GameUI and the widgets it drives.</summary>
        static GameObject BuildGameUI(GameObject controller)
        {
            // The HUD root, which is also its camera. It is built inactive, and BuildGame turns it
            // on with the other roots.
            GameObject uiObj = Obj("GameUI", null, false);
            // The HUD's camera draws the UI layer, one world unit a pixel, in front of the game camera.
            uiObj.transform.position = new Vector3(0, 0, -1000);
            Camera uiCamera = uiObj.AddComponent<Camera>();
            // 384 is half the height, so the view is 768 world units tall. With a far clip plane
            // of 2000 from z -1000, it reaches z +1000.
            uiCamera.orthographicSize = 384;
            uiCamera.farClipPlane = 2000;
            // Depth 1 draws this camera after the game camera, whose depth is the default 0, so
            // the HUD lands on top.
            uiCamera.depth = 1;
            // Only the UI layer, the exact complement of the game camera's culling mask.
            uiCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
            uiObj.AddComponent<Colorful.Glitch>();
            uiObj.AddComponent<Colorful.AnalogTV>();
            uiObj.AddComponent<Colorful.TVVignette>();
            GameUI ui = uiObj.AddComponent<GameUI>();
            Transform t = uiObj.transform;
            // The tk2dCamera shares the object with GameUI, which holds it as cameraTk2d.
            ui.cameraTk2d = uiObj.AddComponent<tk2dCamera>();

            // Everything under InGame is shown and hidden as one, because this object is the
            // single item of both InGameItems and gameWonHideItems below.
            GameObject hud = Obj("InGame", t);
            ScoreCounter score = Child<ScoreCounter>("ScoreCounter", hud.transform);
            score.textMesh = score.gameObject.AddComponent<TextMeshPro>();
            score.textContainer = score.gameObject.AddComponent<TextContainer>();
            // One object serves as both GameUI's and ScoreCounter's pickleCounter. Its TextMeshPro
            // becomes the score's picklesTextMesh.
            ui.pickleCounter = score.pickleCounter = Obj("PickleCounter", hud.transform);
            score.picklesTextMesh = score.pickleCounter.AddComponent<TextMeshPro>();

            EverythingNiceBar enBar = Child<EverythingNiceBar>("EverythingNiceBar", hud.transform);
            enBar.enPointBonusPerEnemy = 100;
            // The bar's children are created active, but they wake only when the HUD root is
            // turned on.
            enBar.enFillSprite = Child<tk2dSlicedSprite>("Fill", enBar.transform);
            Child<Animator>("Animation", enBar.transform);
            enBar.fillParticleTrans = Obj("FillParticle", enBar.transform).transform;
            enBar.endOfBar = Obj("EndOfBar", enBar.transform).transform;
            ui.enBar = enBar;

            ui.progressBarHideGroup = Obj("ProgressBarGroup", hud.transform);
            ProgressBar progress = Child<ProgressBar>("ProgressBar", ui.progressBarHideGroup.transform);
            progress.movingIcon = Obj("MovingIcon", progress.transform).transform;
            progress.progressBarSprite = Child<tk2dSlicedSprite>("Bar", progress.transform);
            progress.progressBarSpriteFill = Child<tk2dSlicedSprite>("BarFill", progress.transform);
            progress.animator = progress.gameObject.AddComponent<Animator>();
            // The three heroine icons start inactive under the progress bar, and each carries a
            // TintCharacter.
            progress.blossomIcon = Obj("BlossomIcon", progress.transform, false).AddComponent<TintCharacter>().gameObject;
            progress.bubblesIcon = Obj("BubblesIcon", progress.transform, false).AddComponent<TintCharacter>().gameObject;
            progress.buttercupIcon = Obj("ButtercupIcon", progress.transform, false).AddComponent<TintCharacter>().gameObject;
            progress.targetWidthAction = 600;
            progress.targetWidthPuzzle = 400;

            ComboMeter combo = Child<ComboMeter>("ComboMeter", hud.transform);
            combo.meterObject = Obj("Meter", combo.transform);
            combo.comboText = combo.meterObject.AddComponent<TextMeshPro>();
            combo.particleAttractor = Child<ParticleAttractor>("ParticleAttractor", combo.transform);
            combo.particleAttractor.attractDuration = 0.6f;
            combo.comboDuration = 4;

            // The pause button, top left on the screen in either orientation, tells the controller's Pause.
            GameObject pauseButton = Button("PauseButton", hud.transform, new Vector3(-265, 340, 0), new Vector2(40, 40), controller, "OnClickPause").gameObject;
            // The button's sprite and backing belong to GameUI, but its click goes to the
            // controller object, where Pause and the GameController's other components receive
            // "OnClickPause".
            ui.pauseButtonSprite = pauseButton.AddComponent<tk2dSprite>();
            ui.pauseButtonBackingSprite = Child<tk2dSlicedSprite>("Backing", pauseButton.transform);

            GameObject abilities = Obj("SpecialAbilities", hud.transform);
            SpecialAbilityEquip equip = abilities.AddComponent<SpecialAbilityEquip>();
            // specialAbilityBtnProto is private, so it is set through Set with the prefab loaded
            // from Resources/Prefabs/GUI.
            Set(equip, "specialAbilityBtnProto", Resources.Load<GameObject>("Prefabs/GUI/SpecialAbilityButton"));
            // Each heroine's slots: her Action (spice) button bottom right in landscape, her Puzzle (sugar) button along the bottom in portrait.
            string[] girls = { "blossom", "bubbles", "buttercup" };
            for (int i = 0; i < girls.Length; i++)
            {
                // Reads the field blossomSlots, bubblesSlots or buttercupSlots; only non-public
                // instance fields are searched. It then makes a fresh instance of that field's
                // declared type, which Activator can do only for a type with a parameterless
                // constructor.
                object slots = Activator.CreateInstance(typeof(SpecialAbilityEquip).GetField(girls[i] + "Slots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType);
                Transform spice = Obj(girls[i] + "SpiceSlot", abilities.transform).transform, sugar = Obj(girls[i] + "SugarSlot", abilities.transform).transform;
                // Example: i = 1 puts the spice slot at (380, -320) and the sugar slot at (0,
                // -330). Spice slots step 90 apart to the right from x 290; sugar slots step 150
                // apart around zero.
                spice.localPosition = new Vector3(290 + 90 * i, -320, 0);
                sugar.localPosition = new Vector3(-150 + 150 * i, -330, 0);
                Set(slots, "spiceSlot", spice);
                Set(slots, "sugarSlot", sugar);
                // The slots instance is held as object, so the one filled with spiceSlot and
                // sugarSlot is the one stored. This holds even if its type is a struct, since
                // reflection writes into the boxed value.
                Set(equip, girls[i] + "Slots", slots);
            }

            ui.InGameItems = new[] { hud };
            ui.gameWonHideItems = new[] { hud };
            // An empty array rather than null.
            ui.TapToUpgradeTurnOff = new GameObject[0];
            // The paused and game-over screens start hidden. musicGroup and sfxGroup are made
            // children of the pause screen, so they show only with it.
            ui.pausedItems = new[] { Obj("PausedScreen", t, false) };
            ui.pausedStageText = ui.pausedItems[0].AddComponent<TextMeshPro>();
            ui.gameOverItems = new[] { Obj("GameOverScreen", t, false) };
            ui.musicGroup = Obj("MusicGroup", ui.pausedItems[0].transform);
            ui.sfxGroup = Obj("SfxGroup", ui.pausedItems[0].transform);
            // The pause screen's buttons and the game-over screen's send their GameUI messages; the sound buttons' sprites are what their groups dim.
            Button("ResumeButton", ui.pausedItems[0].transform, new Vector3(0, 100, 0), new Vector2(200, 80), uiObj, "OnClickResume");
            // Each of the two screens gets its own Retry and Exit buttons, at the same local
            // places, each sending its message to the GameUI object.
            foreach (GameObject screen in new[] { ui.pausedItems[0], ui.gameOverItems[0] })
            {
                Button("RetryButton", screen.transform, new Vector3(-120, -20, 0), new Vector2(200, 80), uiObj, "OnClickRetry");
                Button("ExitButton", screen.transform, new Vector3(120, -20, 0), new Vector2(200, 80), uiObj, "OnClickExit");
            }
            Button("MusicButton", ui.musicGroup.transform, new Vector3(-60, -140, 0), new Vector2(80, 80), uiObj, "OnClickMusic").gameObject.AddComponent<tk2dSprite>();
            Button("SfxButton", ui.sfxGroup.transform, new Vector3(60, -140, 0), new Vector2(80, 80), uiObj, "OnClickSfx").gameObject.AddComponent<tk2dSprite>();
            // These GameUI objects start inactive and empty; GameUI gets only the references to
            // them.
            ui.whiteOverlay = Obj("WhiteOverlay", t, false);
            ui.arrowGUIPointer = Obj("ArrowGUIPointer", t, false);
            ui.rotateDeviceAction = Obj("RotateDeviceAction", t, false);
            ui.rotateDevicePuzzle = Obj("RotateDevicePuzzle", t, false);
            ui.counterTap = Obj("CounterTap", t, false);
            ui.counterSwipe = Obj("CounterSwipe", t, false);
            ui.counterTapOrSwipe = Obj("CounterTapOrSwipe", t, false);
            ui.tutorialBanner = Obj("TutorialBanner", t, false);
            // The banner's button is a plain object, with none of the collider or tk2dUIItem that
            // Button adds.
            ui.tutorialBannerBtn = Obj("TutorialBannerButton", ui.tutorialBanner.transform);
            ui.tutorialBannerAnimator = ui.tutorialBanner.AddComponent<Animator>();
            ui.tutorialBannerText = Child<TextMeshPro>("Text", ui.tutorialBanner.transform);
            ui.cinemaBarsTop = Child<CinemaBars>("CinemaBarsTop", t);
            // The top and bottom bars mirror each other: y +500 hidden and +420 shown for the top,
            // -500 and -420 for the bottom.
            ui.cinemaBarsTop.hiddenLocalPosition = new Vector3(0, 500, 0);
            ui.cinemaBarsTop.shownLocalPosition = new Vector3(0, 420, 0);
            ui.cinemaBarsBottom = Child<CinemaBars>("CinemaBarsBottom", t);
            ui.cinemaBarsBottom.hiddenLocalPosition = new Vector3(0, -500, 0);
            ui.cinemaBarsBottom.shownLocalPosition = new Vector3(0, -420, 0);
            ui.profHand = Child<ProfessorHand>("ProfessorHand", t);
            ui.profHand.animator = ui.profHand.gameObject.AddComponent<Animator>();
            ui.profHand.trailRendererTrans = Obj("Trail", ui.profHand.transform).transform;
            ui.profHand.gameObject.AddComponent<tk2dCameraAnchor>();
            // The hand is switched off after its components are added. It stays inactive when the
            // HUD root is turned on, and its scripts wake only when something activates it.
            ui.profHand.gameObject.SetActive(false);
            ui.middleCenterAnchor = Child<tk2dCameraAnchor>("MiddleCenter", t);

            AchievementBanner banner = Child<AchievementBanner>("AchievementBanner", t);
            banner.achievementText = banner.gameObject.AddComponent<TextMeshPro>();
            banner.hiddenLocalPosition = new Vector3(0, 600, 0);
            banner.shownLocalPosition = new Vector3(0, 300, 0);
            banner.slideTime = 0.3f;
            banner.showTime = 2f;

            return uiObj;
        }

        /// <summary>The menus' tk2d camera: one world unit a pixel, looking at the origin from far enough in front.</summary>
        static GameObject UICamera()
        {
            // Returned inactive; each menu builder turns it on with its other roots. Because it
            // carries the MainCamera tag, Camera.main is this camera in the menus.
            GameObject cam = Obj("UICamera", null, false);
            cam.tag = "MainCamera";
            cam.transform.localPosition = new Vector3(0, 0, -1000);
            Camera camera = cam.AddComponent<Camera>();
            // The same 384 and 2000 as the HUD camera: 768 units tall, reaching z +1000 from z
            // -1000. Its culling mask is left at the default, so every layer is drawn.
            camera.orthographicSize = 384;
            camera.farClipPlane = 2000;
            cam.AddComponent<tk2dCamera>();
            return cam;
        }

        /// <summary>
        /// The same landscape-left manager that BuildGame makes inline, returned inactive for the
        /// caller to turn on.
        /// </summary>
        static GameObject OrientationManager()
        {
            GameObject orientation = Obj("ScreenOrientationManager", null, false);
            orientation.AddComponent<ScreenOrientationManager>().startingOrientation = DeviceOrientation.LandscapeLeft;
            return orientation;
        }

        /// <summary>A tk2d UI button: a box on the UI layer whose item sends its click by name to the target.</summary>
        static tk2dUIItem Button(string name, Transform parent, Vector3 position, Vector2 size, GameObject target, string onClick)
        {
            // The object is created active under its parent, so it wakes when that parent's root
            // does.
            GameObject go = Obj(name, parent);
            // Being on the UI layer keeps the button out of the game camera's mask and inside the
            // HUD camera's.
            go.layer = LayerMask.NameToLayer("UI");
            go.transform.localPosition = position;
            // The collider's size is in local units, x by y with a depth of 1, and its centre
            // stays at the object's origin.
            go.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 1);
            tk2dUIItem item = go.AddComponent<tk2dUIItem>();
            // The target may start as null; the title's play button does this before pointing the
            // target at itself.
            item.sendMessageTarget = target;
            item.SendMessageOnClickMethodName = onClick;
            return item;
        }

        /// <summary>The title screen: play (to the chapter select), episodes and more games behind the age gate.</summary>
        static void BuildTitle()
        {
            GameObject checker = Obj("EpisodesChecker", null, false);
            checker.AddComponent<EpisodesChecker>();
            GameObject cam = UICamera();
            GameObject title = Obj("TitleScreen", null, false);
            TitleScreenController controller = title.AddComponent<TitleScreenController>();
            // The play button targets itself: its "SwitchTo" message reaches its own
            // SwitchToScene, which holds ChapterSelect, a key in builders.
            tk2dUIItem play = Button("PlayButton", title.transform, new Vector3(0, -150, 0), new Vector2(240, 100), null, "SwitchTo");
            play.sendMessageTarget = play.gameObject;
            play.gameObject.AddComponent<SwitchToScene>().levelNameToSwitchTo = "ChapterSelect";
            // The episodes and more-games messages go to the title object, where
            // TitleScreenController receives them.
            controller.episodesButton = Button("EpisodesButton", title.transform, new Vector3(-350, -300, 0), new Vector2(200, 80), title, "OnClickEpisodes").gameObject;
            Button("MoreGamesButton", title.transform, new Vector3(350, -300, 0), new Vector2(200, 80), title, "OnClickMoreGames");
            controller.episodesScreen = Obj("EpisodesScreen", title.transform, false);
            controller.moreGamesScreen = Obj("MoreGamesScreen", title.transform, false);

            // The age gate, in front of the title: a sum to answer on a keypad of ten digits.
            GameObject gate = Obj("AgeGate", title.transform, false);
            // At z -100 the gate is 100 units nearer the camera at z -1000 than the title at z 0,
            // so it is drawn in front.
            gate.transform.localPosition = new Vector3(0, 0, -100);
            AgeGate ageGate = controller.ageGate = gate.AddComponent<AgeGate>();
            ageGate.headerText = Child<TextMeshPro>("Header", gate.transform);
            ageGate.questionText = Child<TextMeshPro>("Question", gate.transform);
            // The two lists are parallel: the answer at each index belongs to the question at that
            // index. Both must keep the same length and order.
            ageGate.questions = new List<string> { "6 x 7", "9 x 3", "8 x 8", "5 x 9" };
            ageGate.answers = new List<string> { "42", "27", "64", "45" };
            for (int digit = 0; digit <= 9; digit++)
            {
                // Keys 1 to 9 fill a 3 by 3 grid with 100-unit steps, and 0 sits alone below.
                // Example: digit 5 gives (5-1)%3 = 1 and (5-1)/3 = 1, so (0, 0); digit 7 gives
                // (-100, -100); digit 0 is at (0, -200), with Clear to its left at (-100, -200).
                Vector3 key = digit == 0 ? new Vector3(0, -200, 0) : new Vector3(-100 + 100 * ((digit - 1) % 3), 100 - 100 * ((digit - 1) / 3), 0);
                // Each key sends one of OnClickButton0 to OnClickButton9 to the gate object, where
                // AgeGate receives it.
                Button("Button" + digit, gate.transform, key, new Vector2(90, 90), gate, "OnClickButton" + digit);
            }
            Button("ClearButton", gate.transform, new Vector3(-100, -200, 0), new Vector2(90, 90), gate, "OnClickClear");
            Button("CloseButton", gate.transform, new Vector3(300, 250, 0), new Vector2(90, 90), gate, "OnClickClose");

            // Only these three roots are turned on here; no ScreenOrientationManager is made for
            // the title.
            foreach (GameObject root in new[] { checker, cam, title }) root.SetActive(true);
        }

        /// <summary>The chapter select: a button per chapter, each with a portrait and a landscape widget, that loads its first stage.</summary>
        static void BuildChapterSelect()
        {
            var roots = new List<GameObject>();
            // An existing manager is reused, as in BuildGame.
            if (ScreenOrientationManager.instance == null) roots.Add(OrientationManager());
            roots.Add(UICamera());
            GameObject screen = Obj("ChapterSelect", null, false);
            ChapterSelectController controller = screen.AddComponent<ChapterSelectController>();
            controller.buttonEnableInterval = 0.15f;
            controller.chapterButtons = new ChapterButton[4];
            for (int i = 0; i < controller.chapterButtons.Length; i++)
            {
                ChapterButton button = controller.chapterButtons[i] = Child<ChapterButton>("ChapterButton" + (i + 1), screen.transform);
                // The landscape row: x = -360 + 240·i gives -360, -120, 120 and 360.
                button.transform.localPosition = new Vector3(-360 + 240 * i, 0, 0);
                button.animator = button.gameObject.AddComponent<Animator>();
                // Example: the first button loads Stage_1-2-Initial and the third loads Stage_3-1.
                // These names are not in builders, so Build treats them as stage names, which
                // needs their Spawner assets.
                button.gameObject.AddComponent<SwitchToScene>().levelNameToSwitchTo = i == 0 ? "Stage_1-2-Initial" : "Stage_" + (i + 1) + "-1";
                // Landscape: a row of four; portrait: two rows of two.
                Vector3 portraitPlace = new Vector3(i % 2 == 0 ? -130 : 130, i < 2 ? 170 : -170, 0) - button.transform.localPosition;
                // portraitPlace is relative to the button, since the widget is its child. Example:
                // i = 1 sits at (-120, 0) and wants (130, 170), so the offset is (250, 170, 0).
                // The out arguments write straight into the button's fields.
                button.portraitBtnCollider = ChapterWidget(button, "Portrait", new Vector2(160, 240), portraitPlace, out button.portraitBGSprite, out button.portraitLockSprite, out button.portaitChapterName, out button.portaitChapterNumber, out button.portaitChapterStats);
                // The landscape widget's offset is zero, so it stays at the button's own place in
                // the row.
                button.landscapeBtnCollider = ChapterWidget(button, "Landscape", new Vector2(200, 300), Vector3.zero, out button.landscapeBGSprite, out button.landscapeLockSprite, out button.landscapeChapterName, out button.landscapeChapterNumber, out button.landscapeChapterStats);
            }
            roots.Add(screen);
            foreach (GameObject root in roots) root.SetActive(true);
        }

        /// <summary>One orientation's widget of a chapter button, at its place in that orientation and off screen in the other.</summary>
        static BoxCollider ChapterWidget(ChapterButton button, string orientation, Vector2 size, Vector3 place, out tk2dSprite bg, out tk2dSprite lockSprite, out TextMeshPro chapterName, out TextMeshPro number, out TextMeshPro stats)
        {
            // The widget sends "SwitchTo" to the button object, whose SwitchToScene holds the
            // chapter's stage. Both widgets of one button therefore load the same scene.
            tk2dUIItem item = Button(orientation, button.transform, Vector3.zero, size, button.gameObject, "SwitchTo");
            Transform t = item.transform;
            bg = item.gameObject.AddComponent<tk2dSprite>();
            lockSprite = Child<tk2dSprite>("Lock", t);
            chapterName = Child<TextMeshPro>("Name", t);
            number = Child<TextMeshPro>("Number", t);
            stats = Child<TextMeshPro>("Stats", t);
            TransformOrientationReactor reactor = item.gameObject.AddComponent<TransformOrientationReactor>();
            var shown = new TransformData { localPositionOffset = place };
            // An offset of 5000 upward moves the unused widget far off screen instead of switching
            // it off.
            var away = new TransformData { localPositionOffset = new Vector3(0, 5000, 0) };
            // Each widget is shown in both portrait orientations or both landscape ones, and sent
            // away in the other two. Both fields of a pair get the same TransformData.
            if (orientation == "Portrait") { reactor.landscapeLeft = reactor.landscapeRight = away; reactor.portrait = reactor.portraitUpsideDown = shown; }
            else { reactor.portrait = reactor.portraitUpsideDown = away; reactor.landscapeLeft = reactor.landscapeRight = shown; }
            // The returned collider is the one Button added; it is stored as the button's portrait
            // or landscape collider.
            return item.GetComponent<BoxCollider>();
        }

        /// <summary>
        /// The sticker screen: the present balloons, the upgrade screen's heroine buttons, and the sticker
        /// screen with its phone, stat bar, sticker scroller and info card, all laid out side by side.
        /// </summary>
        static void BuildStickerScreen()
        {
            var roots = new List<GameObject>();
            if (ScreenOrientationManager.instance == null) roots.Add(OrientationManager());
            // The camera is kept in a variable so StickerScreenManager can hold it as its camera
            // below.
            GameObject cam = UICamera();
            roots.Add(cam);
            GameObject screen = Obj("StickerScreen", null, false);
            Transform t = screen.transform;

            // Built first so the present balloons below can take it as their stickerInfo.
            StickerInfo info = Child<StickerInfo>("StickerInfo", t);
            info.anchorPortrait = Obj("InfoAnchorPortrait", t).transform;
            info.anchorLandscape = Obj("InfoAnchorLandscape", t).transform;
            info.stickerIcon = Child<tk2dSprite>("Icon", info.transform);
            info.stickerInfoBG = Child<tk2dSlicedSprite>("Background", info.transform);
            info.stickerName = Child<TextMeshPro>("Name", info.transform);
            info.stickerDesc = Child<TextMeshPro>("Description", info.transform);
            info.stickerSize = Child<TextMeshPro>("Size", info.transform);
            info.stickerMode = Child<TextMeshPro>("Mode", info.transform);
            info.stickerRestrictionHeads = Obj("Heads", info.transform);
            info.blossomHead = Obj("BlossomHead", info.stickerRestrictionHeads.transform);
            info.bubblesHead = Obj("BubblesHead", info.stickerRestrictionHeads.transform);
            info.buttercupHead = Obj("ButtercupHead", info.stickerRestrictionHeads.transform);

            PresentBalloons presents = Child<PresentBalloons>("PresentBalloons", t);
            presents.transform.localPosition = new Vector3(0, 220, 0);
            presents.stickerInfo = info;
            // Balloon also returns each balloon's mesh object through its out parameter, straight
            // into balloonMesh1 to balloonMesh3.
            presents.presentBalloon1 = Balloon(presents, 1, out presents.balloonMesh1);
            presents.presentBalloon2 = Balloon(presents, 2, out presents.balloonMesh2);
            presents.presentBalloon3 = Balloon(presents, 3, out presents.balloonMesh3);
            presents.chooseText = Obj("ChooseText", presents.transform);
            presents.newStickerText = Child<TextMeshPro>("NewStickerText", presents.transform).gameObject;
            presents.newStickerText.SetActive(false);
            presents.revealEffect = Obj("RevealEffect", presents.transform, false);
            presents.revealStickerSprite = Child<tk2dSprite>("RevealSticker", presents.revealEffect.transform);
            presents.revealStickerSprite.gameObject.AddComponent<MeshRenderer>();

            UpgradeScreenManager upgrade = Child<UpgradeScreenManager>("UpgradeScreen", t);
            upgrade.animator = upgrade.gameObject.AddComponent<Animator>();
            upgrade.tapToUpgradeTMP = Child<TextMeshPro>("TapToUpgrade", upgrade.transform);
            upgrade.tutorialButtons = new GameObject[0];
            // Three-slot arrays, filled index by index in the loop below, one slot per heroine.
            upgrade.ppGirlBtnColliders = new Collider[3];
            upgrade.ppGirlTapArrows = new GameObject[3];
            string[] girls = { "Blossom", "Bubbles", "Buttercup" };
            for (int i = 0; i < girls.Length; i++)
            {
                // The buttons stack at y 250, 150 and 50 on x -420. Each sends "OnClickBlossom",
                // "OnClickBubbles" or "OnClickButtercup" to the upgrade screen object.
                tk2dUIItem girl = Button(girls[i] + "Button", upgrade.transform, new Vector3(-420, 250 - 100 * i, 0), new Vector2(120, 80), upgrade.gameObject, "OnClick" + girls[i]);
                upgrade.ppGirlBtnColliders[i] = girl.GetComponent<Collider>();
                // Each tap arrow starts hidden under its heroine's button.
                upgrade.ppGirlTapArrows[i] = Obj("TapArrow", girl.transform, false);
            }

            StickerScroller scroller = Child<StickerScroller>("StickerScroller", t);
            scroller.finalPositionLandscape = new Vector3(-300, -280, 0);
            scroller.finalPositionPortrait = new Vector3(-250, -420, 0);
            scroller.scrollableArea = scroller.gameObject.AddComponent<tk2dUIScrollableArea>();
            scroller.stickerContainer = Obj("Stickers", scroller.transform);
            // z -10 puts the stickers 10 units in front of the scroller's background.
            scroller.stickerContainer.transform.localPosition = new Vector3(0, 0, -10);
            scroller.scrollerBG = Child<tk2dSlicedSprite>("Background", scroller.transform);
            scroller.scrollerBG.transform.localPosition = new Vector3(300, 0, 0);
            scroller.scrollerBG.dimensions = new Vector2(700, 120);
            scroller.scrollerBG.gameObject.layer = LayerMask.NameToLayer("UI");
            // The collider matches the background's 700 by 120 size. Centred on the background at
            // x 300, it covers scroller-local x -50 to 650 on the UI layer, and it is handed to
            // the scroller as pickupBlocker.
            BoxCollider blocker = scroller.scrollerBG.gameObject.AddComponent<BoxCollider>();
            blocker.size = new Vector3(700, 120, 1);
            scroller.pickupBlocker = blocker;
            scroller.stickerPrefab = Resources.Load<GameObject>("Prefabs/GUI/Sticker");
            scroller.stickerSpacing = 90;
            scroller.darkenedColor = new Color(0.4f, 0.4f, 0.4f);

            StickerScreenManager manager = Child<StickerScreenManager>("StickerScreenManager", t);
            manager.camera = cam;
            manager.stickerScroller = scroller;
            manager.phoneGroupParentLandscape = Obj("PhoneParentLandscape", t).transform;
            manager.phoneGroupParentLandscape.localPosition = new Vector3(250, 0, 0);
            manager.phoneGroupParentPortrait = Obj("PhoneParentPortrait", t).transform;
            manager.phoneGroupParentPortrait.localPosition = new Vector3(0, 150, 0);
            // The phone group starts under the landscape parent at (250, 0). The portrait parent
            // at (0, 150) is the other place the manager holds for it.
            manager.phoneGroup = Obj("PhoneGroup", manager.phoneGroupParentLandscape);
            BoxCollider phone = Obj("Phone", manager.phoneGroup.transform).AddComponent<BoxCollider>();
            // This collider goes on the built-in Water layer, unlike the UI-layer buttons.
            phone.gameObject.layer = LayerMask.NameToLayer("Water");
            phone.size = new Vector3(200, 273, 10);
            // A centre of y 11.5 with a height of 273 spans local y -125 to 148.
            phone.center = new Vector3(0, 11.5f, 0);
            manager.phoneBlossom = Obj("PhoneBlossom", manager.phoneGroup.transform);
            manager.phoneBubbles = Obj("PhoneBubbles", manager.phoneGroup.transform);
            manager.phoneButtercup = Obj("PhoneButtercup", manager.phoneGroup.transform);
            manager.spaceOpenTMP = Child<TextMeshPro>("SpaceOpen", manager.phoneGroup.transform);
            manager.spaceOpenColors = new[] { new Color(1f, 0.4f, 0.7f), new Color(0.4f, 0.7f, 1f), new Color(0.5f, 0.9f, 0.4f) };

            // Built and assigned to manager.statBar in one statement.
            StatBar bar = manager.statBar = Child<StatBar>("StatBar", t);
            bar.transform.localPosition = new Vector3(250, 330, 0);
            bar.heartCount = Child<TextMeshPro>("Hearts", bar.transform);
            bar.powCount = Child<TextMeshPro>("Pow", bar.transform);
            bar.powFill = Obj("PowFill", bar.transform, false);
            bar.spiceAbilitySprite = Child<tk2dSprite>("SpiceAbility", bar.transform);
            // The ability buttons are the sprite objects themselves, with no collider or
            // tk2dUIItem added.
            bar.spiceAbilityButton = bar.spiceAbilitySprite.gameObject;
            bar.spiceRechargeFill1 = Obj("SpiceRecharge1", bar.transform);
            bar.spiceRechargeFill2 = Obj("SpiceRecharge2", bar.transform);
            bar.sugarAbilitySprite = Child<tk2dSprite>("SugarAbility", bar.transform);
            bar.sugarAbilityButton = bar.sugarAbilitySprite.gameObject;
            bar.sugarRechargeFill1 = Obj("SugarRecharge1", bar.transform);
            bar.sugarRechargeFill2 = Obj("SugarRecharge2", bar.transform);
            bar.skillzIcon1 = Child<tk2dSprite>("SkillzIcon1", bar.transform);
            bar.skillzIcon2 = Child<tk2dSprite>("SkillzIcon2", bar.transform);
            // Each heroine's stat group starts hidden under the bar.
            manager.statBarBlossom = Obj("StatBarBlossom", bar.transform, false);
            manager.statBarBubbles = Obj("StatBarBubbles", bar.transform, false);
            manager.statBarButtercup = Obj("StatBarButtercup", bar.transform, false);
            manager.statBarBGItemsPortrait = Obj("BackgroundPortrait", bar.transform);
            manager.statBarBGItemsLandscape = Obj("BackgroundLandscape", bar.transform);

            // The message is a button at z -400, in front of the screen, that sends
            // "ClickedOnMessage" to the manager. It is hidden after its text child is added.
            manager.messageTextGroup = Button("Message", t, new Vector3(250, 0, -400), new Vector2(400, 200), manager.gameObject, "ClickedOnMessage").gameObject;
            manager.messageText = Child<TextMeshPro>("Text", manager.messageTextGroup.transform);
            manager.messageTextGroup.SetActive(false);
            // The back button sends "OnClickBack" to the upgrade screen object, not to
            // StickerScreenManager.
            manager.backButton = Button("BackButton", t, new Vector3(-450, 340, 0), new Vector2(80, 50), upgrade.gameObject, "OnClickBack").gameObject;
            manager.nextGirlButton = Button("NextGirlButton", t, new Vector3(450, -200, 0), new Vector2(100, 80), manager.gameObject, "ClickedOnNextGirl").gameObject;
            manager.anchorLowerCenter = Obj("AnchorLowerCenter", t).transform;
            manager.anchorUpperCenter = Obj("AnchorUpperCenter", t).transform;
            manager.anchorUpperRight = Obj("AnchorUpperRight", t).transform;
            manager.anchorUpperLeft = Obj("AnchorUpperLeft", t).transform;

            Mayor mayor = Child<Mayor>("Mayor", t);
            mayor.mayorAnimator = mayor.gameObject.AddComponent<AEControllerTk2d>();

            roots.Add(screen);
            // Turned on in order: orientation manager (if one was built), camera, then the screen.
            foreach (GameObject root in roots) root.SetActive(true);
        }

        /// <summary>A present balloon: a button that tells the present it was picked, with its balloon mesh.</summary>
        static Animator Balloon(PresentBalloons presents, int n, out GameObject mesh)
        {
            // x = 150·(n-2) puts balloon 1 at -150, balloon 2 at 0 and balloon 3 at 150. Each
            // sends "presentBalloon1Clicked", "presentBalloon2Clicked" or "presentBalloon3Clicked"
            // to the PresentBalloons object.
            tk2dUIItem balloon = Button("PresentBalloon" + n, presents.transform, new Vector3(150 * (n - 2), 0, 0), new Vector2(100, 150), presents.gameObject, "presentBalloon" + n + "Clicked");
            mesh = Obj("Balloon", balloon.transform);
            // The Animator added to the button is what is returned and stored as presentBalloon1
            // to presentBalloon3.
            return balloon.gameObject.AddComponent<Animator>();
        }

        /// <summary>Where the grid's cell (column, row) is drawn on the screen; a fraction reaches between cell centres.</summary>
        public static Vector2 CellOnScreen(float column, float row)
        {
            // Works only once the Game scene is built, since both GameGrid.instance and
            // Camera.main must be set.
            Grid2D grid = GameGrid.instance.grid;
            // Takes cell (0, 0)'s world position, then adds column tile widths to the right and
            // row tile heights downward, so rows grow toward -y. Example: (2.5, 1) lands
            // 2.5·tileWidth right of cell (0, 0) and 1·tileHeight below it.
            Vector3 world = grid.GridToWorldPosition(new Point(0, 0)) + new Vector3(column * grid.tileWidth, -row * grid.tileHeight, 0);
            // WorldToScreenPoint gives pixels from the screen's bottom-left corner, with depth in
            // z. Returning it as a Vector2 drops the z, and Pointer feeds the result into the
            // mouse position and touches.
            return Camera.main.WorldToScreenPoint(world);
        }
    }
}

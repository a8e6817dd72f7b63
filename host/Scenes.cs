// The host's scenes: each builds a scene's root objects with their components and the serialized
// values the scene would hold; the game's own managers then create the rest from Resources/.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GameHost
{
    public static class Scenes
    {
        /// <summary>The words of the script's last `scene` command (scene name, then its arguments).</summary>
        public static string[] Arguments = new string[0];

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>
        {
            { "Game", BuildGame },
        };

        public static void Build(string name)
        {
            if (builders.TryGetValue(name, out Action build)) build();
            else UnityEngine.Debug.LogError("The host has no scene named '" + name + "'");
        }

        static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (!active) go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Sets a serialized field the script keeps private, as the scene file does.</summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        static T Child<T>(string name, Transform parent) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        /// <summary>The stage scene: managers, camera, HUD and the stage's spawner.</summary>
        static void BuildGame()
        {
            string stage = Arguments.Length > 2 ? Arguments[2] : "Stage_1-2-Initial";

            // Every root is built inactive and turned on once its values are set, in the scene's order,
            // so each script's Awake sees its serialized values, as it does when a scene loads.
            var roots = new List<GameObject>();
            if (ScreenOrientationManager.instance == null)
            {
                GameObject orientation = Obj("ScreenOrientationManager", null, false);
                orientation.AddComponent<ScreenOrientationManager>().startingOrientation = DeviceOrientation.LandscapeLeft;
                roots.Add(orientation);
            }

            GameObject controller = Obj("GameController", null, false);
            GameSettings settings = controller.AddComponent<GameSettings>();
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
            GameObject cam = Obj("Main Camera", holder.transform);
            cam.tag = "MainCamera";
            cam.transform.localPosition = new Vector3(0, 0, -1000);
            cam.AddComponent<Camera>().orthographicSize = 512;
            cam.AddComponent<tk2dCamera>();
            GameCamera gameCamera = cam.AddComponent<GameCamera>();
            gameCamera.holder = holder.transform;
            gameCamera.alwaysBelowCamera = Child<tk2dCamera>("AlwaysBelowCamera", holder.transform);
            GameObject overlay = Obj("BlackOverlay", cam.transform);
            overlay.AddComponent<tk2dSprite>().color = new Color(0, 0, 0, 0);
            overlay.AddComponent<BlackOverlay>();
            SpeedLines speedLines = Child<SpeedLines>("SpeedLines", cam.transform);
            speedLines.lines = Obj("Lines", speedLines.transform, false);
            speedLines.fadeDuration = 0.2f;

            gameController.cameraHolder = holder;
            gameController.cameraExtentsMinMax = new Vector2(-400, 400);
            gameController.cameraExtentsVerticalMinMax = new Vector2(-300, 300);
            gameController.minZoom = 0.5f;
            gameController.maxZoom = 1.5f;

            gameController.uiCamera = BuildGameUI();

            // The stage: its grid, turns and spawner, with the stage's Spawner asset.
            GameObject spawnerRoot = Obj("SpawnerManager", null, false);
            GameGrid grid = spawnerRoot.AddComponent<GameGrid>();
            grid.tileColor1 = new Color(0.55f, 0.8f, 0.45f);
            grid.tileColor2 = new Color(0.5f, 0.75f, 0.4f);
            grid.dangerTileColor = new Color(1f, 0.4f, 0.4f);
            grid.moveToPositionDuration = 0.25f;
            spawnerRoot.AddComponent<TurnController>();
            SpawnerManager spawnerManager = spawnerRoot.AddComponent<SpawnerManager>();
            spawnerManager.spawner = Resources.Load<Spawner>("Spawns/" + stage);
            if (spawnerManager.spawner == null) UnityEngine.Debug.LogError("No Spawner asset at Spawns/" + stage);
            spawnerManager.arrivalDuration = 1f;
            spawnerManager.exitDuration = 1f;

            roots.AddRange(new[] { controller, holder, gameController.uiCamera, spawnerRoot });
            foreach (GameObject root in roots) root.SetActive(true);
        }

        /// <summary>The HUD: the UI camera with the GameUI and the widgets it drives.</summary>
        static GameObject BuildGameUI()
        {
            GameObject uiObj = Obj("GameUI", null, false);
            uiObj.AddComponent<Camera>();
            uiObj.AddComponent<Colorful.Glitch>();
            GameUI ui = uiObj.AddComponent<GameUI>();
            Transform t = uiObj.transform;
            ui.cameraTk2d = uiObj.AddComponent<tk2dCamera>();

            GameObject hud = Obj("InGame", t);
            ScoreCounter score = Child<ScoreCounter>("ScoreCounter", hud.transform);
            score.textMesh = score.gameObject.AddComponent<TextMeshPro>();
            score.textContainer = score.gameObject.AddComponent<TextContainer>();
            ui.pickleCounter = score.pickleCounter = Obj("PickleCounter", hud.transform);
            score.picklesTextMesh = score.pickleCounter.AddComponent<TextMeshPro>();

            EverythingNiceBar enBar = Child<EverythingNiceBar>("EverythingNiceBar", hud.transform);
            enBar.enPointBonusPerEnemy = 100;
            enBar.enFillSprite = Child<tk2dSlicedSprite>("Fill", enBar.transform);
            enBar.fillParticleTrans = Obj("FillParticle", enBar.transform).transform;
            enBar.endOfBar = Obj("EndOfBar", enBar.transform).transform;
            ui.enBar = enBar;

            ui.progressBarHideGroup = Obj("ProgressBarGroup", hud.transform);
            ProgressBar progress = Child<ProgressBar>("ProgressBar", ui.progressBarHideGroup.transform);
            progress.movingIcon = Obj("MovingIcon", progress.transform).transform;
            progress.progressBarSprite = Child<tk2dSlicedSprite>("Bar", progress.transform);
            progress.progressBarSpriteFill = Child<tk2dSlicedSprite>("BarFill", progress.transform);
            progress.animator = progress.gameObject.AddComponent<Animator>();
            progress.blossomIcon = Child<TintCharacter>("BlossomIcon", progress.transform).gameObject;
            progress.bubblesIcon = Child<TintCharacter>("BubblesIcon", progress.transform).gameObject;
            progress.buttercupIcon = Child<TintCharacter>("ButtercupIcon", progress.transform).gameObject;
            progress.targetWidthAction = 600;
            progress.targetWidthPuzzle = 400;

            ComboMeter combo = Child<ComboMeter>("ComboMeter", hud.transform);
            combo.meterObject = Obj("Meter", combo.transform);
            combo.comboText = combo.meterObject.AddComponent<TextMeshPro>();
            combo.particleAttractor = Child<ParticleAttractor>("ParticleAttractor", combo.transform);
            combo.particleAttractor.attractDuration = 0.6f;
            combo.comboDuration = 4;

            GameObject pauseButton = Obj("PauseButton", hud.transform);
            ui.pauseButtonSprite = pauseButton.AddComponent<tk2dSprite>();
            ui.pauseButtonBackingSprite = Child<tk2dSlicedSprite>("Backing", pauseButton.transform);

            GameObject abilities = Obj("SpecialAbilities", hud.transform);
            abilities.AddComponent<SpecialAbilityEquip>();

            ui.InGameItems = new[] { hud };
            ui.gameWonHideItems = new[] { hud };
            ui.TapToUpgradeTurnOff = new GameObject[0];
            ui.pausedItems = new[] { Obj("PausedScreen", t, false) };
            ui.pausedStageText = ui.pausedItems[0].AddComponent<TextMeshPro>();
            ui.gameOverItems = new[] { Obj("GameOverScreen", t, false) };
            ui.musicGroup = Obj("MusicGroup", ui.pausedItems[0].transform);
            ui.sfxGroup = Obj("SfxGroup", ui.pausedItems[0].transform);
            ui.whiteOverlay = Obj("WhiteOverlay", t, false);
            ui.arrowGUIPointer = Obj("ArrowGUIPointer", t, false);
            ui.rotateDeviceAction = Obj("RotateDeviceAction", t, false);
            ui.rotateDevicePuzzle = Obj("RotateDevicePuzzle", t, false);
            ui.counterTap = Obj("CounterTap", t, false);
            ui.counterSwipe = Obj("CounterSwipe", t, false);
            ui.counterTapOrSwipe = Obj("CounterTapOrSwipe", t, false);
            ui.tutorialBanner = Obj("TutorialBanner", t, false);
            ui.tutorialBannerBtn = Obj("TutorialBannerButton", ui.tutorialBanner.transform);
            ui.tutorialBannerAnimator = ui.tutorialBanner.AddComponent<Animator>();
            ui.tutorialBannerText = Child<TextMeshPro>("Text", ui.tutorialBanner.transform);
            ui.cinemaBarsTop = Child<CinemaBars>("CinemaBarsTop", t);
            ui.cinemaBarsTop.hiddenLocalPosition = new Vector3(0, 500, 0);
            ui.cinemaBarsTop.shownLocalPosition = new Vector3(0, 420, 0);
            ui.cinemaBarsBottom = Child<CinemaBars>("CinemaBarsBottom", t);
            ui.cinemaBarsBottom.hiddenLocalPosition = new Vector3(0, -500, 0);
            ui.cinemaBarsBottom.shownLocalPosition = new Vector3(0, -420, 0);
            ui.profHand = Child<ProfessorHand>("ProfessorHand", t);
            ui.profHand.animator = ui.profHand.gameObject.AddComponent<Animator>();
            ui.profHand.trailRendererTrans = Obj("Trail", ui.profHand.transform).transform;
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

        /// <summary>Where the grid's cell (column, row) is drawn on the screen.</summary>
        public static Vector2 CellOnScreen(float column, float row)
        {
            Vector3 world = GameGrid.instance.grid.GridToWorldPosition(new Vector2(column, row));
            return Camera.main.WorldToScreenPoint(world);
        }
    }
}

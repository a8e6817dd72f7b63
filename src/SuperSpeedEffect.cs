/*
 * Runs a timed speed-up for one girl character, in two stages. InitStatusEffect only prepares: it
 * tints and hides the turn counter, disables the actor's AERareAnimation children, attaches a
 * pooled spin effect and records the controller's move speed and animation time scale. The effect
 * proper starts when EnteredMatrixAttack is called: it slows global time, greys the other girls,
 * moves actors, collectibles and tiles onto the "Effects" sorting layer and subscribes
 * OnPlayerTurnCounter to player turns. When the counter reaches zero a tiered bonus is shown and
 * FinishEffect restores tiles and the overlay, while OnRemoved puts back speed, time scale, locks
 * and the turn subscription. A game mode change before EnteredMatrixAttack swaps this effect for a
 * SuperComboAttack status instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class SuperSpeedEffect : StatusEffect
{
    /// <summary>
    /// Turn counter shown to the player; InitStatusEffect sets its alpha to 0 and
    /// EnteredMatrixAttack fades it in.
    /// </summary>
    public TMPro.TextMeshPro textMesh;
    /// <summary>
    /// Captured in InitStatusEffect before any change so OnRemoved can write the controller's speed
    /// back.
    /// </summary>
    private float originalMoveSpeed;
    private float originalTimeScale;
    /// <summary>
    /// Filled once in InitStatusEffect; OnRemoved re-enables this same set, so Init must have run
    /// before removal.
    /// </summary>
    private AERareAnimation[] rareAnims;


    /// <summary>
    /// Number of player turns the effect lasts; with the DoubleTrouble perk, EnteredMatrixAttack
    /// adds the girl's extra moves to this field itself.
    /// </summary>
    public int effectDurationTurns = 3;
    /// <summary>
    /// Written to the girl's PPGirlController.moveSpeed while active; the recorded original
    /// replaces it in OnRemoved.
    /// </summary>
    public float moveSpeed = 3000;
    public float animationTimeScale = 1.2f;
    public float overlayAlpha = 0.4f;
    public float overlayFadeInDuration = 1.77f;
    /// <summary>
    /// Duration of the BlackOverlay fade back to 0 in FinishEffect.
    /// </summary>
    public float overlayFadeOutDuration = 0.6f;
    /// <summary>
    /// Remaining turns; starts at effectDurationTurns, drops by one per player turn and is clamped
    /// at 0.
    /// </summary>
    private int effectTurnCounter;
    /// <summary>
    /// Pooled background parented to the game camera; FinishEffect fades it out and resets its
    /// rotation and size factors.
    /// </summary>
    public GameObject actionBackground { get; set; }
    /// <summary>
    /// False from InitStatusEffect until EnteredMatrixAttack; HandleGameModeChanged uses it to
    /// choose between switching to a SuperComboAttack status and finishing normally.
    /// </summary>
    public bool effectOfficallyActive { get; set; }

    /// <summary>
    /// Pooled spin visual parented to the actor; BlinkEffect runs only while it is active, and
    /// OnRemoved returns it to the pool.
    /// </summary>
    private GameObject spinEffect;
    private Renderer spinEffectRenderer;

    //cache
    private SuperComboAttackData superComboData;

    /// <summary>
    /// Sets up visuals and records the values to restore, but does not change speed or time; those
    /// wait for EnteredMatrixAttack.
    /// </summary>
    public override void InitStatusEffect(Actor actor)
    {
        this.actor = actor;

        superComboData = Resources.Load("Data/SuperComboAttackData") as SuperComboAttackData;

        // Resets this object's transform relative to its parent.
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;

        //get this person's color
        Color32 timerColor = Color.white;
        PPGirl ppGirl = (PPGirl)actor;
        if (ppGirl != null)
        {
            // Characters not listed keep the white default outline colour.
            switch (ppGirl.characterName)
            {
                case CharacterName.Blossom:
                    timerColor = new Color32(230, 96, 69, 255);
                    break;
                case CharacterName.Buttercup:
                    timerColor = new Color32(69, 179, 49, 255);
                    break;
                case CharacterName.Bubbles:
                    timerColor = new Color32(69, 133, 230, 255);
                    break;
            }
        }

        textMesh.outlineColor = timerColor;

        // Counter text starts fully transparent and is faded to alpha 1 over 0.2 s when the effect
        // becomes active.
        Color mat = textMesh.color;
        mat.a = 0;
        textMesh.color = mat;

        rareAnims = actor.GetComponentsInChildren<AERareAnimation>();
        foreach (AERareAnimation anim in rareAnims)
        {
            anim.enabled = false;
        }

        effectOfficallyActive = false;

        // Spin effect is parented to the actor with zeroed local position, rotation and scale, so
        // it follows the actor.
        spinEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/SuperComboAtkSpinEffect", Vector3.zero, true);
        spinEffect.name = spinEffect.name + "_SUGAR";
        spinEffect.transform.parent = actor.transform;
        spinEffect.transform.localPosition = Vector3.zero;
        spinEffect.transform.localRotation = Quaternion.Euler(Vector3.zero);
        spinEffect.transform.localScale = Vector3.one;
        // Renderer that BlinkEffect toggles on and off.
        spinEffectRenderer = spinEffect.transform.GetComponentInChildren<SkinnedMeshRenderer>();

        // The ring is placed at the actor's world position without a parent and is not stored in a
        // field.
        GameObject ring = ObjectPool.GetObjectFromResource("Prefabs/FX/Combo_CircleRing_Trigger2", Vector3.zero, true);
        ring.transform.position = actor.transform.position;

        // Both originals are read before EnteredMatrixAttack changes them, so OnRemoved can
        // restore the pre-effect values.
        originalTimeScale = actor.animationController.timeScale;
        PPGirlController controller = actor.GetComponent<PPGirlController>();
        originalMoveSpeed = controller.moveSpeed;
    }

    /// <summary>
    /// Re-enables puzzle looping even when the object is destroyed instead of going through
    /// OnRemoved.
    /// </summary>
    void OnDestroy()
    {
        base.OnDestroy();
        PuzzleModeController.allowLooping = true;
    }

    /// <summary>
    /// Does nothing if this object is already gone or inactive.
    /// </summary>
    protected override void HandleGameModeChanged(GameMode gameMode)
    {
        if (gameObject == null || gameObject.activeInHierarchy == false)
            return;

        //if using matrix attack that waits for frenzy end, let it transfer into matrix attack
        if (!effectOfficallyActive)
        {
            // Before activation the effect is replaced: this one is removed and the same girl gets
            // a SuperComboAttack status.
            RemoveThisEffect();
            PPGirl ppGirl = (PPGirl)actor;

            ppGirl.AddStatusEffect(StatusEffectType.SuperComboAttack);
            return;
        }

        FinishEffect();
    }

    /// <summary>
    /// Starts the effect proper. Order matters: the duration is final before it sets the counter
    /// and the player's extra turns, and the turn subscription made here is undone only in
    /// OnRemoved.
    /// </summary>
    public void EnteredMatrixAttack()
    {
        PPGirl ppGirl = (PPGirl)actor;
        if(ppGirl.HasPerk(PerkType.DoubleTrouble))
        {
            ppGirl.extraMovesObj.SetActive(false);
            // Negative extra moves are clamped to 0. For example, 3 base turns with 2 extra moves
            // gives a counter of 5 and 5 extra player turns.
            effectDurationTurns += Mathf.Max(0, ppGirl.extraMoves);
        }
        
        effectOfficallyActive = true;
        effectTurnCounter = effectDurationTurns;
        textMesh.text = effectTurnCounter.ToString();

        // Tiles go to the Default layer while active; FinishEffect moves them to AlwaysBelow.
        GameGrid.instance.ChangeTilesToLayer(LayerMask.NameToLayer("Default"));

        // Every girl but this one is tinted grey; OnRemoved sets them back to white.
        for (int i = 0; i < GameController.instance.ppGirls.Length; i++)
        {
            PPGirl girl = GameController.instance.ppGirls[i];
            if (girl != ppGirl)
                girl.animationController.animator.SetColor(Color.grey);
        }

        StartCoroutine(SetUpSpawningEnemies());

        // Global time slows to a third. FinishEffect and OnRemoved set it to 1.0, not to any
        // earlier value.
        Time.timeScale = 0.33f;
        // Puzzle looping stays off until OnRemoved or OnDestroy turns it back on.
        PuzzleModeController.allowLooping = false;
        PuzzleModeController.instance.AddExtraTurnsToPlayer(effectDurationTurns);

        // Each player turn now runs OnPlayerTurnCounter; OnRemoved unsubscribes it.
        TurnController.instance.onPlayerTurn += OnPlayerTurnCounter;
        // Camera shake uses unscaled time, so it is not slowed by the 0.33 time scale.
        CameraShake.instance.UseUnscaledTime = true;
        PPGirlSelector.SetSelectorLocked(true);

        //lock orientation for pro stages
        if (MojoMechActor.Instance == null && (SpawnerManager.stageID >= Stage.ID_01_01 || SpawnerManager.stageID == Stage.None))
        {
            ScreenOrientationManager.instance.lockOrientation = true;
        }

        //PPGirl characters
        actor.animationController.timeScale = animationTimeScale;

        PPGirlController controller = actor.GetComponent<PPGirlController>();

        // The girl's move speed is raised to moveSpeed; the original recorded in InitStatusEffect
        // replaces it in OnRemoved.
        controller.moveSpeed = moveSpeed;
        DOTween.ToAlpha(() => textMesh.color, x => textMesh.color = x, 1.0f, 0.2f).SetEase(Ease.Linear);

        // Black overlay fades to alpha 0.27 over 0.2 s; FinishEffect fades it back to 0.
        BlackOverlay.instance.Fade(0.27f, 0.2f, Ease.Linear);
        // Background sits 5 units in front of the camera, rotated 90 degrees about Z, and is
        // mirrored to the actor's facing direction.
        actionBackground = ObjectPool.GetObjectFromResource("Prefabs/FX/Action_Matrix_BG", Vector3.zero, true);
        actionBackground.transform.parent = GameCamera.instance.transform;
        actionBackground.transform.localPosition = new Vector3(0, 0, 5);
        actionBackground.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
        ResizeToScreen resize = actionBackground.GetComponent<ResizeToScreen>();
        resize.targetCamera = GameCamera.instance.cameraUnity;

        resize.SetXDirection(actor.FacingDirection);
        // Separate width and height factors are given for the 16:9 case; FinishEffect sets
        // widthFactor and heightFactor to other values once the fade-out completes.
        resize.widthFactor = 0.00115f;
        resize.heightFactor = 0.00095f;
        resize.widthFactor16_9 = 0.00149f;
        resize.heightFactor16_9 = 0.00077f;

        //update order in layers
        foreach (PPGirl girl in GameController.instance.ppGirls)
        {
            girl.animationController.animator.SetSortingLayerName("Effects");
            girl.animationController.animator.SetSortingOrder(0);
        }

        foreach (GameObject enemyObj in SpawnerManager.instance.enemies)
        {
            Actor enemyActor = enemyObj.GetComponent<Actor>();
            // Enemy objects without an Actor component are skipped.
            if (enemyActor != null)
            {
                enemyActor.animationController.animator.SetSortingLayerName("Effects");
                enemyActor.animationController.animator.SetSortingOrder(0);
            }
        }

        foreach (GameObject collectObj in SpawnerManager.instance.collectibles)
        {
            Collectible collectible = collectObj.GetComponent<Collectible>();
            if (collectible != null)
            {
                // Collectible subclasses are tested one by one; objects with no Collectible are
                // tested for a Crate first, then a Bomb.
                if (collectible is HeartPickup)
                {
                    ((HeartPickup)collectible).animationController.animator.SetSortingLayerName("Effects");
                    ((HeartPickup)collectible).animationController.animator.SetSortingOrder(0);
                }

                if (collectible is EverythingNice)
                {
                    ((EverythingNice)collectible).animationController.animator.SetSortingLayerName("Effects");
                    ((EverythingNice)collectible).animationController.animator.SetSortingOrder(0);

                }

                if (collectible is Coin)
                {
                    Coin coin = collectObj.GetComponent<Coin>();
                    coin.meshRenderer.sortingLayerName = "Effects";
                    coin.meshRenderer.sortingOrder = 0;
                }
            }
            else if (collectObj.GetComponent<Crate>() != null)
            {
                Crate crate = collectObj.GetComponent<Crate>();
                crate.crateModel.GetComponent<Renderer>().sortingLayerName = "Effects";
                crate.crateModel.GetComponent<Renderer>().sortingOrder = 0;
            }
            else if (collectObj.GetComponent<Bomb>() != null)
            {
                Bomb bomb = collectObj.GetComponent<Bomb>();
                bomb.animationController.animator.SetSortingLayerName("Effects");
                bomb.animationController.animator.SetSortingOrder(0);
            }
        }

        Point checkPoint = new Point();
        // Only the core rows by columns area is scanned, without the loop-depth margins
        // FinishEffect also visits.
        for (int x = 0; x < GameGrid.instance.columns; x++)
        {
            for (int y = 0; y < GameGrid.instance.rows; y++)
            {
                checkPoint.x = x;
                checkPoint.y = y;
                GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);
                if (tileData != null)
                {
                    foreach (GameGridObject gridObj in tileData.gridObjects)
                    {

                        Actor actor = gridObj.GetComponent<Actor>();
                        if (actor != null && actor.animationController != null)
                        {
                            actor.animationController.animator.SetSortingLayerName("Effects");
                            actor.animationController.animator.SetSortingOrder(0);
                        }
                    }
                }
            }
        }

        if (MojoMechActor.Instance != null)
        {
            if (MojoMechActor.Instance.LeftFist != null)
            {
                MojoMechActor.Instance.LeftFist.animationController.animator.SetSortingLayerName("Effects");
                MojoMechActor.Instance.LeftFist.animationController.animator.SetSortingOrder(0);
            }

            if (MojoMechActor.Instance.RightFist != null)
            {
                MojoMechActor.Instance.RightFist.animationController.animator.SetSortingLayerName("Effects");
                MojoMechActor.Instance.RightFist.animationController.animator.SetSortingOrder(0);
            }

            MojoMechActor.Instance.animationController.animator.SetSortingLayerName("Effects");
            MojoMechActor.Instance.animationController.animator.SetSortingOrder(0);
        }

        //mark all non-dark tiles as non dangerous
        GameGrid.instance.RemoveAllTilesAsDangerous();

        //change to lighter tiles
        Point p = new Point();
        // Only visible tiles (alpha above 0) get the light colour at alpha 0.8, so hidden tiles
        // stay hidden.
        Color grayColor = new Color(1f, 1f, 1f, 0.8f);
        for (int y = 0; y < GameGrid.instance.rows; y++)
        {
            for (int x = 0; x < GameGrid.instance.columns; x++)
            {
                //the tile below the column were we start
                bool firstTileOfRow = ((x + y) % 2 == 0);

                p.x = x;
                p.y = y;
                GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(p);
                if (tileData == null) continue;

                foreach (GameGridObject gridObj in tileData.gridObjects)
                {
                    if (gridObj.gameObject.tag == "TileEffector")
                    {
                        TileEffector effector = gridObj.GetComponent<TileEffector>();
                        if (effector != null)
                        {
                            effector.SetSortingLayer("Effects");
                            // Effectors sort at -1, one step below the actors placed at order 0
                            // above.
                            effector.SetSortingOrder(-1);
                        }
                    }
                }

                if (tileData.tile != null)
                {
                    if (tileData.tile.color.a > 0)
                    {
                        tileData.tile.color = grayColor;
                        ModifySortingOrder sStandard = tileData.tile.GetComponent<ModifySortingOrder>();
                        sStandard.sortingLayer = "Effects";
                        sStandard.sortingOrder = -1;
                    }
                }
            }
        }
        // Called after all layers and colours are set.
        GameController.instance.StartedSuperSpeedEvent();
    }

    /// <summary>
    /// Runs once per player turn. With a duration of 3 the counter goes 3 → 2 → 1 → 0, so the bonus
    /// and FinishEffect happen on the third player turn.
    /// </summary>
    private void OnPlayerTurnCounter()
    {
        effectTurnCounter--;
        if (effectTurnCounter <= 0)
        {
            // Clamped so the counter text never shows a negative number.
            effectTurnCounter = 0;

            //give bonus
            GameObject spawnBonusObj = ObjectPool.GetObjectFromResource("Prefabs/GUI/FlipBonus_text", Vector3.zero, true);
            // Bonus text is placed at the GameUI position with z 10 and scaled from 0 to 1 over
            // 0.25 s with an overshoot ease.
            Vector3 pos = GameUI.instance.transform.position;
            pos.z = 10;
            spawnBonusObj.transform.position = pos;
            spawnBonusObj.transform.localScale = Vector3.zero;

            spawnBonusObj.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
            // Every TextMeshPro child of the bonus object gets font size 600.
            foreach( var t in spawnBonusObj.GetComponentsInChildren<TMPro.TextMeshPro>())
                t.fontSize = 600.0f;
            
            int score = 0;
            // Tier comes from the current combo: below the tier-2 threshold gives tier 1, below
            // tier 3 gives tier 2, otherwise tier 3. With thresholds 10 and 20, a combo of 15
            // earns bonusPointsTier2.
            if (ComboMeter.instance.currentComboAmount < GameSettings.instance.superComboThresholdTier2)
            {
                score = superComboData.bonusPointsTier1;
            }
            else if (ComboMeter.instance.currentComboAmount < GameSettings.instance.superComboThresholdTier3)
            {
                score = superComboData.bonusPointsTier2;
            }
            else if (ComboMeter.instance.currentComboAmount >= GameSettings.instance.superComboThresholdTier3)
            {
                score = superComboData.bonusPointsTier3;
            }

            spawnBonusObj.GetComponent<FlipBonus>().Initialize(score, 0f, null);

            FinishEffect();
        }

        // Runs after FinishEffect as well, so the counter shows 0 while it fades out.
        textMesh.text = effectTurnCounter.ToString();
    }

    public override void NotifyLastTurn()
    {
        // The coroutine is started by name, so it can be stopped by that same name string.
        StartCoroutine("BlinkEffect");
    }

    /// <summary>
    /// Toggles the spin renderer every 0.09 s of scaled time until the spin object is deactivated.
    /// At a time scale of 0.33 each toggle takes about 0.27 real seconds.
    /// </summary>
    private IEnumerator BlinkEffect()
    {
        while (spinEffect.activeSelf)
        {
            spinEffectRenderer.enabled = !spinEffectRenderer.enabled;
            yield return new WaitForSeconds(0.09f);
        }
    }

    /// <summary>
    /// Ends the visible effect: it restores time, fades out the counter and overlay, restores the
    /// tile colours and fades out the background, then asks for removal, which leads to OnRemoved.
    /// </summary>
    public void  FinishEffect()
    {
        Time.timeScale = 1.0f;
        PPGirl ppGirl = (PPGirl)actor;

        // With DoubleTrouble the extra moves are checked again and the counter fades out in 0.125
        // s at once; otherwise it fades over 0.5 s after a 1.5 s delay.
        if(ppGirl.HasPerk(PerkType.DoubleTrouble))
        {
            ppGirl.CheckForExtraMoves();
            DOTween.ToAlpha(() => textMesh.color, x => textMesh.color = x, 0.0f, 0.125f).SetEase(Ease.Linear).SetDelay(0);
        }
        else
            DOTween.ToAlpha(() => textMesh.color, x => textMesh.color = x, 0.0f, 0.5f).SetEase(Ease.Linear).SetDelay(1.5f);

        // Tiles return to the AlwaysBelow layer.
        GameGrid.instance.ChangeTilesToLayer(LayerMask.NameToLayer("AlwaysBelow"));
        BlackOverlay.instance.Fade(0, overlayFadeOutDuration, Ease.InOutCubic);

        // Action mode skips the tile recolor and background fade, and this return also skips
        // RemoveThisEffect below.
        if (GameModeManager.instance.gameMode == GameMode.Action)
            return;

        Point point = new Point();
        // The loops cover the loop-depth margins too. With 6 columns and a rowLoopDepth of 1, x
        // runs 0..7 and maps to grid columns -1..6, so wrapped copies are recoloured as well.
        for (int y = 0; y < GameGrid.instance.rows + GameGrid.instance.columnLoopDepth * 2; y++)
        {
            for (int x = 0; x < GameGrid.instance.columns + GameGrid.instance.rowLoopDepth * 2; x++)
            {
                //the tile below the column were we start
                bool firstTileOfRow = ((x + y) % 2 == 0);
                // Checkerboard pattern: an even (x + y) takes tileColor1. Parity is taken on the
                // unshifted loop indices.
                Color tileColor = firstTileOfRow ? GameGrid.instance.tileColor1 : GameGrid.instance.tileColor2;

                point.x = x - GameGrid.instance.rowLoopDepth;
                point.y = y - GameGrid.instance.columnLoopDepth;

                GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(point);
                if (tileData != null && tileData.tile != null)
                {
                    // tileData is declared inside the loop, so each tween's closure holds its own
                    // tile; the tile blends back to its colour over 0.75 s.
                    DOTween.To(() => tileData.tile.color, (Color newColor) => tileData.tile.color = newColor, tileColor, 0.75f).SetEase(Ease.Linear);
                }
            }
        }

        if (actionBackground != null)
        {
            //fade out bg
            FadeSprites spriteFade = actionBackground.GetComponent<FadeSprites>();
            // A fade-out starts only if the background is fading in or holding and not already
            // fading out.
            if (!spriteFade.IsFadingOut)
            {
                if (spriteFade.IsFadingIn || spriteFade.IsHolding)
                {
                    spriteFade.StartFadeOut();
                    // Actor and tile sorting is restored only in this completion callback, after
                    // the background has faded.
                    spriteFade.FadeOutComplete += () =>
                    {
                        actionBackground.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                        //reset size
                        ResizeToScreen resize = actionBackground.GetComponent<ResizeToScreen>();
                        resize.widthFactor = 0.00085f;
                        resize.heightFactor = 0.001f;

                        ResetActorSorting();
                    };
                }
            }
        }

        // Leads to OnRemoved.
        RemoveThisEffect();
    }

    /// <summary>
    /// Undoes what EnteredMatrixAttack changed and reports 2 seconds of extra time.
    /// </summary>
    public override void OnRemoved(out float extraTime)
    {
        Time.timeScale = 1.0f;
        extraTime = 2.0f;

        if (spinEffect != null)
            ObjectPool.PoolObject(spinEffect);

        //bring back to normal girl if still there
        PPGirl ppGirl = (PPGirl)actor;
        for (int i = 0; i < GameController.instance.ppGirls.Length; i++)
        {
            PPGirl girl = GameController.instance.ppGirls[i];
            if (girl != ppGirl)
                girl.animationController.animator.SetColor(Color.white);
        }

        PuzzleModeController.allowLooping = true;
        // Unsubscribes the turn counter added in EnteredMatrixAttack.
        TurnController.instance.onPlayerTurn -= OnPlayerTurnCounter;
        CameraShake.instance.UseUnscaledTime = false;
        PPGirlSelector.SetSelectorLocked(false);

        if (MojoMechActor.Instance == null && (SpawnerManager.stageID >= Stage.ID_01_01 || SpawnerManager.stageID == Stage.None))
        {
            ScreenOrientationManager.instance.lockOrientation = false;
        }

        foreach (AERareAnimation anim in rareAnims)
        {
            anim.enabled = true;
        }
       
        //PPGirl characters

        foreach (PPGirl girl in GameController.instance.ppGirls)
        {
            // SuperSpeedAux is removed from every girl, including this one.
            girl.RemoveStatusEffect(StatusEffectType.SuperSpeedAux);
        }

        // The speed and animation time scale recorded in InitStatusEffect are restored.
        actor.GetComponent<PPGirlController>().moveSpeed = originalMoveSpeed;

        actor.animationController.timeScale = originalTimeScale;
        
        // Action mode does not report the end of the event.
        if (GameModeManager.instance.gameMode == GameMode.Action)
            return;

        GameController.instance.FinishedSuperSpeedEvent();
    }

    /// <summary>
    /// If there are 6 or fewer enemies, picks up to two distinct patterns at random from the first
    /// group of the first random spawn and creates the matching pattern from the asset, matched by
    /// guid. It then yields to the end of the frame and calls SpawnIn on any enemy still in the
    /// SPAWN state.
    /// </summary>
    IEnumerator SetUpSpawningEnemies()
    {
        if (SpawnerManager.instance.enemies.Count <= 6)
        {
            Spawner spawner = SpawnerManager.instance.spawner;
            if (spawner.spawnPatternAsset != null)
            {
                if (spawner.spawnsRandom.Count > 0 && spawner.spawnsRandom[0].groups.Count > 0 && spawner.spawnsRandom[0].groups[0].spawnPatterns.Count > 0)
                {
                    // The list is copied so that removing chosen patterns leaves the spawner's own
                    // list untouched.
                    List<SpawnPatternList> validPatterns = new List<SpawnPatternList>(spawner.spawnsRandom[0].groups[0].spawnPatterns);
                    for (int i = 0; i < 2; i++)
                    {
                        if (validPatterns.Count == 0)
                            break;

                        int index = Random.Range(0, validPatterns.Count);
                        SpawnPatternList chosenSpawnPattern = validPatterns[index];

                        for (int j = 0; j < spawner.spawnPatternAsset.patterns.Count; j++)
                        {
                            if (chosenSpawnPattern.guid == spawner.spawnPatternAsset.patterns[j].guid)
                            {
                                SpawnerManager.CreateSpawnPattern(spawner.spawnPatternAsset.patterns[j]);
                                // A pattern is removed only when its guid is found, so with 3
                                // patterns a pick at index 1 leaves 2 for the second draw; a
                                // pattern with no match can be drawn again.
                                validPatterns.RemoveAt(index);
                                break;
                            }
                        }
                    }
                }
            }
        }

        yield return new WaitForEndOfFrame();
        
        foreach (var enemyObj in SpawnerManager.instance.enemies)
        {
            if (enemyObj.GetComponent<EnemyActor>() != null)
            {
                EnemyActor enemyActor = enemyObj.GetComponent<EnemyActor>();
                if(enemyActor.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
                {
                    ((Spawn_Behavior_Puzzle)enemyActor.puzzleStateMachine.GetState(PPGirlAIStateNames.SPAWN)).SpawnIn();
                }
            }
        }
    }

    /// <summary>
    /// Reverses EnteredMatrixAttack's layer changes back to "Character". Enemies are reached here
    /// only through the grid scan, not through SpawnerManager.enemies.
    /// </summary>
    private void ResetActorSorting()
    {
        //update order in layers
        foreach (PPGirl girl in GameController.instance.ppGirls)
        {
            girl.animationController.animator.SetSortingLayerName("Character");
            girl.animationController.animator.SetSortingOrder(0);
        }

        foreach (GameObject collectObj in SpawnerManager.instance.collectibles)
        {
            Collectible collectible = collectObj.GetComponent<Collectible>();
            if (collectible != null)
            {
                if (collectible is HeartPickup)
                {
                    ((HeartPickup)collectible).animationController.animator.SetSortingLayerName("Character");
                    ((HeartPickup)collectible).animationController.animator.SetSortingOrder(0);
                }

                if (collectible is EverythingNice)
                {
                    ((EverythingNice)collectible).animationController.animator.SetSortingLayerName("Character");
                    ((EverythingNice)collectible).animationController.animator.SetSortingOrder(0);

                }

                if (collectible is Coin)
                {
                    Coin coin = collectObj.GetComponent<Coin>();
                    coin.meshRenderer.sortingLayerName = "Character";
                    coin.meshRenderer.sortingOrder = 0;
                }
            }
            else if (collectObj.GetComponent<Crate>() != null)
            {
                Crate crate = collectObj.GetComponent<Crate>();
                crate.crateModel.GetComponent<Renderer>().sortingLayerName = "Character";
                crate.crateModel.GetComponent<Renderer>().sortingOrder = 0;
            }
            else if (collectObj.GetComponent<Bomb>() != null)
            {
                Bomb bomb = collectObj.GetComponent<Bomb>();
                bomb.animationController.animator.SetSortingLayerName("Character");
                bomb.animationController.animator.SetSortingOrder(0);
            }
        }

        Point checkPoint = new Point();
        // Scans only the core grid area, matching the scan in EnteredMatrixAttack.
        for (int x = 0; x < GameGrid.instance.columns; x++)
        {
            for (int y = 0; y < GameGrid.instance.rows; y++)
            {
                checkPoint.x = x;
                checkPoint.y = y;
                GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);
                if (tileData != null)
                {
                    foreach (GameGridObject gridObj in tileData.gridObjects)
                    {

                        Actor actor = gridObj.GetComponent<Actor>();
                        if (actor != null && actor.animationController != null)
                        {
                            actor.animationController.animator.SetSortingLayerName("Character");
                            actor.animationController.animator.SetSortingOrder(0);
                        }
                    }
                }
            }
        }

        if (MojoMechActor.Instance != null)
        {
            if (MojoMechActor.Instance.LeftFist != null)
            {
                MojoMechActor.Instance.LeftFist.animationController.animator.SetSortingLayerName("Character");
                MojoMechActor.Instance.LeftFist.animationController.animator.SetSortingOrder(0);
            }

            if (MojoMechActor.Instance.RightFist != null)
            {
                MojoMechActor.Instance.RightFist.animationController.animator.SetSortingLayerName("Character");
                MojoMechActor.Instance.RightFist.animationController.animator.SetSortingOrder(0);
            }

            MojoMechActor.Instance.animationController.animator.SetSortingLayerName("Character");
            MojoMechActor.Instance.animationController.animator.SetSortingOrder(0);
        }

        //change to default tiles
        Point p = new Point();
        for (int y = 0; y < GameGrid.instance.rows; y++)
        {
            for (int x = 0; x < GameGrid.instance.columns; x++)
            {
                //the tile below the column were we start
                bool firstTileOfRow = ((x + y) % 2 == 0);
                Color tileColor = firstTileOfRow ? GameGrid.instance.tileColor1 : GameGrid.instance.tileColor2;

                p.x = x;
                p.y = y;
                GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(p);
                if (tileData == null) continue;

                foreach (GameGridObject gridObj in tileData.gridObjects)
                {
                    if (gridObj.gameObject.tag == "TileEffector")
                    {
                        TileEffector effector = gridObj.GetComponent<TileEffector>();
                        if (effector != null)
                        {
                            // Effectors go back to Default at order 0.
                            effector.SetSortingLayer("Default");
                            effector.SetSortingOrder(0);
                        }
                    }
                }

                if (tileData.tile != null)
                {
                    // Only tiles whose object name contains "GridTile" and that have a
                    // ModifySortingOrder go back to Default at order 10. Tile colours are restored
                    // by FinishEffect's tweens, not here.
                    if (tileData.tile.gameObject.name.Contains("GridTile"))
                    {
                        ModifySortingOrder modifySorting = tileData.tile.GetComponent<ModifySortingOrder>();
                        if (modifySorting != null)
                        {
                            modifySorting.sortingLayer = "Default";
                            modifySorting.sortingOrder = 10;
                        }
                    }
                }
            }
        }
    }
}

/*
 * A singleton that keeps the current run's score and pickle count and writes both to text meshes.
 * Score additions are multiplied by ComboMeter's current combo, at least 1, unless disabled
 * globally or for that call. AddFlipBonus queues a bonus for each transform. One second after each
 * game-mode change, CheckForFlipBonus shows a flag, spawns staggered bonus texts for the queue and
 * then clears it. A mode change also sets the text container width for that mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class ScoreCounter : MonoBehaviour 
{
    public static ScoreCounter instance;
    public TextMeshPro textMesh;
    public TextContainer textContainer;
    int currentScore = 0;
    int currentPickles = 0;
    public TextMeshPro picklesTextMesh;
    public GameObject pickleCounter;
    bool triggeredFlipBonus = false;

    GameModeManager gameModeManager;
    public bool useCurrentComboAsMultiplier = true;
    float maxXBounds_Action = 150.0f;
    float maxXBounds_Puzzle = 92f;

    Dictionary<Transform, int> flipBonusObjs = new Dictionary<Transform, int>();

    void Awake()
    {
        // The first instance to wake becomes the shared one; any later instance destroys its own
        // GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        gameModeManager = GameModeManager.instance;
        gameModeManager.GameModeChanged += HandleGameModeChanged;
        // Shows the starting score of 0 as soon as the counter starts.
        UpdateCounter(currentScore);
    }

    void HandleGameModeChanged(GameMode gameMode)
    {
        if (gameMode == GameMode.Action)
        {
            textContainer.width = maxXBounds_Action;
        }
        else if (gameMode == GameMode.Puzzle)
        {
            textContainer.width = maxXBounds_Puzzle;
        }

        // A coroutine can't be started on an inactive object, so the check is skipped and queued
        // bonuses wait for a later mode change.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(CheckForFlipBonus());
        }
    }


    //--------------------------------------------------------------------------------------------------
    //public methods
    public void AddToScore(int amountToAdd, bool useComboMultiplier = true)
    {
        int result = 0;
        if (useCurrentComboAsMultiplier && useComboMultiplier)
        {
            // Example: 50 points at combo 3 adds 150, and a combo of 0 counts as 1 and adds 50.
            result = amountToAdd * Mathf.Max(ComboMeter.instance.currentComboAmount, 1);
        }
        else
        {
            result = amountToAdd;
        }
        currentScore += result;
        UpdateCounter(currentScore);
    }
    
    public void SubtractFromScore(int amountToSubtract)
    {
        // No floor is applied, so the score can go below zero.
        currentScore -= amountToSubtract;
        UpdateCounter(currentScore);
    }

    public void AddFlipBonus(Transform parent, int bonusAmount)
    {
        // Bonuses arriving after game over or after the stage-clear sequence has played are
        // dropped.
        if (GameController.instance.gameOver || SpawnerManager.instance.playedStageClear) return;
        // A transform already queued keeps its first amount, and later amounts for it are ignored.
        if (!flipBonusObjs.ContainsKey(parent))
        {
            flipBonusObjs.Add(parent, bonusAmount);
        }
    }

    IEnumerator CheckForFlipBonus()
    {
        yield return new WaitForSeconds(1);

        // The flag stops a second coroutine, started by a quick further mode change, from handling
        // the same queue while this one is still running.
        if (flipBonusObjs.Count > 0 && !triggeredFlipBonus)
        {
            triggeredFlipBonus = true;
            GameObject flipFX = ObjectPool.GetObjectFromResource("Prefabs/GUI/FlipBonus_Flag", default(Vector3), true);
            flipFX.transform.parent = GameUI.instance.transform;
            tk2dCameraAnchor flipAnchor = flipFX.GetComponent<tk2dCameraAnchor>();
            flipAnchor.AnchorCamera = GameUI.instance.GetComponent<Camera>();
            flipAnchor.AnchorOffsetPixels = new Vector2(-84, 0);
            
            yield return new WaitForSeconds(0.5f);
            int targetCounter = 0;
            foreach (KeyValuePair<Transform, int> bonusTarget in flipBonusObjs)
            {
                GameObject pointsText = ObjectPool.GetObjectFromResource("Prefabs/GUI/FlipBonus_text", default(Vector3), true);
                FlipBonus flipBonus = pointsText.GetComponent<FlipBonus>();
                // The second argument grows by 0.3 per entry in dictionary order and is capped at
                // 2.7, so entries get 0, 0.3, 0.6 and so on, and the tenth and every later entry
                // get 2.7.
                flipBonus.Initialize(bonusTarget.Value, Mathf.Clamp(0.3f * targetCounter++, 0, 2.7f), bonusTarget.Key);
            }

            triggeredFlipBonus = false;
            // Bonuses added during the half-second wait are included in the loop above and cleared
            // here along with the rest.
            flipBonusObjs.Clear();
        }
    }

    void UpdateCounter(int score)
    {
        textMesh.text = score.ToString();
    }

    public void AddToPickleCount(int amountToAdd)
    {
        // Each pickle addition is also passed to the achievement system and a lifetime total
        // before this run's count is updated.
        AchievementsDatabase.UnlockAchievementId("PPG_PICKLEPERFECTION", amountToAdd);

        PickleMeter.IncrementTotalPicklesCollected(amountToAdd);

        currentPickles += amountToAdd;
        picklesTextMesh.text = currentPickles.ToString();
    }

    public int GetScore()
    {
        return currentScore;
    }

    public int GetPickles()
    {
        return currentPickles;
    }
}

/*
 * Puzzle-mode sing ability for a girl: on entry it zooms the camera toward her, dims the screen
 * and starts the sing animations, a ring effect and one of three voice clips, then starts the
 * cooldown. Update counts down the clip's length. When it runs out, the ring stops, every eligible
 * enemy on the grid is made dizzy, and Finish restores the camera and overlay and returns to idle.
 * While active, the state is registered with PuzzleModeController as non-idle and removed on Exit.
 */
using UnityEngine;

public class SingSpecialAbility_Puzzle : StateSpecialAbility
{
    private PPGirl _ppGirl;

    private string[] singSounds =
    {
        "Audio/Sound/sfx_vo_bubbles_sing1",
        "Audio/Sound/sfx_vo_bubbles_sing2",
        "Audio/Sound/sfx_vo_bubbles_sing3"
    };

    private GameGridObject gridObject;

    private SingRing singRing;

    public float targetZoomFactor = 1.2f;
    public float targetPositionPercent = 0.20f;

    private float hitTimer = 0;

    private AudioSource songSource;

    public SingSpecialAbility_Puzzle(PPGirl ppGirl)
    {
        _ppGirl = ppGirl;
        gridObject = _ppGirl.GetComponent<GameGridObject>();

        // Default turns; Enter replaces it with the player's adjusted value before starting the
        // cooldown.
        cooldownTurns = 10;
    }

    public override void Enter(params object[] args)
    {
        base.Enter(args);

        if (onCooldown)
        {
            _ppGirl.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
        else
        {
            // Registers this as a non-idle state until Exit removes it.
            PuzzleModeController.AddNonIdleState(this);

            button = (SpecialAbilityButton)args[0];

            Vector3 positionToZoom = gridObject.worldGridPosition;

            // The camera aims at a fraction of the girl's world position: at (100, -50) with 0.20
            // the target is (20, -10).
            GameCamera.instance.targetPosition = new Vector3(positionToZoom.x * targetPositionPercent, positionToZoom.y * targetPositionPercent);
            GameCamera.instance.targetZoomFactor = targetZoomFactor;

            BlackOverlay.instance.Fade(0.27f, 0.2f, DG.Tweening.Ease.Linear, 0.0f);

            _ppGirl.animationController.Play("sing_intro", true);
            _ppGirl.animationController.AddToQueue("sing_loop");

            // Spawned at the origin, then moved to 40 units above the girl in portrait and 40
            // below in any other orientation.
            singRing = ObjectPool.GetObjectFromResource<SingRing>("Prefabs/FX/SingRing", Vector3.zero);
            //stupid hack to move the rings down b/c they spawn too far up.
            singRing.transform.position = _ppGirl.transform.position + new Vector3(0,
                                              40 *
                                              (ScreenOrientationManager.instance.curOrientation ==
                                               DeviceOrientation.Portrait
                                                   ? 1
                                                   : -1),
                                              0);

            //play the audio
            songSource = GFAudioManager.instance.PlayClipFromResources(singSounds[Random.Range(0, singSounds.Length)], 
                                                         GFAudioManager.SFX_GROUP, 
                                                         string.Empty, 
                                                         1.0f);

            cooldownTurns = Player.instance.GetAdjustedCooldownTurnsForPPGirlAbility(_ppGirl.characterName,
                SpecialAbilityType.Sing);
            StartCooldown();

            // The ability lasts exactly as long as the chosen voice clip; a 3-second clip makes
            // enemies dizzy about 3 seconds later.
            hitTimer = songSource.clip.length;
        }
    }

    public override void Update()
    {
        if (hitTimer > 0)
        {
            hitTimer -= Time.deltaTime;

            // Runs once: after this hitTimer stays at or below zero, so later frames do nothing.
            if (hitTimer <= 0)
            {
                singRing.ForceStopSpawning();

                ExecuteDizzy();

                Finish();
            }
        }
    }

    public override void LateUpdate()
    {
    }

    public override void Exit()
    {
        PuzzleModeController.RemoveNonIdleState(this);
    }

    private void ExecuteDizzy()
    {
        var localGameGrid = GameGrid.instance;
        GameGridObject localObj = null;
        EnemyActor localActor = null;

        for (int row = 0; row < localGameGrid.rows; row++)
        {
            for (int column = 0; column < localGameGrid.columns; column++)
            {
                localObj = localGameGrid.GetObjectAtGridPosition(row, column);
                if (localObj != null && localObj.tag.Equals("Enemy"))
                {
                    localActor = localObj.GetComponent<EnemyActor>();
                    // Enemies still spawning and White or Black enemies are left alone; the rest
                    // switch to DIZZY with argument 1.
                    if (localActor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN 
                        && localActor.enemyType != EnemyType.White
                        && localActor.enemyType != EnemyType.Black)
                    {
                        localActor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DIZZY, 1);
                    }
                }
            }
        }
    }

    private void Finish()
    {
        // Resets the camera to the origin at normal zoom and fades the overlay out over 0.6
        // seconds before returning to idle.
        GameCamera.instance.targetPosition = Vector3.zero;
        GameCamera.instance.targetZoomFactor = 1;

        BlackOverlay.instance.Fade(0.0f, 0.6f, DG.Tweening.Ease.InOutCubic, 0.0f);

        _ppGirl.animationController.Play("sing_outro", true);
        _ppGirl.animationController.AddToQueue("idle_puzzle");

        ChangeState(PPGirlAIStateNames.IDLE);
    }
}

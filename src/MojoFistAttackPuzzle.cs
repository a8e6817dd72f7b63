/*
 * Runs Mojo's fist launch during a puzzle-mode enemy turn. Enter collects the empty grid cells in
 * the rows allowed for the current portrait orientation and picks one cell for each fist. It
 * launches both fists and arms a timer for the slower launch. Update polls that timer, then ends
 * the enemy turn, releases the rotation lock and starts fist retraction. When Mojo's health
 * interval is low enough, an onEnemyTurn subscription counts turns and switches to the
 * MissileAttack state on the second one.
 */
using UnityEngine;
using System.Collections.Generic;

public class MojoFistAttackPuzzle : State {
    
    Actor actor;
    MojoMechActor mojo;
    Point leftFistPoint;
    Point rightFistPoint;
    float endTurnTimer;
    bool waitingToEndTurn;
    int missileAtkTurnCounter;
    float timer;

    public MojoFistAttackPuzzle(Actor actor) {
        this.actor = actor;
        this.mojo = (MojoMechActor)actor;
    }

    public override void Enter( params object[] args ) {
        List<Point> allPoints = new List<Point>();
        Point pointToAdd = new Point();
        for ( int x = 0; x < GameGrid.instance.columns; x++) {
            for ( int y = 0; y < GameGrid.instance.rows; y++) {
                pointToAdd.x = x;
                pointToAdd.y = y;
                if ( GameGrid.instance.GetObjectAtGridPosition( pointToAdd ) == null ) {
                    // In Portrait only rows above 2 qualify, and in PortraitUpsideDown only rows
                    // below 7; in any other orientation no cell is added.
                    if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait && y > 2
                        || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown && y < 7) {
                        allPoints.Add( pointToAdd );
                    }
                }
            }
        }
        // The state is registered as non-idle until the turn ends; both Update and Exit remove it.
        PuzzleModeController.AddNonIdleState( this );
        mojo.LockAllScreenRotation( true );
        leftFistPoint = allPoints[ UnityEngine.Random.Range( 0, allPoints.Count ) ];
        // Removing the left fist's cell before the second pick keeps the right fist from being
        // sent to that same cell.
        allPoints.Remove( leftFistPoint );
        rightFistPoint = allPoints[ UnityEngine.Random.Range( 0, allPoints.Count ) ];
        mojo.LeftFist.GameGridObject.isOffGrid = true;
        mojo.RightFist.GameGridObject.isOffGrid = true;
        float leftFistLaunchTime = 0f, rightFistLaunchTime = 0f;
        mojo.LeftFist.LaunchOnToField( leftFistPoint, out leftFistLaunchTime );
        mojo.RightFist.LaunchOnToField( rightFistPoint, out rightFistLaunchTime );
        GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_armfire", GFAudioManager.SFX_GROUP );
        // The turn ends when the later fist lands: with launch times of 0.4 and 0.6, endTurnTimer
        // is now + 0.6.
        endTurnTimer = Time.time + (leftFistLaunchTime > rightFistLaunchTime ? leftFistLaunchTime : rightFistLaunchTime);
        waitingToEndTurn = true;
    }
    
    public override void Update() {
        if ( waitingToEndTurn) {
            if (Time.time >= endTurnTimer) {
                // Clearing the flag first makes this turn-end block run only once per Enter.
                waitingToEndTurn = false;
                TurnController.EnemyTurnTaken( false );
                PuzzleModeController.RemoveNonIdleState( this );
                mojo.LockAllScreenRotation(false);
                // start missile attack counter here if relevant.
                if (mojo.mojoHealthBar.healthInterval.CurrentHealthInterval <= (mojo.mojoHealthBar.healthInterval.MaxHealthInterval * mojo.healthPercentageToAllowMissiles)) {
                    // Example: with MaxHealthInterval 10 and healthPercentageToAllowMissiles 0.5,
                    // counting starts once 5 or fewer intervals are left.
                    missileAtkTurnCounter = 0;
                    TurnController.instance.onEnemyTurn += HandleMissileAtkCounter;
                }
                // start retract hand timers
                mojo.StartWaitingToRetractFists_Puzzle();
            }
                
        }
    }

    /// <summary>
    /// Runs on each enemy turn after subscribing. On the second call it resets the count and
    /// unsubscribes itself before switching to MissileAttack, so one subscription triggers one
    /// missile attack.
    /// </summary>
    void HandleMissileAtkCounter() {
        missileAtkTurnCounter++;
        if (missileAtkTurnCounter >= 2) {
            missileAtkTurnCounter = 0;
            TurnController.instance.onEnemyTurn -= HandleMissileAtkCounter;
            ChangeState("MissileAttack");
        }
    }

    public override void Exit() {
        PuzzleModeController.RemoveNonIdleState( this );
    }

    public override void LateUpdate() {
        
    }
}

/*
 * An enemy actor for a missile that stays on the grid after landing and acts like a bomb in puzzle
 * mode. Awake replaces inherited puzzle states with bomb states, MissileDetonatePuzzle for
 * DETONATE, and a generic idle for SPAWN. Start idles the puzzle machine at the end of the frame,
 * records the starting game mode, and removes and pools the missile when the mode changes away
 * from it. Assigning mojo subscribes to the boss's BossFightEnded event, which detonates the
 * missile, and OnDisable drops that subscription. Most enemy hooks are overridden as no-ops.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class MojoMissileActor : EnemyActor, ISortable
{
    public float damageToMojo = 40f;
    public Vector3 detonateCamShakeStrength = new Vector3(30f,30f,0f);

    public bool missilesDisableMojoFist = true;

    public float damage;
    public int damageRadius_Puzzle;

    tk2dSprite sprite;

    GameMode startingMode;

    public bool IsDud { get; set; }
   
	protected override void Awake ()
	{
        base.Awake();


        // Each inherited state is removed before its replacement is added under the same name.
        // SPAWN_IN is removed and not added back.
        _puzzleStateMachine.RemoveState(PPGirlAIStateNames.THROWN);
        _puzzleStateMachine.RemoveState(PPGirlAIStateNames.THROWN_LOOP);
        _puzzleStateMachine.RemoveState(PPGirlAIStateNames.CAUGHT);
        _puzzleStateMachine.RemoveState(PPGirlAIStateNames.DETONATE);
        _puzzleStateMachine.RemoveState(PPGirlAIStateNames.BUMP);
        _puzzleStateMachine.RemoveState(PPGirlAIStateNames.SPAWN);
        _puzzleStateMachine.RemoveState(PPGirlAIStateNames.SPAWN_IN);

        _puzzleStateMachine.AddState( PPGirlAIStateNames.THROWN, new Bomb_State_Thrown(this) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.THROWN_LOOP, new Bomb_State_ThrownLoop(this) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.CAUGHT, new Bomb_State_Caught(this) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.DETONATE, new MissileDetonatePuzzle(this) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.BUMP, new Bomb_State_Bump(this) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.SPAWN, new Idle_Generic_State() );
	}

    protected override void Start(){
        base.Start();

        sprite = GetComponentInChildren<tk2dSprite>();

        StartCoroutine( StartDelay() );

        GameModeManager.instance.GameModeChanged += HandleGameModeChanged;

        // Only a change away from this recorded mode triggers cleanup in HandleGameModeChanged.
        startingMode = GameModeManager.instance.gameMode;
    }


    protected override void OnEnable()
    {
        base.OnEnable();
        // This runs on every enable, so a missile reused from the pool starts without a pending
        // behaviour switch.
        StopDelayedBehaviorSwitch();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // A pooled missile is out of the fight; the mojo setter subscribes it again on reuse.
        if (_mojo != null)
        {
            _mojo.BossFightEnded -= HandleBossFightEnded;
        }
    }

    IEnumerator StartDelay()
    {
        // Deferring to the end of the frame makes the IDLE change happen after that frame's
        // updates and rendering.
        yield return new WaitForEndOfFrame();
        _puzzleStateMachine.ChangeState( PPGirlAIStateNames.IDLE );
    }

    protected override void HandleGameModeChanged(GameMode gameMode)
    {
        if (gameMode != this.startingMode)
        {
            PuzzleModeController.instance.RemoveGameGridObject(GetComponent<GameGridObject>());
            puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);

            // Only an active missile is pooled here. The grid removal and IDLE change above run
            // either way.
            if (gameObject.activeInHierarchy)
            {
                ObjectPool.PoolObject(this.gameObject);
            }
        }
    }

    public void Detonate()
    {
        // Die ignores animateDeath, so both values give the same explosion and pooling.
        Die(false);
    }

    public void DetonatedInPuzzle()
    {
        // With min 0 and max -1 only row 0 matches, because no row is -1. In PortraitUpsideDown,
        // rows 8 and 9 match instead.
        int zoneYMin = 0;
        int zoneYMax = -1;

        if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown)
        {
            zoneYMin = 8;
            zoneYMax = 9;
        }

        Point gamePos = GameGrid.instance.grid.WorldToGridPosition(transform.position);

        if (gamePos.y == zoneYMin || gamePos.y == zoneYMax)
        {
            if (mojo != null)
            {
                // A missile detonating in a matching row deals damageToMojo (40 by default) to the
                // boss.
                mojo.health.TakeDamage(new DamageInfo(damageToMojo, null, DamageType.MojoFistThrown));
            }
        }
    }

    public override void Die(bool animateDeath)
    {
        CameraShake.instance.SetPositionIntensity(15f, 15f, 0f, 0.9f);

        GameObject explosionObj = ObjectPool.GetObjectFromResource("Prefabs/FX/ExplosionGeneric", transform.position, true);
        // The missile is removed from the grid before pooling, so its cell is freed.
        this.gameGridObject.RemoveFromGrid();
        ObjectPool.PoolObject(this.gameObject);
    }

    private void HandleBossFightEnded()
    {
        Detonate();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        // While a dud sits idle in puzzle mode, this restarts the Dud clip whenever another clip
        // has replaced it.
        if (this.IsDud && GameModeManager.instance.gameMode == GameMode.Puzzle
            && this.puzzleStateMachine.activeStateName == PPGirlAIStateNames.IDLE
            && !animationController.currentClip.name.Equals("Dud"))
        {
            animationController.Play("Dud");
        }
    }

    MojoMechActor _mojo;
    public MojoMechActor mojo
    {
        get { return this._mojo; }
        set
        {
            this._mojo = value;

            if (_mojo != null)
            {
                // Removing the handler first means assigning the same boss twice leaves only one
                // subscription.
                _mojo.BossFightEnded -= HandleBossFightEnded;
                _mojo.BossFightEnded += HandleBossFightEnded;
            }
        }
    }

    #region Enemy Overrides
    public override void AlertEnemy() { }

    public override bool CanBeCountered()
    {
        // Always counterable, unlike the no-op hooks around it.
        return true;
    }

    protected override void DamageTaken(DamageInfo damageInfo) { }

    #region PuzzleMode

    public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
    {
        // A default Point is returned because the missile never moves toward a target.
        return new Point();
    }

    public override bool InRangeToAttackPuzzle()
    {
        return false;
    }

    public override void SetUpToTarget(Transform target){}

    public override void SetDangerTiles(bool isDangerous)
    {
    }

    #endregion
    #endregion

    #region ISortable
    public override void SetSortingOrder(int sortingOrder)
    {
        // The sprite is found in the children during Start, so it is set only after Start has run.
        sprite.SortingOrder = sortingOrder;
    }
    #endregion

}

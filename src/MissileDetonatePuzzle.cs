/*
 * A puzzle-mode detonation state for a missile actor. Enter registers the state as non-idle,
 * remembers an optional throwing girl, saves the missile's grid cell and frees it, then arms a 0.1
 * s delay. The Update that passes the delay spawns the explosion, sound, shake and a delayed
 * radial blur. It then makes two passes over the neighbouring cells: the first sends non-spawning
 * enemies into CHECK_MATCH, and the second damages enemies, chains bombs and missiles, and breaks
 * crates. Last, it checks boss damage, switches to IDLE and pools the object, and Exit unregisters
 * the state.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Colorful;

public class MissileDetonatePuzzle : State
{
    private MojoMissileActor _actor;
    private GameGridObject _gridObject; // _actor.gameObject GameGridObject
    private float delayCounter;
    private Point bombPosition;
    DamageInfo missileDamageInfo;

    private PPGirl PPGThrownBy;

    public MissileDetonatePuzzle(Actor actor)
    {
        _actor = (MojoMissileActor)actor;
        _gridObject = _actor.GetComponent<GameGridObject>();

        // A single DamageInfo is reused for every neighbour, and its fields are overwritten before
        // each React call.
        missileDamageInfo = new DamageInfo();
    }

    public override void Enter(params object[] args)
    {

        PuzzleModeController.AddNonIdleState(this);

        // Only a PPGirl passed as the first argument is recorded. Update clears the field after
        // the blast.
        if (args.Length > 0 && args[0] as PPGirl != null)
        {
            PPGThrownBy = (PPGirl)args[0];
        }

        // The cell is saved before RemoveFromGrid because every neighbour lookup in Update is
        // relative to it.
        this.bombPosition = this._gridObject.gridPosition;
        this._gridObject.RemoveFromGrid();
        this.delayCounter = 0.1f;

        // An inactive missile goes straight to IDLE and never explodes.
        if (!_actor.gameObject.activeInHierarchy)
        {
            this.ChangeState(PPGirlAIStateNames.IDLE, new object[0]);
        }
    }

    public override void Update()
    {
        // At 60 fps the 0.1 s delay lasts about six frames. The frame on which the counter reaches
        // zero falls through and runs the blast, and the later switch to IDLE keeps it from
        // running twice.
        if (this.delayCounter > 0f)
        {
            this.delayCounter -= Time.deltaTime;
            if (this.delayCounter > 0f)
            {
                return;
            }
        }

        Point b = this.bombPosition;
        Grid2D grid = GameGrid.instance.grid;
        // The position is converted to grid coordinates and back, so the explosion is placed at
        // the grid position of the cell under the missile sprite.
        Vector3 gameObjectPosition = grid.GridToWorldPosition(GameGrid.instance.grid.WorldToGridPosition(_actor.animationController.transform.position));
        GameObject explosionObj = ObjectPool.GetObjectFromResource("Prefabs/FX/ExplosionGeneric", gameObjectPosition, true);


        // During super speed the explosion draws on the Effects layer for 0.34 s and then returns
        // to Character.
        if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
        { 
            explosionObj.GetComponent<AEControllerTk2d>().animator.SetSortingLayerName("Effects");
            TimerManager.StartTimer(
                0.34f,
                () => { explosionObj.GetComponent<AEControllerTk2d>().animator.SetSortingLayerName("Character"); }
            );
        }

        GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_items_bombexplode", GFAudioManager.SFX_GROUP, string.Empty, 2f );
        CameraShake.instance.SetPositionIntensity(_actor.detonateCamShakeStrength);
        GameController.instance.StartCoroutine( DelayBlurEffect() );

        var gridDirections = GridDirection.allDirections;
        int count = gridDirections.Count;
        for (int i = 0; i < count; i++)
        {
            GameGridObject objectAtPos = GameGrid.instance.GetObjectAtGridPosition(b + gridDirections[i]);
            // Each enemy neighbour that is not spawning gets the direction from the bomb to it as
            // its CHECK_MATCH argument.
            if (objectAtPos != null && objectAtPos.tag.Equals("Enemy") && !objectAtPos.GetComponent<Actor>().puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
            {
                objectAtPos.GetComponent<Actor>().puzzleStateMachine.ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
                {
                    gridDirections[i]
                });
            }
        }
        // The second pass reads the cells again, after the first pass has already changed those
        // enemies' states.
        for (int j = 0; j < count; j++)
        {
            GameGridObject objectAtPos2 = GameGrid.instance.GetObjectAtGridPosition(b + gridDirections[j]);
            if (objectAtPos2 != null)
            {
                Actor a = objectAtPos2.GetComponent<Actor>();

                //If enemy, take damage, else if crate, check then break open
                if (a != null && objectAtPos2.tag.Equals("Enemy") && a is EnemyActor)
                {
                    if ( !(a is MojoFist) )
                    {
                        // Damage equal to MaxHealth is enough to finish any non-fist enemy in one
                        // blast.
                        missileDamageInfo.damage = a.health.MaxHealth;
                        missileDamageInfo.attacker = _actor.gameObject;
                        missileDamageInfo.damageType = DamageType.BombPuzzle;

                        objectAtPos2.GetComponent<ReactToDamage>().React( missileDamageInfo );
                    }
                    else if( _actor.missilesDisableMojoFist )
                    {
                        ComboMeter.instance.ShowComboMeter(true);
                        _actor.puzzleStateMachine.ChangeState( PPGirlAIStateNames.IDLE );

                        MojoFist mojoFist = (MojoFist)a;
                        // For example, a fist with CurrentMatchesToKill at 2 malfunctions after
                        // two adjacent blasts. Each such blast also idles this missile's puzzle
                        // machine and shows the combo meter.
                        mojoFist.CurrentMatchesToKill --;
                        if( mojoFist.CurrentMatchesToKill <= 0 )
                            mojoFist.SetMalfunctioned( true );
                    }
                }
                else if (a != null && objectAtPos2.tag.Equals("Interactable"))
                {
                    if (a as Bomb != null || (a as MojoMissileActor) != null)
                    {
                        // Adjacent bombs and missiles are detonated in turn, which can chain
                        // blasts across the grid.
                        a.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
                    }
                    else if (a as Crate != null)
                    {
                        if (PPGThrownBy != null)
                        {
                            ((Crate)a).PPGThrownBy = this.PPGThrownBy;
                        }

                        a.puzzleStateMachine.ChangeState(PPGirlAIStateNames.BREAKOPEN, true);
                    }
                }
            }
        }

        // The boss-damage row check runs before the object is pooled, while the transform still
        // holds the blast position.
        _actor.DetonatedInPuzzle();
        this.PPGThrownBy = null;
        PuzzleModeController.instance.RemoveGameGridObject(this._gridObject);
        this.ChangeState(PPGirlAIStateNames.IDLE, new object[0]);

        ObjectPool.PoolObject(this._gridObject.gameObject);
    }

    public override void LateUpdate()
    {
    }

    IEnumerator DelayBlurEffect()
    {
        // The blur starts 0.16 s after the blast at strength 0.4 and eases to 0 over 0.425 s,
        // centred on the missile's viewport position at that moment.
        yield return new WaitForSeconds(0.16f);
        RadialBlur radialEffect = GameCamera.instance.GetComponent<RadialBlur>();
        if (radialEffect != null)
        {
            radialEffect.Strength = 0.4f;
            radialEffect.Sharpness = 29f;
            radialEffect.Darkness = 50f;
            radialEffect.Center = GameCamera.instance.GetComponent<Camera>().WorldToViewportPoint(_actor.transform.position);
            DOTween.To(() => radialEffect.Strength, x => radialEffect.Strength = x, 0f, 0.425f).SetEase(Ease.InSine);
        }
    }

    public override void Exit()
    {
        PuzzleModeController.RemoveNonIdleState(this);
    }
}

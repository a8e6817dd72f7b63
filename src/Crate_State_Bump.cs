/*
 * Slides a crate one cell in the bump direction. Enter reads the source and direction from args,
 * shakes the camera, and swaps the crate into the neighbouring cell straight away. Update moves it
 * at bumpSpeed. On arrival the crate breaks open if it is its own bump source, first killing any
 * enemy directly ahead; otherwise it returns to IDLE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Crate_State_Bump : State 
{
    public float bumpSpeed = 750f;
    private Crate _actor;
    private GameGridObject _gridObject;
    private GameGridObject bumpSource;
    private Point bumpSourceDirection;
    private Point direction;

    private Vector3 destination;
    private Vector3 worldDirection;
    private System.Collections.IEnumerator animationDelay;

    public Crate_State_Bump(Crate actor)
    {
        _actor = actor;
        _gridObject = _actor.GetComponent<GameGridObject>();
    }

    public override void Enter(params object[] args)
    {
        PuzzleModeController.AddNonIdleState(this);
        //collisionSource, owner.gridPosition, shockwaveDirection
        bumpSource = args[0] as GameGridObject;
        bumpSourceDirection = (Point) args[1];
        direction = (Point) args[2];

        CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);

        // There is no null check, so the target cell must exist in the grid.
        GameGridTileData destinationData = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);

        destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
        _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
        worldDirection = (destination - _actor.transform.position).normalized;
        GameGrid.instance.SwapObjects(_gridObject.gridPosition, destinationData.gridPosition);
    }

    public override void Update() 
    {
        // At 750 units per second, a 0.016 s frame covers 12 units, slower than a thrown bomb.
        float distanceToTravel = bumpSpeed * Time.deltaTime;

        if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
        {
            distanceToTravel = bumpSpeed * Time.unscaledDeltaTime;
        }

	    if(distanceToTravel >= Vector3.Distance(_actor.transform.position, destination))
	    {
	        _actor.transform.position = destination;
	        //Actor that received the bump must break open
	        if(this._gridObject == this.bumpSource)
	        {
	            //we need to also detonate any enemy in front of this object
		        GameGridTileData forwardTile = GameGrid.instance.GetDataAtGridPosition(this._gridObject.gridPosition + this.direction);
		        // Only a tile directly ahead whose top object is tagged Enemy is affected, and
		        // Die(true) runs before BREAKOPEN.
		        if(forwardTile != null && forwardTile.topObject != null && forwardTile.topObject.tag.Equals("Enemy"))
		        {
		            forwardTile.topObject.GetComponent<EnemyActor>().Die(true);
		        }

		        ChangeState(PPGirlAIStateNames.BREAKOPEN);
            }
            else
            {
                ChangeState(PPGirlAIStateNames.IDLE);
            }
	    }
	    else
	    {
	        _actor.transform.position += worldDirection * distanceToTravel;
	    }
    }

    public override void LateUpdate()
    {
    }

    public override void Exit()
    {

        PuzzleModeController.RemoveNonIdleState(this);

    }
}

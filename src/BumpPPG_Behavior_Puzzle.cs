/*
 * Pushes the character one grid cell and slides it there. On Enter the grid entry moves to the
 * target cell at once, by swapping with whatever occupies it, or by removing and re-adding the
 * character when that cell's top object has a TileEffector. Each Update then moves the transform
 * toward the target cell's world position. On arrival it goes to the faint state if the character
 * is dead, otherwise to idle. The state is registered with PuzzleModeController as non-idle from
 * Enter until Exit.
 */
using UnityEngine;
using System.Collections;

public class BumpPPG_Behavior_Puzzle : State
{
	private PPGirl _actor;
	private GameGridObject _gridObject;

	private Point direction;

	private GameGridObject bumpSource;
	private Point bumpSourceDirection;

	private Vector3 destination;
	private Vector3 worldDirection;

	public float bumpSpeed = 750f;

	private IEnumerator animationDelay;

	public BumpPPG_Behavior_Puzzle( PPGirl actor )
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}
	
	public event System.Action OnEnteredBump; 

	public override void Enter( params System.Object[] args )
	{
		PuzzleModeController.AddNonIdleState( this );
		// Expected arguments: args[0] is the source GameGridObject, args[1] the source's Point
		// direction, args[2] the Point direction to push in.
		bumpSource = args[0] as GameGridObject;
		bumpSourceDirection = (Point)args[1];
		direction = (Point)args[2];

		// Reset on every entry, in world units per second.
		bumpSpeed = 750f;
		CameraShake.instance.SetPositionIntensity( (Vector3)direction * 6f );
		GameGridTileData tileToFlyTo = _gridObject.gameGrid.GetDataAtGridPosition( _gridObject.gridPosition + direction );
		bool bumpObjects = true;
		if(tileToFlyTo!=null&&tileToFlyTo.topObject!=null&&tileToFlyTo.topObject.GetComponent<TileEffector>()!=null)
		{
			bumpObjects = false;
		}
		// Adds the object's position offset, scaled by the grid's offsetMultiplier, so the
		// character lands with the same offset inside the new cell.
		destination = _gridObject.gameGrid.grid.GridToWorldPosition( tileToFlyTo.gridPosition ) + new Vector3(_gridObject.positionOffset.x * _gridObject.gameGrid.offsetMultiplier.x, _gridObject.positionOffset.y * _gridObject.gameGrid.offsetMultiplier.y);
		// Computed once here, and Update moves along this fixed direction.
		worldDirection = ( destination - _actor.transform.position ).normalized;

		// The grid data changes now, before any visible movement, so the grid position is already
		// the target while the transform is still sliding.
		if(bumpObjects)
		{
			_gridObject.gameGrid.SwapObjects( _gridObject.gridPosition, tileToFlyTo.gridPosition, false );
		}
		else
		{
			_gridObject.RemoveFromGrid();
			GameGrid.instance.AddToGrid (_gridObject, tileToFlyTo.gridPosition, false, false);
		}
	}

	public override void Update()
	{
		float moveU = bumpSpeed * Time.deltaTime;
		// Under SuperSpeed, unscaled delta time is used, so the slide does not slow down with
		// Time.timeScale.
		if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed)) {
			moveU = bumpSpeed * Time.unscaledDeltaTime;
		}
		// Snaps to the destination once this frame's step reaches it, so the slide never
		// overshoots; e.g. at 750 and a delta of 0.02 the step is 15 units.
		if( moveU >= Vector3.Distance( _actor.transform.position, destination ) )
		{
			
			_actor.transform.position = destination;

			if (_actor.isDead) {
				ChangeState(PPGirlAIStateNames.FAINT);
			} else {
				ChangeState( PPGirlAIStateNames.IDLE );
			}
		}
		else
		{
			_actor.transform.position += ( worldDirection * moveU );
		}
	}
	
	public override void LateUpdate()
	{

	}

	public override void Exit()
	{
		PuzzleModeController.RemoveNonIdleState( this );

	}
}

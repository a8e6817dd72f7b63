/*
 * Slides a bumped bomb one grid cell in a given direction, then hands over to the detonate state.
 * Enter reads the bump source, its direction and the move direction from args. It swaps the grid
 * cells at once, so grid data is already updated while the sprite is still moving. The state stays
 * registered as non-idle with the puzzle controller until Exit.
 */
using UnityEngine;
using System.Collections;

public class Bomb_State_Bump : State {
    private Actor _actor;
    private GameGridObject _gridObject;

    private Point direction;

    /// <summary>
    /// World units per second; at 60 fps this is about 750 × 0.0167 ≈ 12.5 units per frame.
    /// </summary>
    public float bumpSpeed = 750;

    private GameGridObject bumpSource;
    private Point bumpSourceDirection;

    private Vector3 destination;
    private Vector3 worldDirection;

    private IEnumerator animationDelay;

    public Bomb_State_Bump(Actor actor) {
        _actor = actor;
        _gridObject = _actor.GetComponent<GameGridObject>();
    }

    public override void Enter(params object[] args) {
        PuzzleModeController.AddNonIdleState(this);

        // The args order is fixed: args[1] and args[2] must be Points or the casts throw, while
        // args[0] becomes null if it is not a GameGridObject.
        bumpSource = args[0] as GameGridObject;
        bumpSourceDirection = (Point) args[1];
        direction = (Point) args[2];
        CameraShake.instance.SetPositionIntensity(direction * 6);
        GameGridTileData endTileData = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);

        // Target is the neighbouring tile's world position plus the object's own offset, scaled
        // per axis by the grid's offset multiplier.
        destination = GameGrid.instance.grid.GridToWorldPosition(endTileData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

        worldDirection = (destination - _actor.transform.position).normalized;

        GameGrid.instance.SwapObjects(_gridObject.gridPosition, endTileData.gridPosition);
        

    }

    public override void Update() {
        float distanceToTravel = bumpSpeed * Time.deltaTime;
        // During SuperSpeed, unscaled time keeps the slide at full speed even if the time scale is
        // changed.
        if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed)) {
            distanceToTravel = bumpSpeed * Time.unscaledDeltaTime;
        }

        // When this frame's step would reach or pass the target, the bomb snaps to it, so it never
        // overshoots.
        if (distanceToTravel >= Vector3.Distance(_actor.transform.position, destination)) {
            _actor.transform.position = destination;
            ChangeState(PPGirlAIStateNames.DETONATE);
        } else {
            _actor.transform.position += worldDirection * distanceToTravel;
        }
        // A deactivated actor, for example one that has been pooled, drops to the NULL state.
        if (!_actor.gameObject.activeInHierarchy) {
            ChangeState(PPGirlAIStateNames.NULL);
        }
    }

    public override void LateUpdate() {
        
    }

    public override void Exit() {
        PuzzleModeController.RemoveNonIdleState(this);
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the player's side of Puzzle mode. A swipe sends the selected girl dashing along the grid,
/// dotted lines preview where she can go, and the player's turn ends once every state that keeps
/// the board busy (throws, bumps, matches, catches) has finished. It also counts how often one
/// throw loops across the grid's edge or through its portals.
/// </summary>
public class PuzzleModeController : MonoBehaviour
{
	public static PuzzleModeController instance;

	#region Inspector Properties
	[Tooltip("Caught objects may also be thrown along the diagonals.")]
	public bool diagonalThrowingEnabled;
	[Tooltip("How many times one throw may loop across the grid's edge (Simple loop mode), or through each portal (Portal loop mode).")]
	public int maxLoops;
	#endregion

	#region Public Members
	public bool allowSwipe = true;
	public bool allowDottedLines = true;
	/// <summary>
	/// While it holds any direction, only swipes along those grid directions are taken.
	/// </summary>
	public List<Point> limitSwipeDirection = new List<Point>();
	/// <summary>
	/// Cleared while super speed runs, so that nothing loops across the grid then.
	/// </summary>
	public static bool allowLooping = true;
	#endregion

	#region Private Members
	private const string DottedLineDotPath = "Prefabs/GUI/PuzzleMode_DottedLineDot";

	/// <summary>
	/// A set, so a state that registers twice is still cleared by one removal.
	/// </summary>
	private static HashSet<State> nonIdleStates = new HashSet<State>();
	private static int loopCount;
	private static Dictionary<int, int> portalLoopCounts = new Dictionary<int, int>();

	private bool turnInProgress;
	private int extraTurns;
	private bool showingDottedLines;
	private List<GameObject> dottedLineDots = new List<GameObject>();
	#endregion

	#region Unity Lifecycle
	void Awake()
	{
		instance = this;
		// The sets are static, so states left over from an earlier scene are dropped here.
		nonIdleStates.Clear();
		ResetLoopCount();
	}

	IEnumerator Start()
	{
		// Delay lets the other singletons set their instance fields in their own Awake/Start
		// before they are used here.
		yield return new WaitForSeconds(.1f);

		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;
		TurnController.instance.onPlayerTurn += HandlePlayerTurn;
		GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
		PPGirlSelector.onSelectedGirlChanged += HandleSelectedGirlChanged;

		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			ShowDottedLinesOnSelectedPPG();
		}
	}

	void OnDestroy()
	{
		if (instance != null && instance == this)
		{
			instance = null;
		}
		if (SwipeManager.instance != null)
		{
			SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
		}
		if (TurnController.instance != null)
		{
			TurnController.instance.onPlayerTurn -= HandlePlayerTurn;
		}
		if (GameModeManager.instance != null)
		{
			GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
		}
		PPGirlSelector.onSelectedGirlChanged -= HandleSelectedGirlChanged;
	}

	void LateUpdate()
	{
		// Checked after every Update, so a state that hands over to the next one within a frame
		// (thrown into match check into match) never reads as idle in between.
		if (turnInProgress && nonIdleStates.Count == 0)
		{
			turnInProgress = false;
			EndPlayerTurn();
		}
	}
	#endregion

	#region Turns
	/// <summary>
	/// The player's swipe has played out. An extra turn (super speed) skips the enemies' turn.
	/// </summary>
	private void EndPlayerTurn()
	{
		if (extraTurns > 0)
		{
			extraTurns--;
			TurnController.PlayerTurnTaken(true);
		}
		else
		{
			TurnController.PlayerTurnTaken(false);
		}
	}

	public void AddExtraTurnsToPlayer(int turns)
	{
		extraTurns += turns;
	}

	private void HandlePlayerTurn()
	{
		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			ShowDottedLinesOnSelectedPPG();
		}
	}

	private void HandleGameModeChanged(GameMode gameMode)
	{
		if (gameMode == GameMode.Puzzle)
		{
			ShowDottedLinesOnSelectedPPG();
		}
		else
		{
			// A swipe still playing out does not end a puzzle turn in Action mode.
			turnInProgress = false;
			HideDottedLines();
		}
	}

	private void HandleSelectedGirlChanged(PPGirl ppGirl)
	{
		if (GameModeManager.instance.gameMode == GameMode.Puzzle && CanTakeSwipe())
		{
			ShowDottedLinesOnSelectedPPG();
		}
	}
	#endregion

	#region Non Idle States
	/// <summary>
	/// A state registers itself while it keeps the board busy; the player's turn ends only once no
	/// state is registered.
	/// </summary>
	public static void AddNonIdleState(State state)
	{
		nonIdleStates.Add(state);
	}

	public static void RemoveNonIdleState(State state)
	{
		nonIdleStates.Remove(state);
	}
	#endregion

	#region Swipe
	/// <summary>
	/// The player may swipe in Puzzle mode on her own turn, once nothing on the board is moving.
	/// </summary>
	private bool CanTakeSwipe()
	{
		return GameModeManager.instance.gameMode == GameMode.Puzzle
			&& allowSwipe
			&& SpawnerManager.instance.finishedLoading
			&& !TurnController.isEnemyTurn
			&& !turnInProgress
			&& nonIdleStates.Count == 0;
	}

	private bool IsSwipeDirectionAllowed(Point direction)
	{
		return limitSwipeDirection.Count == 0 || limitSwipeDirection.Contains(direction);
	}

	private void HandleSwipeOccurred(SwipeResult result)
	{
		if (!CanTakeSwipe())
		{
			return;
		}

		PPGirl ppGirl = PPGirlSelector.CurrentlySelectedGirl;
		if (ppGirl == null || ppGirl.isDead || !ppGirl.GetComponent<PPGirlSelector>().CanBeSelected
			|| !ppGirl.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.IDLE))
		{
			return;
		}

		// The swipe is rotated by the camera's roll, so a swipe toward the top of the screen maps
		// to grid-up whichever way the view is turned.
		Vector2 worldDirection = Quaternion.Euler(0, 0, Camera.main.transform.localRotation.eulerAngles.z) * result.direction;
		Point direction = GameGrid.instance.grid.WorldToGridDirection(worldDirection);
		if (direction == Point.zero || !IsSwipeDirectionAllowed(direction))
		{
			return;
		}

		ResetLoopCount();
		// A swipe with nowhere to go changes nothing and uses no turn.
		if (!CanMoveTo(ppGirl.GetComponent<GameGridObject>(), direction))
		{
			return;
		}

		turnInProgress = true;
		HideDottedLines();
		ppGirl.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, direction);
	}

	/// <summary>
	/// Whether the first step of a dash from the object's tile leads anywhere: a free tile or a
	/// pickup (also one reached by looping round the field), a tile effector, an enemy to attack,
	/// or an interactable that can be caught.
	/// </summary>
	private bool CanMoveTo(GameGridObject gridObject, Point direction)
	{
		GameGrid gameGrid = GameGrid.instance;
		Point nextPosition = gridObject.gridPosition + direction;
		GameGridTileData data = gameGrid.GetDataAtGridPosition(nextPosition);
		if (data == null)
		{
			data = Move_Behavior_Puzzle.GetLoopLanding(gridObject.gridPosition, direction);
			return data != null && (data.topObject == null || data.topObject.tag.Equals("Collectible"));
		}
		if (MatchChecker.IsCornerRule(gridObject.gridPosition, direction))
		{
			return false;
		}

		GameGridObject topObject = data.topObject;
		if (IsPassable(topObject))
		{
			return true;
		}
		if (topObject.tag.Equals("Enemy"))
		{
			return !topObject.isStatic;
		}
		if (topObject.tag.Equals("Interactable"))
		{
			Actor interactable = topObject.GetComponent<Actor>();
			return interactable != null && interactable.puzzleStateMachine.GetState(PPGirlAIStateNames.CAUGHT) != null;
		}
		return false;
	}

	/// <summary>
	/// Free tiles, pickups and tile effectors do not stop a dash.
	/// </summary>
	private static bool IsPassable(GameGridObject topObject)
	{
		return topObject == null || topObject.tag.Equals("Collectible") || topObject.tag.Equals("TileEffector");
	}
	#endregion

	#region Dotted Lines
	/// <summary>
	/// Marks every tile the selected girl would dash across, in each direction a swipe may take.
	/// </summary>
	public void ShowDottedLinesOnSelectedPPG()
	{
		HideDottedLines();

		PPGirl ppGirl = PPGirlSelector.CurrentlySelectedGirl;
		if (!allowDottedLines || GameModeManager.instance.gameMode != GameMode.Puzzle || ppGirl == null || ppGirl.isDead)
		{
			return;
		}

		GameGrid gameGrid = GameGrid.instance;
		Point start = ppGirl.GetComponent<GameGridObject>().gridPosition;
		List<Point> directions = GridDirection.allDirections;
		for (int i = 0; i < directions.Count; i++)
		{
			Point direction = directions[i];
			if (!IsSwipeDirectionAllowed(direction))
			{
				continue;
			}

			Point from = start;
			GameGridTileData data = gameGrid.GetDataAtGridPosition(from + direction);
			while (data != null && IsPassable(data.topObject) && !MatchChecker.IsCornerRule(from, direction))
			{
				dottedLineDots.Add(ObjectPool.GetObjectFromResource(DottedLineDotPath, gameGrid.grid.GridToWorldPosition(data.gridPosition), true));
				from = data.gridPosition;
				data = gameGrid.GetDataAtGridPosition(from + direction);
			}
		}
		showingDottedLines = true;
	}

	public void HideDottedLines()
	{
		for (int i = 0; i < dottedLineDots.Count; i++)
		{
			ObjectPool.PoolObject(dottedLineDots[i]);
		}
		dottedLineDots.Clear();
		showingDottedLines = false;
	}

	public bool ShowingDottedLines()
	{
		return showingDottedLines;
	}
	#endregion

	#region Looping
	/// <summary>
	/// Whether one more loop is allowed. In Simple loop mode every edge shares one count; in
	/// Portal mode each portal keeps its own. Nothing loops on the mech's stage: a throw off its
	/// edge goes at the mech.
	/// </summary>
	public static bool CanLoop(int portalID = -1)
	{
		if (!allowLooping || MojoMechActor.Instance != null)
		{
			return false;
		}
		return GetLoopCount(portalID) < instance.maxLoops;
	}

	public static void CountLoop(int portalID = -1)
	{
		if (UsesPortalCount(portalID))
		{
			portalLoopCounts[portalID] = GetLoopCount(portalID) + 1;
		}
		else
		{
			loopCount++;
		}
	}

	/// <summary>
	/// Starts the counts afresh; called when a throw begins and when it stops.
	/// </summary>
	public static void ResetLoopCount()
	{
		loopCount = 0;
		portalLoopCounts.Clear();
	}

	private static int GetLoopCount(int portalID)
	{
		if (!UsesPortalCount(portalID))
		{
			return loopCount;
		}
		int count;
		portalLoopCounts.TryGetValue(portalID, out count);
		return count;
	}

	private static bool UsesPortalCount(int portalID)
	{
		return portalID != -1 && GameGrid.instance.loopMode == GameGridLoopMode.Portal;
	}
	#endregion

	#region Grid Objects
	public void AddGameGridObject(GameGridObject gridObject, int row, int column, bool moveToPosition = false, bool disableAnimationOnAdd = false)
	{
		GameGrid.instance.AddToGrid(gridObject, row, column, moveToPosition, disableAnimationOnAdd);
	}

	/// <summary>
	/// Takes an object that leaves play (matched, destroyed, detonated) off the grid.
	/// </summary>
	public void RemoveGameGridObject(GameGridObject gridObject)
	{
		GameGrid.instance.RemoveFromGrid(gridObject);
	}

	/// <summary>
	/// Walks outward from (x, y) in a square spiral over an area width columns wide and height rows
	/// tall centred on it, and returns the first tile that exists and holds nothing. When there is
	/// none, (x, y) itself is returned.
	/// </summary>
	public Point SpiralSearch(int x, int y, int width, int height)
	{
		GameGrid gameGrid = GameGrid.instance;
		int offsetX = 0;
		int offsetY = 0;
		int stepX = 0;
		int stepY = -1;
		int side = Mathf.Max(width, height);
		int steps = side * side;
		for (int i = 0; i < steps; i++)
		{
			if (-width / 2 <= offsetX && offsetX <= width / 2 && -height / 2 <= offsetY && offsetY <= height / 2)
			{
				Point point = new Point(x + offsetX, y + offsetY);
				GameGridTileData data = gameGrid.GetDataAtGridPosition(point);
				if (data != null && data.tile != null && data.topObject == null)
				{
					return point;
				}
			}
			// Turn at the corners of each ring.
			if (offsetX == offsetY || (offsetX < 0 && offsetX == -offsetY) || (offsetX > 0 && offsetX == 1 - offsetY))
			{
				int t = stepX;
				stepX = -stepY;
				stepY = t;
			}
			offsetX += stepX;
			offsetY += stepY;
		}
		return new Point(x, y);
	}
	#endregion

	#region Arrows
	/// <summary>
	/// Whether a throw may head for this tile, so its arrow is shown: the tile is on the grid (or,
	/// with includeLooping, is reached by looping) and holds nothing fixed in place.
	/// </summary>
	public static bool CanShowArrowAtPoint(Point point, bool includeLooping = false)
	{
		GameGrid gameGrid = GameGrid.instance;
		if (!gameGrid.IsGridPositionInBounds(point, includeLooping))
		{
			return false;
		}
		GameGridObject gridObject = gameGrid.GetObjectAtGridPosition(point);
		return gridObject == null || !gridObject.isStatic;
	}
	#endregion
}

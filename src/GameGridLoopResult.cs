/// <summary>
/// Pairs a grid Point position with a Point direction.
/// </summary>
public struct GameGridLoopResult{
	public Point position;
	public Point direction;

	public GameGridLoopResult(Point position, Point direction) {
		this.position = position;
		this.direction = direction;
	}
}

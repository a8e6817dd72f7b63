using UnityEngine;

/// <summary>
/// Eye cube that bursts out of a dying giant, one per enemy it was fused from: it flies to a cell
/// near the giant, fading out, and goes back to the pool.
/// </summary>
public class EyeCubeDeath : EyeCube
{
	/// <summary>
	/// How many cells away from the giant a cube may land.
	/// </summary>
	private const int ScatterCells = 2;

	/// <summary>
	/// Sends the cube from the giant to a random nearby cell; each cube's own small delay spreads
	/// the burst.
	/// </summary>
	public void Initialize(Transform giant)
	{
		Point giantPoint = GameGrid.instance.grid.WorldToGridPosition(giant.position);
		Point offset = Point.zero;
		while (offset == Point.zero)
		{
			offset = new Point(Random.Range(-ScatterCells, ScatterCells + 1), Random.Range(-ScatterCells, ScatterCells + 1));
		}

		Initialize(giantPoint + offset, Random.Range(0f, 0.25f), 1.0f, 0.0f);
	}

	protected override void MoveComplete()
	{
		updatingColor = false;
		ObjectPool.PoolObject(gameObject);
	}
}

using UnityEngine;

/// <summary>
/// The beam a match fires across the board: a pooled effect turned to its direction, returned to
/// the pool once it has played for lifeTime seconds.
/// </summary>
public class MatchBeam : MonoBehaviour
{
	public float lifeTime;

	/// <summary>
	/// Turns the beam along a row, a column or a diagonal of the grid. Rows grow downward, so the
	/// right diagonal (top left to bottom right) points at -45 degrees.
	/// </summary>
	public void SetDirection(MatchBeamDirection direction)
	{
		float angle = 0f;
		switch (direction)
		{
			case MatchBeamDirection.Horizontal:
				angle = 0f;
				break;
			case MatchBeamDirection.Vertical:
				angle = 90f;
				break;
			case MatchBeamDirection.DiagonalRight:
				angle = -45f;
				break;
			case MatchBeamDirection.DiagonalLeft:
				angle = 45f;
				break;
		}
		transform.localRotation = Quaternion.Euler(0f, 0f, angle);

		CancelInvoke("ReturnToPool");
		Invoke("ReturnToPool", lifeTime);
	}

	private void ReturnToPool()
	{
		ObjectPool.PoolObject(gameObject);
	}
}

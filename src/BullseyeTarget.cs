using UnityEngine;
using DG.Tweening;

/// <summary>
/// Target marker showing where a mortar shell or missile will land. It slides from the shooter to
/// its cell and is removed when the shot lands (DestroyBullseyeCallback).
/// </summary>
public class BullseyeTarget : MonoBehaviour
{
	/// <summary>
	/// Seconds the marker takes to slide to its target.
	/// </summary>
	public float moveDuration;

	/// <summary>
	/// Set while no shot has been fired at this marker, so an attack that ends early removes it.
	/// </summary>
	public bool DestroyOnEarlyExit { get; set; }

	private Tweener moveTween;

	public void MoveToTargetPosition(Vector3 targetPosition)
	{
		moveTween = transform.DOMove(targetPosition, moveDuration).SetEase(Ease.OutQuad);
	}

	/// <summary>
	/// Called when the shot aimed at this marker lands.
	/// </summary>
	public void DestroyBullseyeCallback()
	{
		if (moveTween != null)
		{
			moveTween.Kill();
			moveTween = null;
		}

		Destroy(gameObject);
	}
}

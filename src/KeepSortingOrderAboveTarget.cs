using UnityEngine;

/// <summary>
/// Draws this object's animation just above the target's, on the target's sorting layer, however
/// the target's sorting changes.
/// </summary>
public class KeepSortingOrderAboveTarget : MonoBehaviour
{
	public AEControllerTk2d targetAnimator;

	private AEController animationController;

	void Awake()
	{
		animationController = GetComponent<AEController>();
	}

	void LateUpdate()
	{
		if(targetAnimator != null)
		{
			animationController.animator.SetSortingLayerName(targetAnimator.animator.sortingLayerName);
			animationController.animator.SetSortingOrder(targetAnimator.animator.sortingOrder + 1);
		}
	}
}

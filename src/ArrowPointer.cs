using UnityEngine;
using TMPro;

/// <summary>
/// A tutorial marker: the arrow pointer, the ring to swipe through, the move spot and the check
/// mark all carry one. It shows a sprite and an optional text at a point of the stage, and can
/// show the professor's hand (the animator's parent) instead of the arrow.
/// </summary>
public class ArrowPointer : MonoBehaviour
{
	public Animator animator;
	/// <summary>
	/// The arrow, ring, spot or check sprite. Its parent turns so the arrow points at its target.
	/// </summary>
	public tk2dSprite sprite;
	/// <summary>
	/// The circle under the professor's hand that marks a tap target; off until shown.
	/// </summary>
	public tk2dSprite circleSprite;
	public TextMeshPro textMesh;
	public TrailRenderer trail;
	/// <summary>
	/// Keeps the marker with the game camera's holder, so it turns with the stage on a flip.
	/// </summary>
	public TransformLink transLink;
	public TransformOrientationReactor transReactor;

	/// <summary>
	/// Shows the marker for a point of the stage. With placeAtPosition it stands on the point;
	/// otherwise it stays where it is and its arrow points at it. linkToCamera keeps it with the
	/// game camera.
	/// </summary>
	public void PointToPositionWithText(Vector3 position, string text, bool showText = true, bool placeAtPosition = true, bool linkToCamera = true)
	{
		textMesh.gameObject.SetActive(showText);
		textMesh.text = text;

		if (placeAtPosition)
		{
			transform.position = position;
		}
		else
		{
			Vector3 direction = position - transform.position;
			sprite.transform.parent.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		}

		transLink.linkTo = GameCamera.instance.holder;
		transLink.enabled = linkToCamera;
	}
}

using UnityEngine;
using DG.Tweening;

/// <summary>
/// Base for the items lying on the stage. An item is collected once: a heroine who touches it in
/// Action mode, or anything that moves onto its cell in Puzzle mode, takes it off the grid and the
/// spawner's list. A thrown object collects for the girl who threw it; anything else that is not a
/// heroine counts as an enemy collecting it.
/// </summary>
public abstract class Collectible : MonoBehaviour
{
	/// <summary>
	/// Seconds an item takes to fly to its place on the GUI.
	/// </summary>
	public float moveToGUIDuration;

	[HideInInspector] public bool collected;

	/// <summary>
	/// While set the item cannot be collected, e.g. while it is still bouncing out of an enemy.
	/// </summary>
	[HideInInspector] public bool ignoreCollect;

	protected GameGridObject gridObject;

	/// <summary>
	/// The layer the item had before a flight moved it onto the UI layer; -1 when it has not
	/// flown.
	/// </summary>
	private int layerBeforeGUI = -1;

	#region Unity Functions

	protected virtual void Start()
	{
		gridObject = GetComponent<GameGridObject>();
	}

	/// <summary>
	/// Items are pooled, so a reused item starts uncollected.
	/// </summary>
	protected virtual void OnEnable()
	{
		collected = false;
	}

	protected virtual void OnDisable()
	{
		if (layerBeforeGUI >= 0)
		{
			gameObject.SetLayerRecursively(layerBeforeGUI);
			layerBeforeGUI = -1;
		}
	}

	/// <summary>
	/// In Action mode a heroine picks the item up by touching it.
	/// </summary>
	protected virtual void OnTriggerEnter2D(Collider2D other)
	{
		if (GameModeManager.instance.gameMode != GameMode.Action)
		{
			return;
		}

		PPGirl ppGirl = other.GetComponent<PPGirl>();
		if (ppGirl != null && !ppGirl.isDead)
		{
			Collect(ppGirl);
		}
	}

	#endregion

	#region Public Functions

	/// <summary>
	/// actor is what reached the item; ppgThrownBy, when set, is the girl who threw it and gets the
	/// item instead.
	/// </summary>
	public void Collect(Actor actor, PPGirl ppgThrownBy = null)
	{
		if (collected || ignoreCollect)
		{
			return;
		}

		collected = true;

		// The cell is freed first, so a mover swapping onto it finds it empty.
		PuzzleModeController.instance.RemoveGameGridObject(gridObject);
		SpawnerManager.RemoveCollectible(gameObject);

		Actor collector = (ppgThrownBy != null) ? ppgThrownBy : actor;

		if (collector is PPGirl)
		{
			OnPlayerCollect(collector);
		}
		else
		{
			OnEnemyCollect(collector);
		}
	}

	#endregion

	#region Protected Functions

	protected abstract void OnPlayerCollect(Actor actor);

	protected abstract void OnEnemyCollect(Actor actor);

	/// <summary>
	/// Called when a flight started by MoveToGUIPosition ends; by default the item goes back to the
	/// pool.
	/// </summary>
	protected virtual void MoveComplete()
	{
		ObjectPool.PoolObject(gameObject);
	}

	/// <summary>
	/// Flies the item to a position given in the GUI camera's world. With toGUISpace the item is
	/// first moved onto the UI layer at the place it shows on screen, so it flies in front of the
	/// stage; otherwise it stays in the stage and flies to the point under the GUI position.
	/// tweensToJoin run alongside the flight, which starts after delay seconds; MoveComplete is
	/// called at its end.
	/// </summary>
	protected void MoveToGUIPosition(Vector3 guiPosition, float delay, bool toGUISpace, Tweener[] tweensToJoin)
	{
		Camera gameCamera = GameCamera.instance.cameraUnity;
		Camera guiCamera = GameUI.instance.cameraUnity;
		Vector3 targetPosition = guiPosition;

		if (toGUISpace)
		{
			layerBeforeGUI = gameObject.layer;
			gameObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));

			Vector3 guiStart = gameCamera.WorldToOtherCameraWorldPoint(guiCamera, transform.position);
			guiStart.z = guiPosition.z;
			transform.position = guiStart;
		}
		else
		{
			targetPosition = guiCamera.WorldToOtherCameraWorldPoint(gameCamera, guiPosition);
			targetPosition.z = transform.position.z;
		}

		Sequence sequence = DOTween.Sequence();
		sequence.Insert(delay, transform.DOMove(targetPosition, moveToGUIDuration).SetEase(Ease.InQuad));

		if (tweensToJoin != null)
		{
			foreach (Tweener tween in tweensToJoin)
			{
				sequence.Insert(0, tween);
			}
		}

		sequence.OnComplete(MoveComplete);
	}

	#endregion
}

/*
 * Drops an enemy from off-screen onto its home position with a DOTween move, then plays an impact
 * sound, shakes the camera and returns to idle. The state is registered as non-idle from Enter
 * until Exit.
 */
using UnityEngine;
using DG.Tweening;

public class SpawnMojoPiece_Behavior : State 
{
	public EnemyActor actor;

	public SpawnMojoPiece_Behavior(Actor actor)
	{
		this.actor = (EnemyActor) actor;
	}

	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);

		actor.CancelChosenToAct();
		actor.animationController.Play ("Idle");

		float startY = 0f;

		// Portrait starts 1000 units above the grid. Upside-down portrait starts 1000 units below
		// the grid's bottom edge (position.y minus height). Any other orientation starts at y = 0.
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait)
		{
			startY = GameGrid.instance.transform.position.y + 1000f;
		}
		else if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown)
		{
			startY = GameGrid.instance.transform.position.y - GameGrid.instance.height - 1000f;
		}

		actor.transform.position = new Vector3(actor.transform.position.x, startY, actor.transform.position.z);

		Vector3 worldTarget = actor.GetComponent<GameGridObject>().homePosition;

		float randDelay = Random.Range(0f, 0.4f);

		// SetSpeedBased makes 1000 a speed in units per second rather than a duration. InQuint
		// makes the piece speed up as it falls, and the 0 to 0.4 s random delay staggers the
		// pieces.
		actor.transform.DOMove(worldTarget, 1000).SetEase(Ease.InQuint).SetSpeedBased().SetDelay(randDelay).OnComplete(OnMoveComplete);
	}

	private void OnMoveComplete()
	{
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_mojo_robotobjectsfallfromsky", GFAudioManager.SFX_GROUP);

		CameraShake.instance.SetPositionIntensity(10f, 10f, 0f, 0.875f, Vector3.zero);

		ChangeState(PPGirlAIStateNames.IDLE);
	}

	public override void Exit()
	{
		PuzzleModeController.RemoveNonIdleState(this);
	}
	
	#region implemented abstract members of State
	public override void Update ()
	{

	}
	
	public override void LateUpdate ()
	{

	}
	#endregion
}

using UnityEngine;

public class MovementAnimationHelper : MonoBehaviour 
{
	Actor actor;
	Vector3 curPos;
	Vector3 lastPos;
	float lastcheck;
	float minMoveDistance = .09f;
	float minVelocity = .1f;
	Rigidbody2D rigidbody;
	void Start ()
	{
		this.actor = this.gameObject.GetComponent<Actor>();
		this.rigidbody = this.gameObject.GetComponent<Rigidbody2D>();
	}
	
	void LateUpdate ()
	{
		//this was initially here to do random sprite switching when an actor comes to Idle... but this always executes when the exitstage behavior is in use
		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			// In Puzzle mode, a body that is not exiting the stage is pinned each frame. Facing
			// follows horizontal speed only, with Portrait counting as positive.
			if (this.rigidbody != null)
			{
				if (actor.stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
				{
					rigidbody.velocity = Vector2.zero;
				}
				else
				{
					if (rigidbody.velocity.x > minVelocity)
						actor.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ? 1 : -1;
					else if (rigidbody.velocity.x < -minVelocity)
						actor.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ? -1 : 1;
				}
			}
			// In Puzzle mode lastPos is not updated, so the first check after leaving Puzzle
			// compares against an older position.
			return;
		}
		
		this.lastcheck = Time.time;
		this.curPos = transform.position;
		//Idle animation restarts over and over when standing next to someone
		//check that the curPos is different and greater than lastpos

		if(curPos == lastPos)
		{
			if(this.actor.stateMachine.CurrentBehaviorType == AIBehaviorType.Idle && this.actor.stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
			{
				//Idle will play on standing still
				if(actor.animationController.currentClip.name != "Idle" || actor.animationController.currentClip.name != "Idle2")
				{
					// An actor standing still only falls back to Idle once Run is past frame 22.
					if(this.actor.animationController.currentClip.name == "Run" && this.actor.animationController.animator.currentFrame > 22)
					{
						this.actor.animationController.Play("Idle", true);
					}
				}
			}
		}
		else if(Mathf.Abs((curPos - lastPos).y)  > minMoveDistance || Mathf.Abs((curPos - lastPos).x) > minMoveDistance)
		{			
			if(this.actor.stateMachine.CurrentBehaviorType == AIBehaviorType.Idle || this.actor.animationController.currentClip.name.Contains("Idle"))
			{
				if(actor.animationController.currentClip.name != "Run" && this.actor.animationController.currentClip.name != "Transition")
				{
					this.actor.animationController.Play("Run", true);
					// Facing here follows the sign of the y step, not x. A y step of exactly zero
					// gives Sign = 1.
					this.actor.FacingDirection = (int)Mathf.Sign(curPos.y - lastPos.y);
					this.actor.FacePosition(curPos + new Vector3(curPos.x,(int)Mathf.Sign(curPos.y - lastPos.y) ,curPos.z));
				}
			}
		}
		lastPos = curPos;

		//Changing the facing direction if velocity in that direction is more than the minimum velocity
		if (this.rigidbody != null)
		{
			//the rigidbody replaces the quick position checks above when using the run behavior.. We can switch to it if possible everywhere
			if (actor.animationController.currentClip.name.Contains("Run")|| actor.animationController.currentClip.name.Contains("Walk"))
			{
				// Facing follows y velocity beyond ±0.1. LandscapeLeft flips the sign, so moving
				// up faces -1 there and +1 in every other orientation.
				if (rigidbody.velocity.y > minVelocity)
					actor.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;
				else if (rigidbody.velocity.y < -minVelocity)
					actor.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? 1 : -1;
			}
		}
	}
}

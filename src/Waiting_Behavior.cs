/*
 * Manages a PPGirl who is waiting in place. Entering stamps the timing fields, stops her physics
 * move and starts a one-second check that replays idle_action if it is still the current clip.
 * Exiting clears the target, zeroes her velocity, starts DelayRenableOtherPPGirlCollisions on the
 * girl and stops that check. Each update does nothing once the level is won or lost. Otherwise it
 * zeroes her velocity when the parent has no PhysicsMove and joystick mode is off.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Waiting_Behavior : AIBehavior {

	private PPGirl ppGirl;
	private Collider2D[] hits;

	private List<Transform> possibleTargets;
	private List<CircleCollider2D> possibleTargetRanges;

	private Transform _target;
	private float lastTargetCheck;
	private float lastMoveToSelectedGirl;
	private float lastMoveToSelectedGirlArrival;
	private float moveToSelectedGirlDelay;
	/// <summary>
	/// These flags are static, so every instance shares them.
	/// </summary>
	public static bool ignoreMoveToGirl = true;
	public static bool ignoreFollow;


	private float lastTargetCheckDelay = 5f;
	private float moveToSelectedGirlDelayMin = 2f;
	private float moveToSelectedGirlDelayMax = 4f;
	private float moveToForceAfterTime = 1f;
	private float moveToRestTime = 5f;
	private float maxDistanceFromSelectedGirl = 180f;
	private float lineOfSightLength = 80f;
	private float minEnterTimeToGroupDashAfterAttack = 3f;

	protected override void Awake(){
		hits = new Collider2D[10];
		possibleTargets = new List<Transform>();
		possibleTargetRanges = new List<CircleCollider2D>();
	}

	protected override void Start(){
		base.Start();
		// The delay is chosen once per instance, between 2 and 4 seconds.
		moveToSelectedGirlDelay = Random.Range (moveToSelectedGirlDelayMin, moveToSelectedGirlDelayMax);
		lastMoveToSelectedGirlArrival = Time.time;
		ppGirl = actor as PPGirl;
	}


	/// <summary>
	/// Execute this state's behavior
	/// </summary>
	protected override void EnterBehavior(params object[] parameters){
		lastTargetCheck = Time.time;
		lastMoveToSelectedGirl = Time.time;
		enterTime = Time.time;

		ppGirl.StopPhysicsMove ();

		// Started by name so that ExitBehavior can stop it by name.
		StartCoroutine ("CheckForIdleAnimation");
	}

	private IEnumerator CheckForIdleAnimation(){

		yield return new WaitForSeconds (1.0f);

		if (ppGirl.animationController.currentClip.name.Equals ("idle_action")) {
			ppGirl.animationController.Play ("idle_action", true);
		}
	}

	/// <summary>
	/// Lists candidate cells around the selected girl, with x from -1 to 1 and y from -2 to 2. It
	/// skips y 0 and the column equal to the orientation offset (1, or -1 in LandscapeRight), which
	/// leaves at most 8 cells. Cells out of bounds, or equal to this girl's cell or another girl's
	/// cell, are then dropped.
	/// </summary>
	private List<Point> ValidMovePoints(){
		Point currentGameGridPos = GameGrid.instance.grid.WorldToGridPosition (PPGirlSelector.CurrentlySelectedGirl.transform.position);

		Point possibleThreatPosition = GameGrid.instance.grid.WorldToGridDirection (ppGirl.transform.position);

		Point otherPPGirlPosUp = GameGrid.instance.grid.WorldToGridDirection (ppGirl.transform.position);

		// When several other girls qualify, the last one in PPGirlsObjs sets the excluded cell. If
		// none qualify, it stays as this girl's own cell.
		for( int n = 0; n  < ppGirl.ppGirlController.PPGirlsObjs.Length; n++ )
		{
			GameObject obj = ppGirl.ppGirlController.PPGirlsObjs[n];
			if (obj != ppGirl.gameObject && ! obj.GetComponent<PPGirl>().isSelected() && !obj.GetComponent<PPGirl>().isDead) {
				otherPPGirlPosUp = GameGrid.instance.grid.WorldToGridDirection (obj.transform.position);
			}
		}

		int screenOrientationOffset = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ? -1 : 1;
		List<Point> points = new List<Point> ();
		for (int x = -1; x <= 1; x++) {
			for (int y = -2; y <= 2; y++) {
				if (x == screenOrientationOffset || y == 0)
				{
					continue;
				}

				Point pGrid = new Point (currentGameGridPos.x + x, currentGameGridPos.y + y);

				if (GameGrid.instance.IsGridPositionInBounds (pGrid, false) && !possibleThreatPosition.Equals (pGrid) && !otherPPGirlPosUp.Equals (pGrid)) {
					points.Add (pGrid);
				}
			}			
		}

		return points;
	}

	/// <summary>
	/// Update this state
	/// </summary>
	/// 
	protected override void UpdateBehavior(){

		if (SpawnerManager.instance.LevelWonOrLost ()) {
			return;
		}			
			
			//NOT MOVING, SET VEL TO 0
		if( transform.parent.gameObject.GetComponent<PhysicsMove>() == null){

			if(!GameSettings.instance.joystickMode){
				ppGirl.GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
			}
		}

	}

	/// <summary>
	/// is called when the selected ppGirl notifies us that we have reached our target.
	/// </summary>
	void ReachedTarget (bool hitStageCollider)
	{
		// Called when the girl arrives. It stamps the arrival time, ends the float animation into
		// idle_action, stops her and starts DelayRenableOtherPPGirlCollisions on her.
		lastMoveToSelectedGirlArrival = Time.time;
		ppGirl.animationController.Play ("float_outro", true);
		ppGirl.animationController.AddToQueue ("idle_action");

		ppGirl.gameObject.GetComponent<Rigidbody2D> ().velocity = Vector2.zero;

		ppGirl.StartCoroutine("DelayRenableOtherPPGirlCollisions");
	}

	protected override void LateUpdateBehavior(){
	}

	protected override void ExitBehavior(){
		_target = null;
		ppGirl.gameObject.GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
		ppGirl.StartCoroutine("DelayRenableOtherPPGirlCollisions");

		StopCoroutine ("CheckForIdleAnimation");
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Moves its object along a path by driving the Rigidbody2D's velocity, one waypoint after
/// another, and reports the end through a callback whose argument says whether a stage collider
/// stopped the move. Added on demand by movers and removed by Actor.StopPhysicsMove; a finished
/// move leaves the component idle for the next one.
/// </summary>
public class PhysicsMove : MonoBehaviour
{
	/// <summary>
	/// When set, stage colliders neither block the move nor are routed around.
	/// </summary>
	public bool ignoreStageColliders;

	/// <summary>
	/// With acceleration the speed grows from zero to full over this many seconds.
	/// </summary>
	private const float AccelerationTime = 0.1f;

	private Rigidbody2D body;
	private Collider2D ownCollider;

	private List<Vector3> path = new List<Vector3>();
	private int pathIndex;

	private float moveSpeed;
	private float currentSpeed;
	private Action<bool> onFinished;

	private bool moving;
	private bool usePathing;
	private bool overrideLastPathPoint;
	private bool useAcceleration;
	private bool useDistanceTraveled;

	private float distanceToTravel;
	private float distanceTraveled;

	private bool madeTrigger;
	private bool originalIsTrigger;

	void Awake()
	{
		body = GetComponent<Rigidbody2D>();
		ownCollider = GetComponent<Collider2D>();
	}

	void OnDestroy()
	{
		RestoreTrigger();
	}

	#region Public Functions

	/// <summary>
	/// usePathing routes around stage colliders in the way (the last point is kept inside the grid
	/// unless overrideLastPathPoint); makeTrigger turns the collider into a trigger for the move;
	/// useAcceleration eases the speed in; useDistanceTraveled ends the move once the path's length
	/// has been covered even if the body was pushed off it.
	/// </summary>
	public void MoveToPosition(Vector3 targetPosition, float speed, Action<bool> onCompleteCallback, bool usePathing = true, bool makeTrigger = false, bool overrideLastPathPoint = false, bool useAcceleration = true, bool useDistanceTraveled = false)
	{
		List<Vector3> points = new List<Vector3>();
		points.Add(targetPosition);
		MoveOnPath(points, speed, onCompleteCallback, usePathing, makeTrigger, overrideLastPathPoint, useAcceleration, useDistanceTraveled);
	}

	public void MoveOnPath(List<Vector3> points, float speed, Action<bool> onCompleteCallback, bool usePathing = true, bool makeTrigger = false, bool overrideLastPathPoint = false, bool useAcceleration = true, bool useDistanceTraveled = false)
	{
		RestoreTrigger();

		moveSpeed = speed;
		onFinished = onCompleteCallback;
		this.usePathing = usePathing;
		this.overrideLastPathPoint = overrideLastPathPoint;
		this.useAcceleration = useAcceleration;
		this.useDistanceTraveled = useDistanceTraveled;

		BuildPath(points);

		if (makeTrigger && ownCollider != null)
		{
			originalIsTrigger = ownCollider.isTrigger;
			ownCollider.isTrigger = true;
			madeTrigger = true;
		}

		currentSpeed = useAcceleration ? 0f : moveSpeed;
		moving = path.Count > 0;
	}

	/// <summary>
	/// Keeps the running move, speed and callback, but heads for a new end point (a chaser whose
	/// target moved).
	/// </summary>
	public void RecalculatePath(Vector3 newTargetPosition)
	{
		if (!moving)
		{
			return;
		}

		List<Vector3> points = new List<Vector3>();
		points.Add(newTargetPosition);
		BuildPath(points);
		moving = path.Count > 0;
	}

	/// <summary>
	/// Replaces the callback of the running move; null ends it silently.
	/// </summary>
	public void UpdateOnFinishedCallback(Action<bool> onCompleteCallback)
	{
		onFinished = onCompleteCallback;
	}

	#endregion

	void FixedUpdate()
	{
		if (!moving)
		{
			return;
		}

		float deltaTime = Time.deltaTime;
		if (deltaTime <= 0f)
		{
			return;
		}

		if (useAcceleration)
		{
			currentSpeed = Mathf.Min(moveSpeed, currentSpeed + moveSpeed * deltaTime / AccelerationTime);
		}

		Vector2 position = transform.position;
		Vector2 toWaypoint = (Vector2)path[pathIndex] - position;
		float distanceToWaypoint = toWaypoint.magnitude;
		float step = currentSpeed * deltaTime;
		Vector2 direction = distanceToWaypoint > 0f ? toWaypoint / distanceToWaypoint : Vector2.zero;

		if (!ignoreStageColliders && distanceToWaypoint > 0f)
		{
			RaycastHit2D hit = Physics2D.Raycast(position, direction, Mathf.Min(step, distanceToWaypoint), LayerMask.GetMask("StageCollider"));
			// A body that starts inside a stage collider (coming in from off stage) is let out.
			if (hit.collider != null && hit.distance > 0f)
			{
				SetPosition(position + direction * hit.distance);
				Finish(true);
				return;
			}
		}

		if (distanceToWaypoint <= step)
		{
			SetPosition(path[pathIndex]);
			distanceTraveled += distanceToWaypoint;
			pathIndex++;

			if (pathIndex >= path.Count)
			{
				Finish(false);
			}
			return;
		}

		distanceTraveled += step;
		if (useDistanceTraveled && distanceTraveled >= distanceToTravel)
		{
			body.velocity = Vector2.zero;
			Finish(false);
			return;
		}

		body.velocity = direction * currentSpeed;
		if (body.isKinematic)
		{
			// A kinematic body ignores its velocity, so it is stepped directly.
			body.MovePosition(position + direction * step);
		}
	}

	private void BuildPath(List<Vector3> points)
	{
		path.Clear();
		pathIndex = 0;

		Vector3 from = transform.position;
		for (int i = 0; i < points.Count; i++)
		{
			Vector3 to = points[i];
			if (usePathing && i == points.Count - 1 && !overrideLastPathPoint)
			{
				to = GameGrid.instance.ClampPositionInGrid(to);
			}
			to.z = from.z;

			if (usePathing && !ignoreStageColliders)
			{
				AddRouteAroundStageColliders(from, to);
			}
			else
			{
				path.Add(to);
			}
			from = to;
		}

		distanceToTravel = 0f;
		distanceTraveled = 0f;
		Vector3 last = transform.position;
		foreach (Vector3 point in path)
		{
			distanceToTravel += Vector2.Distance(last, point);
			last = point;
		}
	}

	/// <summary>
	/// A straight line when it is clear; otherwise an L-shaped route through one of the two corners
	/// of the box spanned by the ends, whichever is clear; otherwise the straight line, which then
	/// ends at the collider.
	/// </summary>
	private void AddRouteAroundStageColliders(Vector3 from, Vector3 to)
	{
		if (!StageColliderBetween(from, to))
		{
			path.Add(to);
			return;
		}

		Vector3[] corners = { new Vector3(to.x, from.y, from.z), new Vector3(from.x, to.y, from.z) };
		foreach (Vector3 corner in corners)
		{
			if (!StageColliderBetween(from, corner) && !StageColliderBetween(corner, to))
			{
				path.Add(corner);
				path.Add(to);
				return;
			}
		}

		path.Add(to);
	}

	private bool StageColliderBetween(Vector3 from, Vector3 to)
	{
		Vector2 line = (Vector2)(to - from);
		if (line.magnitude <= 0f)
		{
			return false;
		}

		RaycastHit2D hit = Physics2D.Raycast(from, line.normalized, line.magnitude, LayerMask.GetMask("StageCollider"));
		return hit.collider != null && hit.distance > 0f;
	}

	private void SetPosition(Vector3 position)
	{
		body.velocity = Vector2.zero;
		transform.position = new Vector3(position.x, position.y, transform.position.z);
	}

	/// <summary>
	/// The move is over before the callback runs, so the callback may start another move here or
	/// remove this component.
	/// </summary>
	private void Finish(bool hitStageCollider)
	{
		moving = false;
		body.velocity = Vector2.zero;
		RestoreTrigger();

		Action<bool> callback = onFinished;
		onFinished = null;
		if (callback != null)
		{
			callback(hitStageCollider);
		}
	}

	private void RestoreTrigger()
	{
		if (madeTrigger && ownCollider != null)
		{
			ownCollider.isTrigger = originalIsTrigger;
		}
		madeTrigger = false;
	}
}

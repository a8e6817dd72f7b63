/*
 * Drives a beam sprite that grows to full width, damages whatever it covers at a set interval,
 * then shrinks back and deactivates itself. FireLaser stores the firing settings and starts
 * LaserSequence, which runs the damage loop alongside the grow, hold and shrink steps and ends
 * with the completion callback. Each damage tick uses an overlap test over the collider's bounds
 * in Action mode, or otherwise a walk along grid cells. SetLaserDirection and
 * SetIgnoreCollisionChecking can change a beam while it runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LaserProjectile : MonoBehaviour, ISortable
{
	////////////////////////////////////////////////////////////////////////
	// 	MEMBER VARS
	////////////////////////////////////////////////////////////////////////	
	public float maxXSize;
	public string[] damageLayers;
	public bool isEnemyLaser;

	private float damage;
	private int direction;
	private float knockbackSpeed;
	private bool laserActive;
	private System.Action callbackOnComplete;
	private tk2dSlicedSprite sprite;
	private Collider2D colliderLaser;
	
	private float damageTickTime = 0.2f;
	private float minXSize = 75f;

	private bool ignoreCollisionChecking;
	private int pushbackChecks;

	/// <summary>
	/// Grid objects already damaged this firing; the list is cleared when the sequence ends, so
	/// puzzle targets are hit once per shot.
	/// </summary>
	private List<GameObject> previouslyHitPuzzle = new List<GameObject>();
	
	/// <summary>
	/// Used by enemy lasers only: maps a collider to the time before which it cannot be damaged
	/// again.
	/// </summary>
	private Dictionary<Collider2D, float> previouslyHit = new Dictionary<Collider2D, float>();
	private float previouslyHitRemovalTime = 1.8f;

	////////////////////////////////////////////////////////////////////////
	// 	FUNCTIONS
	////////////////////////////////////////////////////////////////////////
	// INHERITED Functions
	void Update()
	{
		// Pressing L fires with fixed values (1 damage, 2 seconds, direction 1, no knockback),
		// snaps the beam to its grid cell and tilts it 45 degrees. The rotation is set after
		// FireLaser because FireLaser resets it to identity.
		if(Input.GetKeyDown(KeyCode.L))
		{
			FireLaser(1f, 2f, 1, 0f, 0.2f, null);
			transform.position = GameGrid.instance.grid.GridToWorldPosition(GameGrid.instance.grid.WorldToGridPosition(transform.position));
			transform.rotation = Quaternion.Euler(0f, 0f, -45f);
		}
	}
	
	public void FireLaser(float damageToDeal, float fireDuration, int laserDirection, float knockbackSpeed, float damageInterval = 0.2f, System.Action callbackOnLaserFinished = null)
	{
		damage = damageToDeal;
		direction = laserDirection;
		this.knockbackSpeed = knockbackSpeed;
		callbackOnComplete = callbackOnLaserFinished;
		damageTickTime = damageInterval;
		
		// Only the sign of the x scale changes, mirroring the sprite: direction -1 with scale 3
		// gives -3.
		transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * laserDirection, transform.localScale.y, transform.localScale.z);
		transform.localRotation = Quaternion.identity;
		
		// Components are looked up on first firing; SetSortingOrder uses sprite, so it needs a
		// prior FireLaser call.
		if(sprite == null)
		{
			sprite = GetComponent<tk2dSlicedSprite>();
		}	
		
		if(colliderLaser == null)
		{
			colliderLaser = GetComponent<Collider2D>();
		}
		
		StartCoroutine(LaserSequence(fireDuration));
	}

	private IEnumerator LaserSequence(float duration)
	{
		laserActive = true;

		// Started without waiting, so damage ticks run during the grow, hold and shrink steps and
		// stop once laserActive is cleared.
		StartCoroutine(DamageSequence());

		yield return StartCoroutine(ExtendLaser());

		yield return new WaitForSeconds(duration);

		yield return StartCoroutine(ExtendLaser(true));

		if(callbackOnComplete != null)
		{
			callbackOnComplete();
		}
		
		previouslyHitPuzzle.Clear();

		laserActive = false;

		// Deactivating the object also stops any coroutine still running on it.
		gameObject.SetActive(false);
	}

	private IEnumerator DamageSequence()
	{
		while(laserActive)
		{
			if(!ignoreCollisionChecking)
			{
				if(GameModeManager.instance.gameMode == GameMode.Action)
				{
					CheckForCollision();
				}
				else
				{
					CheckCollisionPuzzle();
				}
				
			}

			yield return new WaitForSeconds(damageTickTime);
		}
	}

	private IEnumerator ExtendLaser(bool retractLaser = false)
	{
		float currentLerp = 0f;
		float lerpTime = 0.1f;
		float t = 0f;
		
		float startingXSize = sprite.dimensions.x;
		float endingXSize = retractLaser ? minXSize : maxXSize;

		// Reaches the target width in 0.1 seconds whatever the frame length; at 60 frames a second
		// that is about six frames. currentLerp is clamped so the last step lands exactly on t =
		// 1.
		while(t < 1f)
		{
			currentLerp += Time.deltaTime;
			currentLerp = currentLerp > lerpTime ? lerpTime : currentLerp;
			t = currentLerp / lerpTime;
			
			sprite.dimensions = new Vector2(Mathf.Lerp(startingXSize, endingXSize, t), sprite.dimensions.y);

			yield return null;
		}
	}

	private void CheckForCollision()
	{
		Vector2 topLeft = new Vector2(colliderLaser.bounds.center.x - colliderLaser.bounds.extents.x, colliderLaser.bounds.center.y + colliderLaser.bounds.extents.y);
		Vector2 bottomRight = new Vector2(colliderLaser.bounds.center.x + colliderLaser.bounds.extents.x, colliderLaser.bounds.center.y - colliderLaser.bounds.extents.y);

		Debug.DrawLine(topLeft, bottomRight, Color.magenta);

		// Counts 1 to 20 and then resets to 0, so the value 20, which adds an upward push of 25,
		// comes up once every 21 checks. CheckCollisionPuzzle reads this value but never advances
		// it.
		pushbackChecks++;

		if(pushbackChecks > 20)
		{
			pushbackChecks = 0;
		}

		// The area is the axis-aligned bounds of the collider, so a tilted beam tests the box
		// around it.
		Collider2D[] hitSomeEnemies = Physics2D.OverlapAreaAll(topLeft, bottomRight, LayerMask.GetMask(damageLayers));

		foreach(Collider2D col in hitSomeEnemies)
		{
			if(col != null)
			{
				// Only deal damage to things that have not been previously hit
				if(isEnemyLaser)
				{
					// A first hit records the next allowed time, and later hits inside the 1.8
					// second window are skipped; for example, a hit at 3.0 means no damage again
					// before 4.8. Non-enemy lasers have no such limit and damage on every tick.
					if(!previouslyHit.ContainsKey(col))
					{
						previouslyHit.Add(col, Time.time + previouslyHitRemovalTime);
					}
					else 
					{
						if(Time.time < previouslyHit[col])
						{
							continue;
						}

						previouslyHit[col] = Time.time + previouslyHitRemovalTime;
					}
				}

				Vector2 additionalForce = pushbackChecks == 20 ? new Vector2(0f, 25f) : Vector2.zero;
				// Facing is flipped when the device is in LandscapeRight.
				int facingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ? -1 : 1;
				int facing = direction * facingDirection;

				// Colliders off the Attackable layer are damaged through a ReactToDamage on
				// themselves or a parent.
				if(col.gameObject.layer != LayerMask.NameToLayer("Attackable"))
				{
					//Enemies
					ReactToDamage reactScript = col.GetComponentInParent<ReactToDamage>();
	
					if(reactScript != null)
					{
						reactScript.React(new DamageInfo(damage, additionalForce, facing, knockbackSpeed, null, DamageType.Laser));
					}
				}
				else
				{
					
					ReactToDamage reactScript = col.GetComponentInParent<ReactToDamage>();
					if(reactScript != null && reactScript is ReactToDamageElectricBox)
					{
						reactScript.React(new DamageInfo(damage, additionalForce, facing, knockbackSpeed, null, DamageType.Laser));
						// Continues to the next collider once the electric box has reacted.
						continue;
					}
					
					// Other Attackable colliders take damage through Health on the collider
					// itself.
					Health healthScript = col.GetComponent<Health>();
					
					if(healthScript != null)
					{
						healthScript.TakeDamage(new DamageInfo(damage, additionalForce, facing, knockbackSpeed, null, DamageType.Laser));
					}
				}
			}
		}

		return;
	}
	
	private void CheckCollisionPuzzle()
	{
		Grid2D gridPuzzle = GameGrid.instance.grid;
		
		Point gridToCheck = gridPuzzle.WorldToGridPosition(transform.position);
		
		// Degrees to radians: a right-facing beam rotated 90 degrees gives the unit vector (0, 1).
		Vector2 centerPos = new Vector2(Mathf.Cos((transform.eulerAngles.z / 360) * 2 * Mathf.PI), Mathf.Sin((transform.eulerAngles.z / 360) * 2 * Mathf.PI)) * direction;
		
		// The end point is the beam's direction scaled by its current sprite width, and every grid
		// cell on the line between start and end is checked.
		Point dirPoint = gridPuzzle.WorldToGridPosition(transform.position + (Vector3)centerPos * sprite.dimensions.x);
		
		List<Point> pointPath = new List<Point>(Grid2D.GetPointsBetweenTwoPoints(gridToCheck.x, gridToCheck.y, dirPoint.x, dirPoint.y));
		
		for(int point = 0; point < pointPath.Count; point++)
		{
			if(GameGrid.instance.IsGridPositionInBounds(pointPath[point]))
			{
				GameGridObject gridObj = GameGrid.instance.GetObjectAtGridPosition(pointPath[point]);
				
				if(gridObj != null)
				{
					foreach(string layer in damageLayers)
					{
						if(gridObj.gameObject.layer == LayerMask.NameToLayer(layer))
						{
							ReactToDamage reactScript = gridObj.GetComponentInParent<ReactToDamage>();
							
							if(reactScript != null && !previouslyHitPuzzle.Contains(gridObj.gameObject))
							{
								previouslyHitPuzzle.Add(gridObj.gameObject);
								
								Vector2 additionalForce = pushbackChecks == 20 ? new Vector2(0f, 25f) : Vector2.zero;
								int facingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ? -1 : 1;
								int facing = direction * facingDirection;
								
								reactScript.React(new DamageInfo(damage, additionalForce, facing, knockbackSpeed, null, DamageType.Laser));
							}
							
							// Stops at the first matching layer, whether or not the object was
							// damaged.
							break;
						}
					}
				}
			}
		}
	}
	
	public void SetLaserDirection(int newDirection)
	{
		direction = newDirection;
		
		transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * direction, transform.localScale.y, transform.localScale.z);
	}

	public void SetIgnoreCollisionChecking(bool ignore)
	{
		ignoreCollisionChecking = ignore;
	}
	
	////////////////////////////////////////
	//		Begin ISortable Functions
	////////////////////////////////////////
	#region ISortable implementation
	public virtual void SetSortingOrder(int sortingOrder)
	{
		sprite.SortingOrder = sortingOrder;
	}
	#endregion
}

/*
 * Drives a pooled mortar shell: InitializeProjectile tweens it linearly to a grid tile, and on
 * arrival it shakes the camera, spawns a hit particle, deals damage and returns to the object
 * pool. In Action mode damage covers a circle; in other modes only the object on the target tile
 * is hit. Completion callbacks collect in the onComplete event and are cleared in Die and
 * OnDisable, so a reused instance never fires a previous shot's callbacks. InitializeProjectile
 * reads transform.position, so the projectile must be placed before it is called.
 */
using UnityEngine;
using System.Collections;
using System;
using DG.Tweening;
using System.Collections.Generic;

public class MortarProjectile : MonoBehaviour, ISortable
{
		public Collider2D collider2d;
		public tk2dSprite sprite;
		public AEControllerTk2d animationController;
		private Transform target;
		private ProjectileInfo projectileInfo;
		private float damageRadius = 80f;
		private GameMode setGameMode;
		private float distanceTravelled;
		private Vector3 previousPosition;
		private float range;
		private float angleOfMovement;
		private bool movingUp;
		private bool movingDown;
		private Point targetGridPoint;
		private bool checkCamShake;

		private event Action onComplete;

		private void Start()
		{
				// Links this transform to the game camera's holder through TransformLink.
				GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
		}

		private void OnDisable()
		{
				onComplete = null;

				distanceTravelled = 0f;
		}

		/// <summary>
		/// Each call sets damageRadius, so the default of 50 replaces the field's 80 whenever the
		/// argument is omitted.
		/// </summary>
		public void InitializeProjectile(ProjectileInfo projectileInfo, Point targetPoint, float damageRadius = 50f, params Action[] callbacksOnComplete)
		{
				this.projectileInfo = projectileInfo;
				this.target = target;
				this.damageRadius = damageRadius;
				setGameMode = GameModeManager.instance.gameMode;
				

				// Callbacks are added one by one, so passing the same action twice runs it twice.
				foreach (Action callback in callbacksOnComplete)
				{
						onComplete += callback;	
				}

				// Puzzle mode draws the animator at sorting order 99; every other mode uses 0.
				if (setGameMode == GameMode.Puzzle)
						animationController.animator.SetSortingOrder(99);
				else
						animationController.animator.SetSortingOrder(0);

				previousPosition = transform.position;
				distanceTravelled = 0f;

				targetGridPoint = targetPoint;

				if (target != null)
				{
						targetGridPoint = GameGrid.instance.grid.WorldToGridPosition(target.position);
				}

				// The grid point is turned back into a world position, so the shell lands on the
				// tile's world position.
				Vector3 targetLocation = GameGrid.instance.grid.GridToWorldPosition(targetGridPoint);

				FacePosition(targetLocation);

				// The flight lasts 0.67 seconds at constant speed, and the tween's OnComplete
				// leads through MoveDownComplete into Die.
				transform.DOMove(targetLocation, 0.67f).SetEase(Ease.Linear).OnComplete(MoveDownComplete);

				movingUp = true;
				movingDown = false;
		}

		private IEnumerator DelayThenMoveDown()
		{
				yield return new WaitForSeconds(1.25f);
		}

		private void MoveDownComplete()
		{
				CameraShake.instance.SetPositionIntensity(15f, 15f, 15f, 0.7f, Vector3.zero);

				Die();
		}


		private void Update()
		{

		}

		private void Die()
		{
				StopAllCoroutines();

				GameObject particle = ObjectPool.GetObjectFromResource("Prefabs/FX/OrangeBasic_Projectile_Hit_Particle", transform.position, true);
				// The particle's x angle is the negative of the shell's z angle, keeping its own y
				// and z; a shell at z = 30 gives a particle x of -30.
				particle.transform.rotation = Quaternion.Euler(new Vector3(-transform.eulerAngles.z, particle.transform.eulerAngles.y, particle.transform.eulerAngles.z));

				// Action mode damages every Player or Attackable collider within damageRadius; other
				// modes hit only the object on the target tile.
				if (GameModeManager.instance.gameMode == GameMode.Action)
				{
						DebugExtension.DebugCircle(transform.position, Vector3.back, Color.cyan, damageRadius, 1f, true);
						Collider2D[] results = Physics2D.OverlapCircleAll(transform.position,damageRadius,LayerMask.GetMask("Player", "Attackable"));
						foreach(Collider2D result in results)
						{
								if(result != null)
								{
										// ReactToDamage takes precedence, so a collider that has
										// both components gets React and never TakeDamage.
										var reactToDamage = result.GetComponent<ReactToDamage>();
										if(reactToDamage != null)
										{
												reactToDamage.React(new DamageInfo(projectileInfo.damage,gameObject,DamageType.None));
										}
										else
										{
												var health = result.GetComponent<Health>();
												if(health != null)
												{
														health.TakeDamage(projectileInfo.damage);
												}
										}
								}
						}
				}
				else
				{
						// The tile is looked up from targetGridPoint, not from where the shell
						// actually stopped.
						var objectAtPosition = GameGrid.instance.GetObjectAtGridPosition(targetGridPoint);

						if (objectAtPosition != null && objectAtPosition.GetComponent<Health>() != null)
						{
								var gameObjectHealth = objectAtPosition.GetComponent<Health>();

								gameObjectHealth.TakeDamage(projectileInfo.damage);
						}
				}

				// Callbacks run after damage is dealt and before the object goes back to the pool.
				if (onComplete != null)
						onComplete();


				onComplete = null;

				ObjectPool.PoolObject(gameObject, false);

		}

		public void FacePosition(Vector3 position)
		{
				var diR = position - transform.position;

				// A zero direction leaves the flip state as it was.
				if (diR == Vector3.zero) return;

				// Landscape orientations decide by the vertical direction and portrait ones by the
				// horizontal direction, each pair mirrored. For example, a target below in
				// LandscapeLeft sets the flip, while in LandscapeRight it clears it. A zero
				// component in the deciding axis matches no branch and leaves the flip unchanged.
				if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.LandscapeLeft)
						&& diR.y != 0)
				{
						if (diR.y <= 0)
						{
								animationController.isFlipped = true;
						}
						else
						{
								animationController.isFlipped = false;
						}
				}
				else if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.LandscapeRight)
						&& diR.y != 0)
				{
						if (diR.y <= 0)
						{
								animationController.isFlipped = false;
						}
						else
						{
								animationController.isFlipped = true;
						}
				}
				//port right
				else if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.Portrait)
						&& diR.x != 0)
				{
						if (diR.x > 0)
						{
								animationController.isFlipped = true;
						}
						else
						{
								animationController.isFlipped = false;
						}
				}
				//port left
				else if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.PortraitUpsideDown)
						&& diR.x != 0)
				{
						if (diR.x > 0)
						{
								animationController.isFlipped = false;
						}
						else
						{
								animationController.isFlipped = true;
						}
				}

		}

		#region implemented abstract members of ISortable

		/// <summary>
		/// Sets the sprite's sorting order, which is separate from the animator order chosen in
		/// InitializeProjectile.
		/// </summary>
		public virtual void SetSortingOrder(int sortingOrder)
		{
				sprite.SortingOrder = sortingOrder;
		}

		#endregion
}

/*
 * Damages enemies inside a circular area over time. Each Update gathers overlapping colliders and
 * tracks every non-spawning enemy with a countdown in two parallel lists. It damages an enemy when
 * its countdown runs out and drops enemies that have left or died. Activate starts the animations
 * and a looping sound; OnDisable clears the tracking and stops that sound. A portrait orientation
 * sets its SelfDestruct time to 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnicornHorn : MonoBehaviour, ISortable
{
	public AEControllerTk2d animationController;
	public float attackInterval = 1f;
	public float damage = 1f;


	[SerializeField, HideInInspector] 
	CircleCollider2D circleCollider2D;

	/// <summary>
	/// A fixed buffer of 10 for OverlapCircleNonAlloc; overlaps beyond that are not reported that
	/// frame.
	/// </summary>
	Collider2D[] results;
	List<EnemyActor> actorResults;
	/// <summary>
	/// enemies and enemyCounters are parallel lists: index i in both belongs to the same enemy, so
	/// they are always added to and removed from together.
	/// </summary>
	List<EnemyActor> enemies;
	List<float> enemyCounters;
	AudioSource loopingSound = null;

	void Awake()
	{
		results = new Collider2D[10];
		actorResults = new List<EnemyActor>();
		enemies = new List<EnemyActor>();
		enemyCounters = new List<float>();

		if (circleCollider2D == null)
			circleCollider2D = GetComponent<CircleCollider2D>();
	}

	void OnEnable () {
		ScreenOrientationManager.instance.OrientationChanged += HandleOrientationChanged;
	}

	void OnDisable () {
		enemies.Clear();
		enemyCounters.Clear();
		if (loopingSound != null) {
			loopingSound.loop = false;
			loopingSound.Stop ();
		}

		ScreenOrientationManager.instance.OrientationChanged -= HandleOrientationChanged;
	}

	void Start () {
		GetComponent<TransformLink>().linkTo = GameCamera.instance.holder;
	}

	public void Activate()
	{
		animationController.Play ("intro");
		animationController.AddToQueue ("loop");
		loopingSound = GFAudioManager.instance.PlayClipFromResources ("Audio/Sound/sfx_bubbles_unicornhorn_loop", GFAudioManager.SFX_GROUP);
		if (loopingSound != null) {
			loopingSound.loop = true;
		}
	}

	void Reset()
	{
		circleCollider2D = GetComponent<CircleCollider2D>(); 
	}

	void HandleOrientationChanged (DeviceOrientation orientation) {
		if(orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown) {
			GetComponent<SelfDestruct>().SetTime(0);
		}
	}

	void Update()
	{
		EnemyActor enemy = null;

		actorResults.Clear();
		int hits = Physics2D.OverlapCircleNonAlloc(transform.position, circleCollider2D.radius, results, LayerMask.GetMask("Enemy", "Attackable"));

		if(hits > 0)
		{
			for( int n = 0; n < hits; n++ )
			{
				enemy = results[n].GetComponent<EnemyActor>();

				if ( enemy != null && enemy.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn)
				{
					actorResults.Add(enemy);

					if( !enemies.Contains(enemy))
					{
						enemies.Add(enemy);
						// A new enemy starts at 0, so it is damaged on its first frame inside the
						// circle. Leaving the circle drops its entry, so coming back also damages
						// it at once.
						enemyCounters.Add(0f);
					}
				}

				if (results [n].GetComponent<ReactToDamageElectricBox>() != null) {
					// Electric boxes take 999 damage on every frame they overlap.
					results [n].GetComponent<ReactToDamageElectricBox>().React (new DamageInfo (999,null,DamageType.None));
				}
			}
		}

		int i = enemies.Count - 1;
		float elapsedTime;
		// Walks backwards so RemoveAt never shifts entries that are still to be visited.
		for(; i >= 0; i-- )
		{
			enemy = enemies[i];

			if( !actorResults.Contains(enemy)){
				enemies.RemoveAt(i);
				enemyCounters.RemoveAt(i);
			}
			else
			{
				elapsedTime = enemyCounters[i];
				elapsedTime -= Time.deltaTime;
				if( elapsedTime <= 0 )
				{
					enemy.health.TakeDamage(damage);

					if (!enemy.health.IsAlive) {
						enemies.RemoveAt (i);
						enemyCounters.RemoveAt (i);
						continue;
					}

					// Adding the interval keeps the overshoot. With attackInterval 1 and a 0.016 s
					// frame, a counter of 0 becomes -0.016, damage is dealt, and the counter
					// becomes 0.984.
					elapsedTime += attackInterval;
				}

				enemyCounters[i] = elapsedTime;
			}
		}
	}

	public void SetSortingOrder (int sortingOrder)
	{
		//noop
	}
}

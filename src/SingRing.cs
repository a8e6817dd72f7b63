using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// The rings of Bubbles' song. Copies of ringSprite come out every spawnInterval seconds, grow to
/// ringEndScale and fade out over ringDuration, until ForceStopSpawning; once the last ring has
/// faded the effect goes back to the pool.
/// </summary>
public class SingRing : MonoBehaviour
{
	/// <summary>
	/// Inactive child that each ring is copied from.
	/// </summary>
	public tk2dSprite ringSprite;

	public float spawnInterval;
	public float ringDuration;
	public float ringEndScale;

	private bool spawning;

	void OnEnable()
	{
		spawning = true;
		StartCoroutine(SpawnRings());
	}

	public void ForceStopSpawning()
	{
		spawning = false;
	}

	IEnumerator SpawnRings()
	{
		while (spawning)
		{
			SpawnRing();
			yield return new WaitForSeconds(spawnInterval);
		}

		yield return new WaitForSeconds(ringDuration);
		ObjectPool.PoolObject(gameObject);
	}

	void SpawnRing()
	{
		tk2dSprite ring = Instantiate(ringSprite.gameObject).GetComponent<tk2dSprite>();
		ring.transform.parent = transform;
		ring.transform.localPosition = ringSprite.transform.localPosition;
		ring.transform.localRotation = ringSprite.transform.localRotation;
		ring.transform.localScale = ringSprite.transform.localScale;
		ring.gameObject.SetActive(true);

		ring.transform.DOScale(Vector3.one * ringEndScale, ringDuration).SetEase(Ease.OutQuad);
		DOTween.ToAlpha(() => ring.color, x => ring.color = x, 0f, ringDuration).SetEase(Ease.InQuad);
		Destroy(ring.gameObject, ringDuration);
	}
}

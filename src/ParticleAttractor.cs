using UnityEngine;
using DG.Tweening;

/// <summary>
/// Pulls an effect's particles into this object, the combo meter's goo jar: the effect's holder
/// flies here and its particles stop on arrival. Each effect pulled in is reported at once to
/// ParticleSystemAttracted.
/// </summary>
public class ParticleAttractor : MonoBehaviour
{
	public event System.Action ParticleSystemAttracted;

	[Tooltip("Seconds the particles take to reach this object")]
	public float attractDuration;

	/// <summary>
	/// The holder must be in the same camera space as this object.
	/// </summary>
	public void AttractParticleSystem(ParticleSystem system, Transform holder)
	{
		holder.DOKill();
		holder.DOMove(transform.position, attractDuration).SetEase(Ease.InQuad).OnComplete(() => { system.Stop(); });

		if(ParticleSystemAttracted != null)
		{
			ParticleSystemAttracted();
		}
	}
}

using UnityEngine;

/// <summary>
/// Hit points of an actor or object. Damage is refused while invincible (bomb damage in Puzzle
/// mode excepted, as ReactToDamageEnemy has it); onDamageTaken fires for every accepted hit, even
/// one of zero damage, then onHealthChanged, and onDeath once when health reaches zero. Health is
/// not refilled on enable: pooled owners revive it themselves.
/// </summary>
public class Health : MonoBehaviour
{
	[SerializeField]
	private float maxHealth;

	private float currentHealth;

	private bool invincible;

	/// <summary>
	/// Invincibility that isInvincible = false does not clear; the super combo holds it on its user
	/// while toggling isInvincible on the whole team.
	/// </summary>
	[HideInInspector]
	public bool isPermanentInvincible;

	/// <summary>
	/// While set, damage never takes the last point of health.
	/// </summary>
	private bool unbeatable;

	/// <summary>
	/// Keeps onDeath to one call per death, since handlers may deal more damage.
	/// </summary>
	private bool deathReported;

	public event OnDamageTaken onDamageTaken;
	public event OnDeath onDeath;
	public event OnHealthChanged onHealthChanged;

	void Awake()
	{
		currentHealth = maxHealth;
	}

	#region Properties

	public float MaxHealth
	{
		get { return maxHealth; }
		set { maxHealth = value; }
	}

	public float CurrentHealth
	{
		get { return currentHealth; }
	}

	public bool IsAlive
	{
		get { return currentHealth > 0; }
	}

	public bool isInvincible
	{
		get { return invincible || isPermanentInvincible; }
		set { invincible = value; }
	}

	#endregion

	#region Public Functions

	public void TakeDamage(float damage)
	{
		TakeDamage(new DamageInfo(damage));
	}

	public void TakeDamage(DamageInfo damageInfo)
	{
		if (!IsAlive)
		{
			return;
		}

		if (isInvincible && damageInfo.damageType != DamageType.BombPuzzle)
		{
			return;
		}

		float newHealth = currentHealth - damageInfo.damage;
		if (unbeatable)
		{
			// Example: 3 health and a hit of 10 leaves 1.
			newHealth = Mathf.Max(newHealth, Mathf.Min(currentHealth, 1f));
		}
		currentHealth = Mathf.Clamp(newHealth, 0f, maxHealth);

		if (onDamageTaken != null)
		{
			onDamageTaken(damageInfo);
		}

		HealthChanged();
	}

	/// <summary>
	/// The dead are not healed; Revive first.
	/// </summary>
	public void Heal(float amount)
	{
		if (!IsAlive)
		{
			return;
		}

		currentHealth = Mathf.Min(currentHealth + amount, maxHealth);
		HealthChanged();
	}

	/// <summary>
	/// Brings health back to the given amount, or to full with no amount.
	/// </summary>
	public void Revive(float healthToRestore = 0f)
	{
		currentHealth = (healthToRestore > 0f) ? Mathf.Min(healthToRestore, maxHealth) : maxHealth;
		deathReported = false;
		HealthChanged();
	}

	/// <summary>
	/// Sets health directly, past invincibility; zero kills.
	/// </summary>
	public void SetHealth(float health)
	{
		currentHealth = Mathf.Clamp(health, 0f, maxHealth);
		if (currentHealth > 0f)
		{
			deathReported = false;
		}
		HealthChanged();
	}

	/// <summary>
	/// An unbeatable actor still takes damage but keeps its last point, so a tutorial can hold an
	/// enemy alive until the step that may kill it.
	/// </summary>
	public void MakeUnbeatable(bool isUnbeatable)
	{
		unbeatable = isUnbeatable;
	}

	#endregion

	private void HealthChanged()
	{
		if (onHealthChanged != null)
		{
			onHealthChanged();
		}

		if (currentHealth <= 0f && !deathReported)
		{
			deathReported = true;
			if (onDeath != null)
			{
				onDeath();
			}
		}
	}
}

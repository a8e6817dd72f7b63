using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A heroine: Blossom, Bubbles or Buttercup. Her AI behaviors (idle, move, charge, attack, hurt,
/// spice abilities) run in Action mode, her puzzle states (idle, move, matrix attack, bump, hurt,
/// faint, sugar abilities) in Puzzle mode. She takes her hits and faints through her Health, goes
/// after enemies in her aggro range on her own while idle in Action mode, and switches her state
/// set when the device is flipped.
/// </summary>
public class PPGirl : Actor
{
	#region Inspector Properties

	public CharacterName characterName;

	/// <summary>
	/// Area in which she notices enemies' target ranges.
	/// </summary>
	public Collider2D aggroRange;

	/// <summary>
	/// Trail shown behind her dashes.
	/// </summary>
	public GameObject dashTrailObj;

	/// <summary>
	/// Counter of her banked extra moves (Double Trouble perk).
	/// </summary>
	public GameObject extraMovesObj;

	/// <summary>
	/// Hit clips of her puzzle hurt state, one picked at random per hit.
	/// </summary>
	public string[] puzzleHitAnimations = new string[0];

	/// <summary>
	/// The perks she has; the perk stickers on her phone add theirs at the stage's start.
	/// </summary>
	public List<PerkType> perks = new List<PerkType>();

	#endregion

	#region Public Properties

	[HideInInspector] public PPGirlController ppGirlController;

	/// <summary>
	/// Her equipped Action mode (spice) and Puzzle mode (sugar) abilities; connecting an ability
	/// button records its ability here.
	/// </summary>
	[HideInInspector] public SpecialAbilityType spiceAbility;
	[HideInInspector] public SpecialAbilityType sugarAbility;

	/// <summary>
	/// While set she does not go after enemies in her aggro range on her own.
	/// </summary>
	[HideInInspector] public bool ignoreAutoAttack;

	/// <summary>
	/// While set she takes no part in a super combo.
	/// </summary>
	[HideInInspector] public bool ignoreSuperComboAttack;

	/// <summary>
	/// Extra moves banked for her next super speed (Double Trouble perk).
	/// </summary>
	[HideInInspector] public int extraMoves;

	public bool BeingJelloBounced { get; set; }

	/// <summary>
	/// Whether her last charge was one she started on her own rather than by the player.
	/// </summary>
	public bool PreviousChargeWasAutoCharge { get; set; }

	#endregion

	/// <summary>
	/// Seconds after a dash before she collides with the other heroines again.
	/// </summary>
	private const float ReenableCollisionsDelay = 0.5f;

	private Collider2D[] nearbyHits = new Collider2D[10];
	private GameObject tempCircleColliderObj;

	#region Unity Functions

	protected override void Awake()
	{
		base.Awake();

		ppGirlController = GetComponent<PPGirlController>();

		_puzzleStateMachine.AddState(PPGirlAIStateNames.IDLE, new Idle_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MOVING, new Move_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MATRIX_ATTACK, new MatrixAttack_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.BUMP, new BumpPPG_Behavior_Puzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.HURT, new Hurt_Behavior_Puzzle(this, puzzleHitAnimations));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.FAINT, new Faint_Behavior_Puzzle(this));

		health.onDamageTaken += HandleDamageTaken;
		health.onDeath += HandleDeath;
	}

	/// <summary>
	/// In Puzzle mode she starts standing in her puzzle idle instead of her Action behaviors.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		if (GameModeManager.instance != null && GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			StopDelayedBehaviorSwitch();
			StartCoroutine(DelayedPuzzleIdle());
		}
	}

	protected override void Start()
	{
		base.Start();

		_gameModeManager.GameModeChanged += HandleGameModeChanged;
	}

	IEnumerator DelayedPuzzleIdle()
	{
		yield return new WaitForEndOfFrame();
		animationController.Play("idle_puzzle");
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
	}

	protected virtual void OnDestroy()
	{
		if (_gameModeManager != null)
		{
			_gameModeManager.GameModeChanged -= HandleGameModeChanged;
		}
	}

	protected override void Update()
	{
		base.Update();

		if (_gameModeManager.gameMode == GameMode.Action && !ignoreAutoAttack && !isDead
			&& stateMachine.CurrentBehaviorType == AIBehaviorType.Idle && stateMachine.CurrentBehavior.isActive)
		{
			CheckForAutoAttack();
		}
	}

	#endregion

	#region Game Mode

	private void HandleGameModeChanged(GameMode newGameMode)
	{
		StopCoroutine("DelayedGameModeChanged");

		if (gameObject.activeInHierarchy)
		{
			StartCoroutine("DelayedGameModeChanged", newGameMode);
		}
	}

	/// <summary>
	/// Waits for the end of the frame so effects that end on a flip have let go of her first.
	/// </summary>
	IEnumerator DelayedGameModeChanged(GameMode newGameMode)
	{
		yield return new WaitForEndOfFrame();

		stateMachine.DisableAllBehavior();
		StopPhysicsMove();

		if (newGameMode == GameMode.Puzzle)
		{
			// Back on her cell, wherever Action mode took her.
			GetComponent<GameGridObject>().ResetPosition();
			if (isDead)
			{
				_puzzleStateMachine.ChangeState(PPGirlAIStateNames.FAINT);
			}
			else
			{
				animationController.Play("idle_puzzle");
				_puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
			}
		}
		else if (newGameMode == GameMode.Action)
		{
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);

			if (isDead)
			{
				Faint();
			}
			else
			{
				animationController.Play("idle_action");
				stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
			}
		}
	}

	#endregion

	#region Damage

	/// <summary>
	/// A hit she survives: the hurt behavior, or in Puzzle mode the hurt state when she stands idle.
	/// </summary>
	private void HandleDamageTaken(DamageInfo damageInfo)
	{
		if (!health.IsAlive)
		{
			return;
		}

		if (_gameModeManager.gameMode == GameMode.Action)
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, damageInfo);
		}
		else if (_gameModeManager.gameMode == GameMode.Puzzle && _puzzleStateMachine.activeStateName == PPGirlAIStateNames.IDLE)
		{
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.HURT);
		}
	}

	/// <summary>
	/// In Puzzle mode she faints at once only while standing; a state under way (a bump) faints her
	/// when it ends.
	/// </summary>
	private void HandleDeath()
	{
		if (_gameModeManager.gameMode == GameMode.Action)
		{
			Faint();
		}
		else if (_puzzleStateMachine.activeStateName == PPGirlAIStateNames.IDLE || _puzzleStateMachine.activeStateName == PPGirlAIStateNames.HURT)
		{
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.FAINT);
		}
	}

	private void Faint()
	{
		stateMachine.DisableAllBehavior();
		StopPhysicsMove();
		animationController.Play("faint", true);
		stateMachine.SwitchToBehavior(AIBehaviorType.Faint, true);
	}

	/// <summary>
	/// Brings her back: at 1 health healed by healthToRestore, or by a third of her health without
	/// an amount, as the puzzle faint state does.
	/// </summary>
	public void Revive(float healthToRestore = 0f)
	{
		if (_gameModeManager.gameMode == GameMode.Puzzle)
		{
			((Faint_Behavior_Puzzle)_puzzleStateMachine.GetState(PPGirlAIStateNames.FAINT)).Revive(healthToRestore);
			return;
		}

		health.Revive(1f);
		health.Heal(healthToRestore > 0f ? healthToRestore : health.MaxHealth / 3f);

		GetComponent<Collider2D>().enabled = true;
		animationController.Play("idle_action");
		stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}

	#endregion

	#region Auto Attack

	/// <summary>
	/// Charges, on her own, at the first living enemy or attackable object whose target range lies
	/// in her aggro range.
	/// </summary>
	private void CheckForAutoAttack()
	{
		for (int i = 0; i < nearbyHits.Length; i++)
		{
			nearbyHits[i] = null;
		}

		Physics2D.OverlapAreaNonAlloc(aggroRange.bounds.min, aggroRange.bounds.max, nearbyHits, LayerMask.GetMask("Ranges"));

		for (int i = 0; i < nearbyHits.Length; i++)
		{
			if (nearbyHits[i] == null || !nearbyHits[i].gameObject.tag.Equals("TargetRange"))
			{
				continue;
			}

			Transform targetTransform = nearbyHits[i].transform.parent;
			if (targetTransform.gameObject.layer == LayerMask.NameToLayer("Enemy"))
			{
				EnemyActor enemy = targetTransform.GetComponent<EnemyActor>();
				if (enemy == null || enemy.isDead || enemy.stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn || enemy.enemyType == EnemyType.White)
				{
					continue;
				}
			}
			else if (targetTransform.gameObject.layer == LayerMask.NameToLayer("Attackable"))
			{
				Health targetHealth = targetTransform.GetComponent<Health>();
				if (targetHealth == null || !targetHealth.IsAlive)
				{
					continue;
				}
			}
			else
			{
				continue;
			}

			if (!GameController.IsValidTargetingPosition(nearbyHits[i].transform.position))
			{
				continue;
			}

			stateMachine.DisableAllBehavior();
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			stateMachine.SwitchToBehavior(AIBehaviorType.Charge, true, targetTransform, string.Empty, true);
			return;
		}
	}

	#endregion

	#region Helper Functions

	public bool isSelected()
	{
		return PPGirlSelector.CurrentlySelectedGirl == this;
	}

	public bool HasPerk(PerkType perk)
	{
		return perks.Contains(perk);
	}

	public bool IsSuperComboAttackActive()
	{
		return !ignoreSuperComboAttack && HasStatusEffect(StatusEffectType.SuperComboAttack);
	}

	/// <summary>
	/// Extra crit chance from the pow stickers on her phone: each sticker's value in percent.
	/// </summary>
	public float GetCritStickerUpgrade()
	{
		float critChance = 0f;
		foreach (StickerDataObj stickerObj in Player.instance.GetStickersForPPGirl(characterName))
		{
			StickerData sticker = DataManager.instance.stickerDatabase.GetSticker(stickerObj.uid);
			if (sticker != null && sticker.type == StickerType.Pow)
			{
				critChance += sticker.value / 100f;
			}
		}
		return critChance;
	}

	/// <summary>
	/// At the stage's start: a heart more for each point of the health stickers on her phone, and
	/// the perk of each perk sticker there.
	/// </summary>
	public void AddPhoneStickers()
	{
		foreach (StickerDataObj stickerObj in Player.instance.GetStickersForPPGirl(characterName))
		{
			StickerData sticker = DataManager.instance.stickerDatabase.GetSticker(stickerObj.uid);
			if (sticker.type == StickerType.Health)
			{
				health.MaxHealth += sticker.value;
			}
			else if (sticker.type == StickerType.Perk)
			{
				perks.Add(sticker.perkType);
			}
		}
		health.Revive();
	}

	/// <summary>
	/// Called each time she fires a charge attack; nothing here listens for it.
	/// </summary>
	public void SpecialAttackUsed()
	{
	}

	/// <summary>
	/// Shows her banked extra moves when she has some and is the selected heroine.
	/// </summary>
	public void CheckForExtraMoves()
	{
		extraMovesObj.SetActive(extraMoves > 0 && isSelected());
	}

	/// <summary>
	/// Text rising over her and fading, like a points popup.
	/// </summary>
	public void DisplayBonusText(string text)
	{
		GameObject textObj = Instantiate(Resources.Load("Prefabs/GUI/PointDisplay")) as GameObject;
		PointDisplay pointDisplay = textObj.GetComponent<PointDisplay>();
		pointDisplay.PointDisplayAmountAndWorldPos(0, transform.position + new Vector3(0, 0, -65));
		pointDisplay.textMesh.text = text;
	}

	/// <summary>
	/// The player's stick and swipes drive her only while enabled; abilities that steer her turn
	/// them off.
	/// </summary>
	public void SetJoyStickEnabled(bool enabled)
	{
		ppGirlController.allowInput = enabled;
	}

	/// <summary>
	/// While dashing she passes through the other heroines: her layer is PlayerIgnore, which does
	/// not collide with Player.
	/// </summary>
	public void IgnoreAllOtherPPGirls(bool ignore)
	{
		if (ignore)
		{
			StopCoroutine("DelayRenableOtherPPGirlCollisions");
		}
		gameObject.layer = LayerMask.NameToLayer(ignore ? "PlayerIgnore" : "Player");
	}

	/// <summary>
	/// Started by name by the move behaviors when she arrives.
	/// </summary>
	IEnumerator DelayRenableOtherPPGirlCollisions()
	{
		yield return new WaitForSeconds(ReenableCollisionsDelay);

		IgnoreAllOtherPPGirls(false);

		if (tempCircleColliderObj != null)
		{
			tempCircleColliderObj.SetActive(false);
		}
	}

	/// <summary>
	/// Holds the spot she is dashing to with a trigger of her own size, so the spot counts as taken
	/// until she has arrived.
	/// </summary>
	public void CreateTempCircleColliderAtPos(Vector3 position)
	{
		if (tempCircleColliderObj == null)
		{
			tempCircleColliderObj = new GameObject(characterName.ToString() + "TempCircleCollider");
			tempCircleColliderObj.layer = LayerMask.NameToLayer("Player");
			CircleCollider2D circle = tempCircleColliderObj.AddComponent<CircleCollider2D>();
			circle.isTrigger = true;
			CircleCollider2D ownCircle = GetComponent<CircleCollider2D>();
			if (ownCircle != null)
			{
				circle.radius = ownCircle.radius;
			}
		}

		tempCircleColliderObj.transform.position = position;
		tempCircleColliderObj.SetActive(true);
	}

	#endregion

	#region Special Abilities

	/// <summary>
	/// Called by an ability button set up for her: a sugar (Puzzle) ability becomes one of her
	/// puzzle states, named after the ability; pressing the button in its mode uses the ability.
	/// </summary>
	public void ConnectSpecialAbilityButton(tk2dUIItem uiButton, GameMode targetGameMode)
	{
		SpecialAbilityButton abilityButton = uiButton.GetComponent<SpecialAbilityButton>();

		if (targetGameMode == GameMode.Action)
		{
			spiceAbility = abilityButton.specialAbility;
		}
		else if (targetGameMode == GameMode.Puzzle)
		{
			sugarAbility = abilityButton.specialAbility;

			State abilityState = CreatePuzzleAbilityState(abilityButton.specialAbility);
			if (abilityState != null)
			{
				_puzzleStateMachine.AddState(abilityButton.specialAbility.ToString(), abilityState);
			}
		}

		uiButton.OnClick += () => UseSpecialAbility(abilityButton, targetGameMode);
	}

	private void UseSpecialAbility(SpecialAbilityButton abilityButton, GameMode targetGameMode)
	{
		if (_gameModeManager.gameMode != targetGameMode || isDead)
		{
			return;
		}

		// A tap while the ability cools down does nothing.
		if (targetGameMode == GameMode.Action)
		{
			AIBehaviorType behaviorType = AIBehavior.GetSpecialAbilityBehavior(abilityButton.specialAbility);
			if (!((AIBehaviorSpecialAbility)stateMachine.GetBehavior(behaviorType)).IsOnCooldown)
			{
				stateMachine.SwitchToBehavior(behaviorType, true, abilityButton);
			}
		}
		else if (_puzzleStateMachine.activeStateName == PPGirlAIStateNames.IDLE
			&& !((StateSpecialAbility)_puzzleStateMachine.GetState(abilityButton.specialAbility.ToString())).onCooldown)
		{
			_puzzleStateMachine.ChangeState(abilityButton.specialAbility.ToString(), abilityButton);
		}
	}

	private State CreatePuzzleAbilityState(SpecialAbilityType abilityType)
	{
		switch (abilityType)
		{
			case SpecialAbilityType.SuperSpeed:
				return new SuperSpeedSpecialAttack(this);
			case SpecialAbilityType.Thunderclap:
				return new ThunderclapSpecialAttack(this);
			case SpecialAbilityType.Organizer:
				return new OrganizerSpecialAttack_Puzzle(this);
			case SpecialAbilityType.Sing:
				return new SingSpecialAbility_Puzzle(this);
			case SpecialAbilityType.SuperShieldSugar:
				return new SuperShieldSpecialAbility_Puzzle(this);
			case SpecialAbilityType.GroupHugSugar:
				return new GroupHugSpecialAbility_Puzzle(this);
			case SpecialAbilityType.DeathBall:
				return new DeathBallAbility(this);
			default:
				return null;
		}
	}

	#endregion
}

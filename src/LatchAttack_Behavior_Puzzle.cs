using UnityEngine;
using DG.Tweening;

/// <summary>
/// The yellow enemy's attack in Puzzle mode: it flies along its diagonal to the girl in args[0] (a
/// Transform), latches on and bites her, and bites again on every enemy turn while the latch
/// lasts. The girl cannot be selected or moved while latched. When the latch ends (it wears off
/// after its turns, she faints, or the enemy is thrown, bumped or matched away) the enemy lets go.
/// A girl already latched or immune to yellow enemies is not latched; the enemy flies back.
/// </summary>
public class LatchAttack_Behavior_Puzzle : State
{
	private EnemyActor actor;
	private GameGridObject gridObject;

	private PPGirl ppgTarget;
	private bool attachedToTarget;
	private Vector3 relativeLatchPosition;
	private Tweener moveTween;

	public float moveSpeed = 600f;
	public float damage = 1f;
	/// <summary>
	/// How far from the girl's centre the enemy holds on, as a share of a tile, on its own side.
	/// </summary>
	public float latchDistancePercent = 0.4f;

	public LatchAttack_Behavior_Puzzle(EnemyActor actor)
	{
		this.actor = actor;
		gridObject = actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args)
	{
		ppgTarget = ((Transform)args[0]).GetComponent<PPGirl>();
		attachedToTarget = false;

		actor.FacePosition(ppgTarget.transform.position);
		actor.animationController.Play("AttackLoop", true);
		// Random.Range with ints excludes the upper bound, so this picks alert clip 1 or 2.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_yellow_alert" + Random.Range(1, 3).ToString(), GFAudioManager.SFX_GROUP);

		Vector3 fromGirl = (actor.transform.position - ppgTarget.transform.position).normalized;
		Vector3 latchPosition = ppgTarget.transform.position + fromGirl * (GameGrid.instance.grid.tileWidth * latchDistancePercent);
		moveTween = actor.transform.DOMove(latchPosition, moveSpeed).SetSpeedBased().OnComplete(ReachedTarget);
	}

	private void ReachedTarget()
	{
		moveTween = null;

		if (!ppgTarget.isDead && ppgTarget.HasPerk(PerkType.YellowImmunity))
		{
			ppgTarget.DisplayBonusText(Language.Get("IMMUNE"));
		}
		if (ppgTarget.isDead || ppgTarget.HasPerk(PerkType.YellowImmunity)
			|| ppgTarget.HasStatusEffect(StatusEffectType.YellowImmunity) || ppgTarget.HasStatusEffect(StatusEffectType.YellowEnemyLatch))
		{
			ReturnHome();
			return;
		}

		attachedToTarget = true;
		relativeLatchPosition = actor.transform.position - ppgTarget.transform.position;
		ppgTarget.AddStatusEffect(StatusEffectType.YellowEnemyLatch);
		ppgTarget.GetStatusEffect<YellowEnemyLatchEffect>().EnemyAttached = (EnemyYellowActor)actor;
		ppgTarget.FacePosition(actor.transform.position);
		ppgTarget.animationController.Play("hit1", true);
		ppgTarget.animationController.AddToQueue("idle_puzzle");

		actor.animationController.Play("BiteLoop", true);
		Bite();

		TurnController.instance.onEnemyTurn += HandleOnEnemyTurn;
		actor.FinishedAllActions();
	}

	private void Bite()
	{
		// Random.Range with ints excludes the upper bound, so this picks clips 1 to 4.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_yellow_chomp" + Random.Range(1, 5).ToString(), GFAudioManager.SFX_GROUP);
		ppgTarget.GetComponent<ReactToDamage>().React(new DamageInfo(damage, actor.gameObject, DamageType.None));
	}

	private void HandleOnEnemyTurn()
	{
		if (attachedToTarget && !ppgTarget.isDead)
		{
			Bite();
		}
	}

	/// <summary>
	/// Lets go and flies back to its own tile, then idles.
	/// </summary>
	private void ReturnHome()
	{
		if (attachedToTarget)
		{
			attachedToTarget = false;
			TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
		}
		actor.animationController.Play("Idle", true);
		moveTween = actor.transform.DOMove(gridObject.homePosition, moveSpeed).SetSpeedBased().OnComplete(() =>
		{
			moveTween = null;
			actor.FinishedAllActions();
			ChangeState(PPGirlAIStateNames.IDLE);
		});
	}

	public override void Update()
	{
	}

	public override void LateUpdate()
	{
		if (!attachedToTarget)
		{
			return;
		}
		// The enemy keeps the same spot on the girl while she is moved.
		actor.transform.position = ppgTarget.transform.position + relativeLatchPosition;
		if (ppgTarget.isDead || !ppgTarget.HasStatusEffect(StatusEffectType.YellowEnemyLatch))
		{
			ReturnHome();
		}
	}

	public override void Exit()
	{
		if (moveTween != null)
		{
			moveTween.Kill();
			moveTween = null;
		}
		if (attachedToTarget)
		{
			attachedToTarget = false;
			TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
			// Only the enemy recorded in the effect may end it.
			if (ppgTarget.HasStatusEffect(StatusEffectType.YellowEnemyLatch)
				&& ppgTarget.GetStatusEffect<YellowEnemyLatchEffect>().EnemyAttached == (EnemyYellowActor)actor)
			{
				ppgTarget.RemoveStatusEffect(StatusEffectType.YellowEnemyLatch);
			}
		}
		// Whatever comes next starts from its own tile; an enemy already off the grid (dying) is
		// left where it is.
		if (!gridObject.gridPosition.Equals(Point.zero))
		{
			actor.transform.position = gridObject.homePosition;
		}
		actor.FinishedAllActions();
	}
}

using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// A charge attack is when a ppg charges and tosses enemies into the air
/// The behavior checks up for touch input while the ppg is charging
/// </summary>
public class ChargeAttack_Behavior : AIBehavior {
	
	#region MEMBERS
	public float damage = 20;								// how much damage will be inflicted after a full charge?
	public float attackRange = 125;							// how far can the ppg attack ?
	public float timeToFullCharge = 1; 						// amount of time in seconds to fully charge
	public float maxHoldTime = 30;							// the ppgirl can hold the charge for X amount of seconds and not fire the charge
	
	public GameObject auraPrefab;

	float elapsedChargeTime = 0;							// amount of time that the ppg has been charging (resets every time we re-enter the behavior)
	float inputMaxMovement = 50;							// if the user's finger moves this far the charge will be cancled
	bool atFullCharge = false;								// has the ppg charged to the max?
	PPGirl ppGirl;											// a convenience variable to store the ppgirl part of the actor
	PPGirlController ppGirlController;
	[HideInInspector]
	public bool usedAttack;

	SelectionCircle selectionCircle;						// if the ppg gets a new target circle while we're trying to charge, we switch to the new one

	bool autoAttack = false;

	Vector3 startingInputPos;								// the input position when we enter the behavior. If the input position  moves too far, the charge attack is cancelled.

	int chargeVo = 1;

	int delayId = 0;										// changes on every exit so a pending Delay from an earlier entry does nothing

	#endregion

	/////////////////////////////// INITIALIZATION ///////////////////////////////
	
	protected override void Start()
	{
		base.Start();
		
		ppGirl = actor as PPGirl;
		ppGirlController = ppGirl.GetComponent<PPGirlController>();
	}

	protected override void EnterBehavior(params object[] parameters)
	{	
		ppGirl.animationController.Play("smashdown_anticipation", true);
		
		autoAttack = false;

		startingInputPos = InputHelper.GetPosition(0);
		
		
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_chargeup", GFAudioManager.SFX_GROUP, string.Empty, 1);
		
		
		// Random.Range with ints excludes the max, so this picks 1 or 2; the same number is reused
		// for the matching charge-end line.
		chargeVo = Random.Range(1,3);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_" + ppGirl.characterName.ToString().ToLower() +  "_chargestart" + chargeVo.ToString(), GFAudioManager.SFX_GROUP, "charge_start", 1);
		
		
		

		// Passing "autoAttack" starts already past full charge so the attack fires on the first
		// update; any other parameter leaves elapsedChargeTime from the previous exit, which
		// ExitBehavior sets to 0.
		if (parameters.Length > 0)
		{
			string autoAttackStr = parameters[0] as string ;
			if (autoAttackStr == "autoAttack")
			{
				elapsedChargeTime = timeToFullCharge + 1;
				autoAttack = true;
			}
			
		}
		else
			elapsedChargeTime = 0;
		
		
		atFullCharge = false;
		usedAttack = false;
	}
	
	/////////////////////////////// UPDATE ///////////////////////////////
	
	protected override void UpdateBehavior()
	{	
		elapsedChargeTime += Time.deltaTime;								// accumulate the amount of time the ppg has been charging
		
		if (elapsedChargeTime >= timeToFullCharge && !atFullCharge)			// flash on full charge
		{
			atFullCharge = true;
			ppGirl.GetComponent<FlashOnHit>().StartFlash(2, 0.033f, 0.033f, new Color());
		}
		
		// Holding past maxHoldTime fires automatically; usedAttack prevents a second fire on the
		// release check below.
		if (elapsedChargeTime >= maxHoldTime && !usedAttack)				// max hold time - auto fire chargeattack
		{
			usedAttack = true;
			ExecuteAttack();
			ppGirl.SpecialAttackUsed();	
		}
		
		if (ppGirlController.isTargetConnectorActiveOnThisPPG)				// break attack if any pp girl is doing a directed swipe
		{
			CancelAttack();
		}

		// autoAttack is treated as an immediate release so the full-charge branch fires on the
		// first frame.
		if (InputHelper.GetButtonUp(0) || InputHelper.GetButtonUp(1) || autoAttack)				// can't break the charge once we've released the touch
		{
			if (elapsedChargeTime >= timeToFullCharge && !usedAttack)							// fire full charge
			{
				usedAttack = true;
				ExecuteAttack();
				ppGirl.SpecialAttackUsed();
			
			}			
			else if (elapsedChargeTime < timeToFullCharge)										// if we released before fully charging - break
				CancelAttack();
		}			
		
		// Movement threshold scales with input scale, e.g. 50 units at scale 2 allows 100 before
		// cancelling; ignored once the attack has fired.
		if (!usedAttack && Vector3.Distance(startingInputPos, InputHelper.GetPosition(0)) > inputMaxMovement * InputHelper.GetInputScale())	
		{
			CancelAttack() ;																	// break if we move our finger too far when we've begun a charge attack
		}
		
		
		if (SpawnerManager.instance.LevelWonOrLost())											// go to idle if level has been finished
		{
			if (!ppGirl.isDead)
				ppGirl.animationController.AddToQueue("idle_action");
				
			parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );
		}		
	}
	
	
	public void ExecuteAttack()
	{
		ppGirl.animationController.PlayFromFrame("smashdown", 15, true);
		ppGirl.animationController.AddToQueue("idle_action");
		

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_chargerelease", GFAudioManager.SFX_GROUP, string.Empty, 1);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_" + ppGirl.characterName.ToString().ToLower() +  "_chargeend" + chargeVo.ToString(), GFAudioManager.SFX_GROUP, string.Empty, 1);

		
		DealDamageToAllNearbyTargets();
		
		GameObject g = Instantiate( auraPrefab );
		g.transform.parent = gameObject.transform.parent;
		g.transform.localPosition = Vector3.zero;
		g.transform.localRotation = Quaternion.Euler( new Vector3( 325, 0, 0 ) );
		
		// The aura is scaled relative to this base range, e.g. attackRange 125 gives a scale of
		// about 2.29.
		float defaultAttackRange = 54.5196f;
		g.transform.localScale = new Vector3( attackRange / defaultAttackRange, attackRange / defaultAttackRange, attackRange / defaultAttackRange);
		
		StartCoroutine(Delay());
	}
	
	public void CancelAttack()									// transition to idle path
	{
		
		ppGirl.animationController.Play("idle_action");

		parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );

		
		GFAudioManager.instance.StopById("charge_start");

		
		
		
		// If a target circle exists the girl dashes to it instead of idling.
		Transform target = ppGirlController.SearchForTargetCircle();


		// no target - go back to idle
		if (target == null) {
			ppGirl.animationController.AddToQueue( "idle_action" );
			parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );
		}

		// switch to charge so we'll have target info when we enter back into charge behaviour -
		// this will happen immedietly
		else
			parentStateMachine.SwitchToBehavior( AIBehaviorType.Charge, true, target, "" , true);
		
		
	}
	
	/// <summary>
	/// Waits 1 second in total before returning to idle or re-charging, letting the smash animation
	/// play.
	/// </summary>
	IEnumerator Delay()										
	{
		int id = delayId;
		
		yield return new WaitForSeconds(.1f);
		
		yield return new WaitForSeconds(.9f);
		
		if (id == delayId)
			CancelAttack();
	}
	
	void DealDamageToAllNearbyTargets()						// check ranges and behaviors, then deal damage
	{
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_autoattack1", GFAudioManager.SFX_GROUP, string.Empty, 1);

		

		// Offset points 10 units along screen-up, flipped by orientation and facing, so the hit
		// circle stays in front of the girl.
		int yDir = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;
		
		yDir *= ppGirl.FacingDirection;


		Collider2D[] hits = Physics2D.OverlapCircleAll(ppGirl.transform.position + new Vector3(0, 10 * yDir, 0), attackRange, LayerMask.GetMask("Enemy", "Attackable"));

		foreach( Collider2D hit in hits )
		{
			Transform t = hit.transform;
			
			Actor actor = t.gameObject.GetComponent<Actor>();
			
			// Spawning actors are skipped so they cannot be damaged mid-spawn.
			if (actor != null && actor.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn)
			{

				// if we're attacking an enemy, kill all push backs
				if (actor as EnemyActor != null && ((EnemyActor)actor).canBePushedBack)
					t.parent.DOKill();
				
				// Damage is flat: charging amount is not scaled beyond full charge.
				DamageInfo info = new DamageInfo(damage, ppGirl.gameObject);	//The actor is the source of the damage
				
				ReactToDamage r = t.GetComponent<ReactToDamage>();
				if (r != null)
					r.React( info );
				
				else if (r == null)
				{
					Health health = t.GetComponent<Health>();
					if (health != null)					
						health.TakeDamage( info );
				}	
		
			}
		
			// electric box tag
			if (hit.gameObject != null && hit.gameObject.tag == "Untagged" && hit.gameObject.GetComponent<ReactToDamageElectricBox>() != null)
				hit.gameObject.GetComponent<ReactToDamageElectricBox>().React( new DamageInfo(damage) );
		}
	}

	protected override void LateUpdateBehavior() { }
	
	protected override void ExitBehavior() {
		elapsedChargeTime = 0;
		delayId++;
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base for a single switchable AI state. Subclasses put logic in
/// Enter/Exit/Update/LateUpdateBehavior; EnableBehavior and DisableBehavior keep the order and the
/// active flag.
/// </summary>
public abstract class AIBehavior : MonoBehaviour
{
    public delegate void OnEnterBehavior(AIBehaviorType behaviorType);
    public delegate void OnExitBehavior(AIBehaviorType behaviorType);

    public event OnEnterBehavior onEnter;
    public event OnExitBehavior onExit;

    [HideInInspector] public bool isActive;
    [HideInInspector] public bool isPaused;
    [HideInInspector] public Actor actor;
    [HideInInspector] public AIBehaviorType behaviorType;
    public bool canBeTransitionedToFromAnyBehavior = false;
    public bool canTransitionToAnyBehavior = false;
    [HideInInspector] public AIStateMachine parentStateMachine;
    [HideInInspector] public float enterTime;

	/// <summary>
	/// The Behaviors this one is allowed to switch to.
	/// </summary>
	[HideInInspector][Tooltip("The Behaviors this one is allowed to switch to.")] public List<AIBehavior> validTransitionToBehaviors = new List<AIBehavior>();

	/// <summary>
	/// Used by the editor script to tell whether to show all this behavior's transitions.
	/// </summary>
	[HideInInspector] public bool showValidTransitions_Editor = false;
	
	/// <summary>
	/// Update and Late Update coroutines so we can stop them when swapping behaviors.
	/// </summary>
	private IEnumerator updateCoroutine;
	private IEnumerator lateUpdateCoroutine;
	
    #region Unity Functions

	/// <summary>
	/// Must be implemented by derived behaviors.
	/// Called by AIBehavior.EnableBehavior().
	/// </summary>
	/// <param name="parameters">Abitrary parameters that can be passed to a particular behavior. We'll create sub-classes of behaviors if they need different parameterization. If a behavior doesn't need custom parameterization, calling DoSomething(-30.0f, "hello") will be just as valid as DoSomething().</param>
    protected abstract void EnterBehavior(params object[] parameters);

	/// <summary>
	/// Must be implemented by derived behaviors.
	/// Called by AIBehavior.DisableBehavior().
	/// </summary>
    protected abstract void ExitBehavior();

	/// <summary>
	/// Must be implemented by derived behaviors.
	/// Called once per frame while the behavior is active.
	/// </summary>
    protected abstract void UpdateBehavior();

	/// <summary>
	/// Called at the end of each frame while the behavior is active.
	/// </summary>
	protected abstract void LateUpdateBehavior();

	protected AIBehavior() { }

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Called after Awake(), but allows us to share dependencies between components via GetComponent<T>() that might not be ready in Awake(this included).
	/// </summary>
	protected virtual void Start() 
	{
		// actor is only set here, so any use in EnterBehavior before Start has run finds it null.
		actor = GetComponentInParent<Actor>();
	}

    #endregion

    #region Public Functions

    /// <summary>
    /// Call when switching to this AIBehavior.
    /// This function should not be overridden.
    /// Instead override EnterBehavior() which will be called from EnableBehavior() at the proper time.
    /// </summary>
    public void EnableBehavior(params object[] parameters)
    {
        // Enabling twice is ignored, so EnterBehavior and the update coroutines never run twice.
        if (isActive == true)
        {
            return;
        }

        // isActive is set before EnterBehavior, so a DisableBehavior called from inside
        // EnterBehavior runs its exit path.
        isActive = true;
		isPaused = false;

        // Call abstract child implemenation
        this.EnterBehavior(parameters);

        // If there's any subscribers, notify of behavior enter
        if (onEnter != null)
        {
            onEnter(behaviorType);
        }

        // A DisableBehavior called during enter leaves the behavior inactive; start nothing then.
        if (isActive == false)
        {
            return;
        }

        // Start the coroutines
        this.updateCoroutine = UpdateCoroutine();
        StartCoroutine(this.updateCoroutine);

        this.lateUpdateCoroutine = this.LateUpdateCoroutine();
        StartCoroutine(this.lateUpdateCoroutine);
    }

    /// <summary>
    /// Call when switching away from this AIBehavior.
    /// This function should not be overridden.
    /// Instead override ExitBehavior() which will be called from DisableBehavior() at the proper time.
    /// </summary>
    public void DisableBehavior()
    {
        if (isActive == false)
        {
            return;
        }

        // Coroutines stop before ExitBehavior, so no update runs on state that is half torn down.
        isActive = false;
		isPaused = false;

		// Stop Coroutines
		if(this.updateCoroutine != null)
		{
			this.StopCoroutine(this.updateCoroutine);
		}
		
		if(this.lateUpdateCoroutine != null)
		{
			this.StopCoroutine(this.lateUpdateCoroutine);
		}
		
        // Call abstract child implemenation
        this.ExitBehavior();

        // If there's any subscribers, notify
        if (onExit != null)
        {
            onExit(behaviorType);
        }
    }
	
    #endregion

    #region Private Functions

	/// <summary>
	/// The Update routine for the coroutine.
	/// The coroutine is started and stopped when the AIBehavior is enabled/disabled, respectively.
	/// </summary>
	/// <returns> IEnumerator required by StartCoroutine(). </returns>
    private IEnumerator UpdateCoroutine()
    {
        while (true)
        {
            // The yield comes before the body, so the first update is one frame after enabling.
            // The loop never exits; only DisableBehavior stops it.
            yield return null;

			// Behaviors stay active but frozen outside Action mode; the timers in subclasses that
			// use Time.time still run meanwhile.
			if (GameModeManager.instance.gameMode == GameMode.Action)
            {
				this.UpdateBehavior();
			}
        }
    }
	
	/// <summary>
	/// The Late Update routine for the coroutine.
	/// The coroutine is started and stopped when the AIBehavior is enabled/disabled, respectively.
	/// </summary>
	/// <returns> IEnumerator required by StartCoroutine(). </returns>
    private IEnumerator LateUpdateCoroutine()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();

            if (GameModeManager.instance.gameMode == GameMode.Action)
            {
				this.LateUpdateBehavior();
			}
        }
    }

    #endregion
    #region Interface Implementations
    public bool CanSwitchToBehavior(AIBehavior aiBehavior)
    {
		// Check if this behavior exists in our possible choices for switching.
        if (this.validTransitionToBehaviors.Contains(aiBehavior) || aiBehavior == this || aiBehavior.canBeTransitionedToFromAnyBehavior || this.canTransitionToAnyBehavior)
        {
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Overload for CanSwitchToBehavior which asks based on AIType.
	/// </summary>
	/// <returns><c>true</c>, if a valid transition has the given type, <c>false</c> otherwise.</returns>
	/// <param name="aiType">Ai type.</param>
	public bool CanSwitchToBehavior(AIBehaviorType aiType)
	{
		// Check if this behavior exists in our possible choices for switching.
		foreach(AIBehavior aiBehavior in this.validTransitionToBehaviors)
		{
			if(aiBehavior.BehaviorType == aiType)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Helper function to get the corresponding AIBehaviorType for a given SpecialAbilityType.
	/// </summary>
	/// <param name="abilityType">Special ability type.</param>
	public static AIBehaviorType GetSpecialAbilityBehavior(SpecialAbilityType abilityType)
    {
        switch(abilityType)
        {
            case SpecialAbilityType.LaserEyes:
                return AIBehaviorType.LaserEyesSpecialAbility;
            case SpecialAbilityType.SuperSpeed:
                return AIBehaviorType.SuperSpeedSpecialAbility;
            case SpecialAbilityType.SuperShield:
                return AIBehaviorType.SuperShieldSpecialAbility;
            case SpecialAbilityType.SuperShieldSugar:
                return AIBehaviorType.SuperShieldSpecialAbility;
            case SpecialAbilityType.GroupHug:
                return AIBehaviorType.GroupHugSpecialAbility;
            case SpecialAbilityType.GroupHugSugar:
                return AIBehaviorType.GroupHugSpecialAbility;
            case SpecialAbilityType.Organizer:
                return AIBehaviorType.OrganizerSpecialAbility;
            case SpecialAbilityType.Attitude:
                return AIBehaviorType.AttitudeSpecialAbility;
            case SpecialAbilityType.ChemicalX:
                return AIBehaviorType.ChemicalXSpecialAbility;
            case SpecialAbilityType.DeathBall:
                return AIBehaviorType.DeathBallAbility;
            case SpecialAbilityType.Sing:
                return AIBehaviorType.SpecialAbility;
            case SpecialAbilityType.UnicornHorn:
                return AIBehaviorType.UnicornHornSpecialAttack;
            default:
                return AIBehaviorType.SpecialAbility;
        }
    }

	public AIBehaviorType BehaviorType
	{
		get
		{
			return this.behaviorType;
		}
		protected set
		{
			this.behaviorType = value;
		}
	}
    #endregion
}

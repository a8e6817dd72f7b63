/*
 * Builds the AI state machine from behaviors on a container object, or on this object when none is
 * assigned. It also builds a separate puzzle state machine that starts in its NULL state. Update
 * and LateUpdate drive only the puzzle machine, and only in Puzzle mode; action behaviors run
 * their own coroutines. Each time the object is enabled it switches to the default behavior one
 * frame-end later, so listeners have time to subscribe. Status-effect calls go to a
 * StatusEffectsManager made in Awake. Move requests wait until the end of the frame and are then
 * handed to a PhysicsMove component, which is added if missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Actor : MonoBehaviour, IPoolable, ISortable
{
    #region Inspector Properties

    [HideInInspector] public GameObject behaviorContainer;
    [HideInInspector] public AIBehavior defaultBehavior;
	[HideInInspector] public AIStateMachine stateMachine;
	[HideInInspector] public AEControllerTk2d animationController;
	[HideInInspector] public Health health;
	[HideInInspector] public StatusEffectsManager statusEffectsManager;

    #endregion

    #region Public Properties

    /// <summary>
    /// Maps the animation flip flag to a sign: -1 when flipped, 1 otherwise. The setter flips only
    /// for exactly -1, so 0 or 2 both leave the sprite unflipped.
    /// </summary>
    public int FacingDirection
    {
        get
        {
            return animationController.isFlipped ? -1 : 1;
        }

        set
        {
            animationController.isFlipped = value == -1;
        }
    }

    public bool isDead
    {
        get
        {
            // Without a health component the actor always counts as dead
            if (health != null)
            {
                return !health.IsAlive;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Read-only access to the puzzle machine built in Awake; it is null before Awake runs.
    /// </summary>
    public StateMachine puzzleStateMachine { get { return _puzzleStateMachine; } }

    #endregion

    // Protected Properties
    protected GameModeManager _gameModeManager;
    protected StateMachine _puzzleStateMachine;

    #region Unity Functions

    protected virtual void Awake()
    {
        // Searches this object and its children. FacingDirection, FacePosition,
        // ResetAnimationControllerRotation and SetSortingOrder all dereference it without
        // checking.
        animationController = GetComponentInChildren<AEControllerTk2d>();

        // The default behavior is passed in at construction. Behaviors are added from
        // behaviorContainer when it is assigned, otherwise from this GameObject.
        stateMachine = new AIStateMachine(defaultBehavior);
        if (behaviorContainer != null)
        {
            stateMachine.AddBehaviors(behaviorContainer);
        }
        else
        {
            stateMachine.AddBehaviors(this.gameObject);
        }

        // Gives the puzzle machine an inert NULL state so Update and LateUpdate have a state to
        // run in Puzzle mode.
        _puzzleStateMachine = new StateMachine();
        _puzzleStateMachine.AddState(PPGirlAIStateNames.NULL, new Null_Behavior_Puzzle());

        // Health on this same object only; if it is absent, isDead reports true.
        health = GetComponent<Health>();
        statusEffectsManager = new StatusEffectsManager(this);
    }

    protected virtual void OnEnable()
    {
        // Started by name so StopDelayedBehaviorSwitch can cancel it by the same string. Every
        // re-enable, such as reuse from a pool, switches back to the default behavior.
        StartCoroutine("DelayedBehaviorSwitch");
    }

    protected virtual void OnDisable()
    {
    }

    /// <summary>
    /// Caches the mode manager. Update and LateUpdate read it without a null check, so they rely on
    /// Start having run first.
    /// </summary>
    protected virtual void Start()
    {
        _gameModeManager = GameModeManager.instance;
    }

    protected virtual void Update()
    {
        if (_gameModeManager.gameMode == GameMode.Puzzle)
        {
            _puzzleStateMachine.Update();
        }
    }

    protected virtual void LateUpdate()
    {
        if (_gameModeManager.gameMode == GameMode.Puzzle)
        {
            _puzzleStateMachine.LateUpdate();
        }

        if (SpawnerManager.instance != null && SpawnerManager.instance.finishedLoading)
        {
        }
    }

    public void StopDelayedBehaviorSwitch()
    {
        StopCoroutine("DelayedBehaviorSwitch");
    }

    IEnumerator DelayedBehaviorSwitch()
    {
        // We want to give other scripts some time to sub to the behavior manager
        yield return new WaitForEndOfFrame();
        // Runs after the end-of-frame wait. Calling StopDelayedBehaviorSwitch before then keeps
        // the current behavior.
        stateMachine.SwitchToDefaultBehavior();
    }
    #endregion

    #region Helper Functions

    /// <summary>
    /// Which axis decides facing depends on screen orientation. For a target above the actor (dir.y
    /// = +2), LandscapeLeft sets flipped true and LandscapeRight sets it false. A zero component on
    /// the deciding axis, or any other orientation, leaves facing unchanged.
    /// </summary>
    public void FacePosition(Vector3 position)
    {
        Vector3 dir = position - transform.position;

        if (dir == Vector3.zero)
        {
            return;
        }

        if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.LandscapeLeft) && dir.y != 0)
        {
            animationController.isFlipped = dir.y > 0;
        }
        else if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.LandscapeRight) && dir.y != 0)
        {
            animationController.isFlipped = dir.y <= 0;
        }
        else if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.Portrait) && dir.x != 0)
        {
            animationController.isFlipped = dir.x <= 0;
        }
        else if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.PortraitUpsideDown) && dir.x != 0)
        {
            animationController.isFlipped = dir.x > 0;
        }
    }

    public void AddStatusEffect(StatusEffectType effectType)
    {
        statusEffectsManager.AddEffect(effectType);
    }

    public void RemoveStatusEffect(StatusEffectType effectType, float delayBeforeRemoval = 0.0f)
    {
        statusEffectsManager.RemoveEffect(effectType, delayBeforeRemoval);
    }

    public void RemoveAllStatusEffects()
    {
        statusEffectsManager.RemoveAllEffects();
    }

    public bool HasStatusEffect(StatusEffectType effectType)
    {
        return statusEffectsManager.HasEffect(effectType);
    }

    public StatusEffect GetStatusEffect(StatusEffectType effectType)
    {
        return statusEffectsManager.GetEffect(effectType);
    }

    public T GetStatusEffect<T>()
    {
        return statusEffectsManager.GetEffect<T>();
    }

    public void DebugLogStatusEffects()
    {
        statusEffectsManager.DebugLogStatusEffects();
    }

    /// <summary>
    /// One record per behavior entry. The stack trace is captured at the moment it is added, which
    /// shows who requested the switch.
    /// </summary>
    private struct BehaviorTimelineObj
    {
        public AIBehavior behavior;
        public float timeEntered;
        public string stackTrace;
    };

    List<BehaviorTimelineObj> aiBehaviorTimeline = new List<BehaviorTimelineObj>();

    public void DebugLogActionBehaviorsTimeline()
    {
        Debug.LogFormat(gameObject, "****<b>Log Action Behaviors Timeline for {0}:  Time.time: {1}</b>****", gameObject.name, Time.time.ToString());
        // Walks from the end of the list, so the newest entry prints first.
        for (int i = (aiBehaviorTimeline.Count - 1); i >= 0; --i)
        {
            Debug.LogFormat("   ---<b>Behavior {0}: {1}  Time Entered: {2}</b>", i, aiBehaviorTimeline[i].behavior.ToString(), aiBehaviorTimeline[i].timeEntered.ToString());
            Debug.LogFormat("      \t---<b>Stack Trace: </b>\n\t{0}", aiBehaviorTimeline[i].stackTrace);
        }
        Debug.Log("**** <b>End of Timeline</b> ****");
    }

    /// <summary>
    /// Entries are appended, so the oldest sits at index 0. Each call captures the current stack
    /// trace through StackTraceUtility.
    /// </summary>
    public void AddToActionBehaviorsTimeline(KeyValuePair<AIBehavior, float> aiBehaviorData)
    {
        BehaviorTimelineObj tmpObj = new BehaviorTimelineObj();
        tmpObj.behavior = aiBehaviorData.Key;
        tmpObj.timeEntered = aiBehaviorData.Value;
        tmpObj.stackTrace = StackTraceUtility.ExtractStackTrace();
        aiBehaviorTimeline.Add(tmpObj);

        // Keep the timeline at 10 entries.
        if (aiBehaviorTimeline.Count > 10)
        {
            aiBehaviorTimeline.Shift();
        }
    }

    #endregion

    #region Interface Implementations

    /// <summary>
    /// Only restores full alpha; other color channels are kept. It does nothing when there is no
    /// animation controller.
    /// </summary>
    public virtual void ResetObject()
    {
        // reset opacity in case the fade out animation was cancelled
        if (animationController != null)
        {
            Color newColor = animationController.animator.color;
            newColor.a = 1f;
            animationController.animator.color = newColor;
        }
    }

    public void ResetAnimationControllerRotation()
    {
        // Keeps only the Y euler angle and zeroes X and Z tilt.
        animationController.transform.localRotation = Quaternion.Euler(0, animationController.transform.localRotation.eulerAngles.y, 0);
    }

    /// <summary>
    /// Returns immediately and defers the move to the end of the frame; the callback is passed
    /// through unchanged to PhysicsMove.
    /// </summary>
    public void StartMoveTo(Vector3 targetPosition, float moveSpeed, Action<bool> onCompleteCallback, bool usePathing = true, bool makeTrigger = false, bool overrideLastPathPoint = false, bool useAcceleration = true, bool useDistanceTraveled = false, bool ignoreStageColliders = false)
    {
        StartCoroutine(StartMoveTo_AtEndOfFrame(targetPosition, moveSpeed, onCompleteCallback, usePathing, makeTrigger, overrideLastPathPoint, useAcceleration, useDistanceTraveled, ignoreStageColliders));
    }

    IEnumerator StartMoveTo_AtEndOfFrame(Vector3 targetPosition, float moveSpeed, Action<bool> onCompleteCallback, bool usePathing = true, bool makeTrigger = false, bool overrideLastPathPoint = false, bool useAcceleration = true, bool useDistanceTraveled = false, bool ignoreStageColliders = false)
    {
        yield return new WaitForEndOfFrame();

        // A PhysicsMove left from an earlier move is reused; otherwise a new one is added.
        if (this.GetComponent<PhysicsMove>() == null)
        {
            this.gameObject.AddComponent<PhysicsMove>();
        }

        PhysicsMove physicsMove = this.GetComponent<PhysicsMove>();

        // Set before MoveToPosition, so this move uses the flag given here.
        physicsMove.ignoreStageColliders = ignoreStageColliders;
        physicsMove.MoveToPosition(targetPosition, moveSpeed, onCompleteCallback, usePathing, makeTrigger, overrideLastPathPoint, useAcceleration, useDistanceTraveled);
    }

    public void StartMoveOnPath(List<Vector3> path, float moveSpeed, Action<bool> onCompleteCallback, bool usePathing = true, bool makeTrigger = false, bool overrideLastPathPoint = false, bool useAcceleration = true, bool useDistanceTraveled = false, bool ignoreStageColliders = false, float delay = 0.0f)
    {
        StartCoroutine(StartMoveOnPath_AtEndOfFrame(path, moveSpeed, onCompleteCallback, usePathing, makeTrigger, overrideLastPathPoint, useAcceleration, useDistanceTraveled, ignoreStageColliders, delay));
    }

    /// <summary>
    /// Waits for the end of the frame first and then for delay seconds before starting the path
    /// move.
    /// </summary>
    IEnumerator StartMoveOnPath_AtEndOfFrame(List<Vector3> path, float moveSpeed, Action<bool> onCompleteCallback, bool usePathing = true, bool makeTrigger = false, bool overrideLastPathPoint = false, bool useAcceleration = true, bool useDistanceTraveled = false, bool ignoreStageColliders = false, float delay = 0.0f)
    {
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(delay);

        if (this.GetComponent<PhysicsMove>() == null)
        {
            this.gameObject.AddComponent<PhysicsMove>();
        }

        PhysicsMove physicsMove = this.GetComponent<PhysicsMove>();

        physicsMove.ignoreStageColliders = ignoreStageColliders;
        physicsMove.MoveOnPath(path, moveSpeed, onCompleteCallback, usePathing, makeTrigger, overrideLastPathPoint, useAcceleration, useDistanceTraveled);
    }

    /// <summary>
    /// Requires a Rigidbody2D on this object. Zeroes its velocity and destroys any PhysicsMove, so
    /// the next StartMoveTo or StartMoveOnPath adds a fresh one.
    /// </summary>
    public void StopPhysicsMove()
    {
        this.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

        if (this.gameObject.GetComponent<PhysicsMove>() != null)
        {
            Destroy(this.gameObject.GetComponent<PhysicsMove>());
        }
    }

    public GameObject CreateTapEffect(Vector3 positionOffset = default(Vector3), float scale = 1.2f)
    {
        GameObject tapEffect;
        // positionOffset is added in world space before parenting; the default is zero.
        Vector3 effectPosition = this.transform.position + positionOffset;
        //Check for language and load appropriate prefab
        if (Language.CurrentLanguage() == LanguageCode.EN)
            tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectWorld", effectPosition, true);
        else
        {
            // Non-English languages use a separate prefab whose LocalizedAnimator must refresh its
            // sprites after being pulled from the pool.
            tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectWorldIntl", effectPosition, true);
            tapEffect.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
        }

        // Parented to the actor so the effect follows it. Local rotation is reset and scale
        // applied relative to the actor, with a default of 1.2 on all axes.
        tapEffect.transform.parent = this.transform;
        tapEffect.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tapEffect.transform.localScale = Vector3.one * scale;

        return tapEffect;
    }

    public virtual void SetSortingOrder(int sortingOrder)
    {
       // Sorting goes through the animator; subclasses may override this.
       animationController.animator.SetSortingOrder(sortingOrder);
    }
    #endregion
};

/*
 * Defines the shared base for actor status effects and the per-actor manager that creates,
 * refreshes, tracks and destroys them. An effect expires by counting player turns in Puzzle mode
 * or by accumulating seconds in Action mode, and a game mode switch carries its progress across in
 * proportion. On expiry the effect asks its actor to remove it. The manager's DestroyEffect calls
 * OnRemoved, destroys the GameObject after the combined delay, and drops the effect from its own
 * list and from a static list shared by all managers. Adding a type that is already present
 * refreshes its timers instead of stacking a second copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#region StatusEffect
public abstract class StatusEffect : MonoBehaviour
{
    public Actor actor;
    public StatusEffectType effectType;
	/// <summary>
	/// A value of -1 in either duration disables expiry entirely: no turn handler or timer is
	/// started, and mode changes leave the counters alone.
	/// </summary>
	public int durationTurns;
    public float durationTime;

    protected int turnCounter;
    private float secondCounter;

    /// <summary>
    /// Kept so that a mode switch can stop the running timer before starting another.
    /// </summary>
    private IEnumerator actionTimerCoroutine;

    public abstract void InitStatusEffect(Actor actor);
    public abstract void OnRemoved(out float extraTime);
    public abstract void NotifyLastTurn();

    protected virtual void Start()
    {
        // Subscribed even for effects that never expire. OnDestroy unsubscribes both handlers,
        // with null checks for when the singletons are already gone.
        GameModeManager.instance.GameModeChanged += HandleGameModeChanged;

        RestartTimers();

        // Only the timer that matches the current mode is started; later switches are handled by
        // HandleGameModeChanged.
        if (durationTurns != -1 && durationTime != -1)
        {
            if (GameModeManager.instance.gameMode == GameMode.Puzzle)
            {
                TurnController.instance.onPlayerTurn += HandleOnPlayerTurn;
            }
            else if (GameModeManager.instance.gameMode == GameMode.Action)
            {
                actionTimerCoroutine = ActionTimer();
                StartCoroutine(actionTimerCoroutine);
            }
        }
    }

    protected void OnDestroy()
    {
        if(TurnController.instance != null)
        {
            TurnController.instance.onPlayerTurn -= HandleOnPlayerTurn;
        }
        if(GameModeManager.instance != null)
        {
            GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
        }
    }

    protected void OnDisable()
    {
    }

    protected virtual void HandleGameModeChanged(GameMode gameMode)
    {
        // Inactive effects ignore mode changes and keep their counters unconverted.
        if(gameObject == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (durationTurns == -1 || durationTime == -1)
        {
            return;
        }

        if (gameMode == GameMode.Puzzle)
        {
            // Unsubscribing before subscribing keeps the turn handler from being attached twice
            // across repeated switches.
            TurnController.instance.onPlayerTurn -= HandleOnPlayerTurn;
            if (actionTimerCoroutine != null)
            {
                StopCoroutine(actionTimerCoroutine);
            }

            // The elapsed fraction of time becomes elapsed turns, rounded down: 3 of 6 seconds
            // with 4 turns gives 2 turns already used.
            turnCounter = Mathf.FloorToInt(((secondCounter / durationTime) * durationTurns));

            TurnController.instance.onPlayerTurn += HandleOnPlayerTurn;
        }
        else if (gameMode == GameMode.Action)
        {
            TurnController.instance.onPlayerTurn -= HandleOnPlayerTurn;
            if (actionTimerCoroutine != null)
            {
                StopCoroutine(actionTimerCoroutine);
            }

            // The reverse conversion keeps fractions: 1 of 4 turns with durationTime 8 restarts
            // the timer at 2 seconds, leaving 6.
            secondCounter = ((float)turnCounter / durationTurns) * durationTime;

            actionTimerCoroutine = ActionTimer();
            StartCoroutine(actionTimerCoroutine);
        }
    }

    private void HandleOnPlayerTurn()
    {
        // With durationTurns 3, the second player turn calls NotifyLastTurn and the third removes
        // the effect. With durationTurns 1 the notice is never sent, because the counter is
        // already 1 when it is first compared.
        turnCounter++;
        if(turnCounter == durationTurns - 1)
        {
            NotifyLastTurn();
        }

        if(turnCounter >= durationTurns)
        {
            RemoveThisEffect();
        }
    }

    private IEnumerator ActionTimer()
    {
        // Frame time is added until the total reaches durationTime, so a resumed timer only waits
        // out the remaining seconds.
        while(secondCounter < durationTime)
        {
            secondCounter += Time.deltaTime;
            yield return null;
        }
        RemoveThisEffect();
    }

    public virtual void RefreshEffect()
    {
        // Only the counters reset. A running ActionTimer reads the same field, so it simply runs
        // for the full duration again.
        RestartTimers();
    }

    protected void RestartTimers()
    {
        turnCounter = 0;
        secondCounter = 0;
    }

    protected void RemoveThisEffect()
    {
        // The effect does not destroy itself; removal goes through the actor, and without an actor
        // only a log entry is written.
        if(actor != null)
        {
            actor.RemoveStatusEffect(effectType);
        }
        else
        {
            Debug.Log("Actor was null for this Status Effect: " + effectType + "  On Object: " + gameObject, gameObject);
        }
    }
}
#endregion

#region StatusEffectsManager
[System.Serializable]
public class StatusEffectsManager {
    private Actor actor;
    [SerializeField]
    private List<StatusEffect> effectList = new List<StatusEffect>();

    /// <summary>
    /// Static, so it gathers the effects of every manager; AnyCharacterHasEffect and
    /// DebugLogAllStatusEffects read it.
    /// </summary>
    private static List<StatusEffect> globalEffectList = new List<StatusEffect>();

	public StatusEffectsManager(Actor actor)
	{
        this.actor = actor;
	}

    public event System.Action<StatusEffect> EffectAdded;

    public void AddEffect(StatusEffectType effectType)
    {
        if (HasEffect(effectType))
        {
            GetEffect(effectType).RefreshEffect();
            return;
        }
        else
        {
            // A null result means the type has no prefab, so nothing is added and no event is
            // raised.
            GameObject effectObj = InstantiateEffect(effectType);
            if(effectObj == null)
            {
                return;
            }
            // Effects sit under the behaviour container when the actor has one, otherwise directly
            // under the actor, at its local origin.
            if (actor.behaviorContainer != null)
            {
                effectObj.transform.parent = actor.behaviorContainer.transform;
            }
            else
            {
                effectObj.transform.parent = actor.transform;
            }
            effectObj.transform.localPosition = Vector3.zero;
            StatusEffect effect = effectObj.GetComponent<StatusEffect>();
            // actor is assigned before InitStatusEffect so that subclasses can use it there, and
            // the effect joins the list only after Init returns.
            effect.actor = actor;

            effect.InitStatusEffect(actor);

            if (!effectList.Contains(effect))
            {
                effectList.Add(effect);
            }

            if(EffectAdded != null)
            {
                EffectAdded(effect);
            }
            globalEffectList.Add(effect);
        }
    }

    public void RemoveEffect(StatusEffectType effectType, float delayBeforeRemoval = 0)
    {
        StatusEffect effectToRemove = null;
        // The loop has no break, so if several effects share the type, the last one found is
        // destroyed.
        foreach (StatusEffect se in effectList)
        {
            if (se.effectType == effectType)
            {
                effectToRemove = se;
            }
        }
        if (effectToRemove != null)
        {
            DestroyEffect(effectToRemove, delayBeforeRemoval);
        }
    }

    public void RemoveEffect(StatusEffect effectObj, float delayBeforeRemoval = 0)
    {
        bool containsEffectObj = false;
        // Only effects owned by this manager are destroyed; any other object passed in is ignored.
        foreach (StatusEffect se in effectList)
        {
            if (se == effectObj)
            {
                containsEffectObj = true;
            }
        }
        if (containsEffectObj)
        {
            DestroyEffect(effectObj, delayBeforeRemoval);
        }
    }

    public void RemoveAllEffects()
    {
        // Iterates backwards because DestroyEffect removes each entry from effectList during the
        // loop.
        for(int i = effectList.Count - 1; i >= 0; i--)
        {
            DestroyEffect(effectList[i], 0);
        }
    }

    private void DestroyEffect(StatusEffect effectObj, float delayBeforeRemoval)
    {
        if(effectObj != null)
        {
            float extraTime = 0;
            // OnRemoved runs first so the effect can undo its changes to the actor and ask for
            // extra time. The GameObject then lingers for delayBeforeRemoval plus extraTime, but
            // it leaves both lists immediately, so HasEffect turns false at once.
            effectObj.OnRemoved(out extraTime);
            MonoBehaviour.Destroy(effectObj.gameObject, delayBeforeRemoval + extraTime); 
            if (effectList.Contains(effectObj))
            {
                effectList.Remove(effectObj);
            }
            if (globalEffectList.Contains(effectObj))
            {
                globalEffectList.Remove(effectObj);
            }
        }
    }

    public bool HasEffect(StatusEffectType effectType)
    {
        foreach(StatusEffect se in effectList)
        {
            if(se.effectType == effectType)
            {
                return true;
            }
        }

        return false;
    }

	public StatusEffect GetEffect(StatusEffectType effectType)
	{
		foreach(StatusEffect se in effectList)
		{
			if(se.effectType == effectType)
			{
				return se;
			}
		}

		return null;
	}

    public T GetEffect<T>()
    {
        foreach (StatusEffect se in effectList)
        {
            // Returns the first effect assignable to T, or default(T) (null for class types) when
            // none matches.
            if (se is T)
            {
                return (T)System.Convert.ChangeType(se, typeof(T));
            }
        }
        return default(T);
    }

    public void DebugLogStatusEffects()
    {
        Debug.Log("----Status Effects Debug for " + actor.gameObject.name + "---- Time.time: " + Time.time, actor.gameObject);
        foreach (StatusEffect se in effectList)
        {
            Debug.Log("        --Status Effect: " + se.effectType.ToString() + "--");
        }
        if(effectList.Count == 0)
        {
            Debug.Log("        --No Status Effects--");
        }
    }

    public static bool AnyCharacterHasEffect(StatusEffectType effectType)
    {
        // Checks the static list, so an effect on any actor counts.
        foreach(StatusEffect effect in globalEffectList)
        {
            if(effect.effectType == effectType)
            {
                return true;
            }
        }
        return false;
    }

    public static void DebugLogAllStatusEffects()
    {
        Debug.Log("----Status Effects Debug for ALL Actors---- Time.time: " + Time.time);
        foreach (StatusEffect se in globalEffectList)
        {
            Debug.Log("        --Status Effect: " + se.effectType.ToString() + "-- On " + se.actor, se.actor);
        }
        if (globalEffectList.Count == 0)
        {
            Debug.Log("        --No Actors have Status Effects--");
        }
    }

    public GameObject InstantiateEffect(StatusEffectType type)
    {
        // Each type maps to a prefab loaded from Resources under this folder. An unmapped type
        // logs an error and returns null, which AddEffect treats as nothing to add.
        string prefabPath = "Prefabs/StatusEffects/";
        switch(type)
        {
            case StatusEffectType.SuperSpeed:
                return Object.Instantiate(Resources.Load(prefabPath + "SuperSpeedStatusEffect")) as GameObject;
            case StatusEffectType.SuperSpeedAux:
                return Object.Instantiate(Resources.Load(prefabPath + "SuperSpeedAuxStatusEffect")) as GameObject;
            case StatusEffectType.SuperSpeedFlash:
                return Object.Instantiate(Resources.Load(prefabPath + "SuperSpeedFlashStatusEffect")) as GameObject;
            case StatusEffectType.OnFireMortar:
                return Object.Instantiate(Resources.Load(prefabPath + "OnFireMortarStatusEffect")) as GameObject;
            case StatusEffectType.TurtleFlip:
                return Object.Instantiate(Resources.Load(prefabPath + "TurtleFlippedStatusEffect")) as GameObject;
            case StatusEffectType.Attitude:
                return Object.Instantiate(Resources.Load(prefabPath + "AttitudeStatusEffect")) as GameObject;
            case StatusEffectType.SuperComboAttack:
                return Object.Instantiate(Resources.Load(prefabPath + "SuperComboAttackStatusEffect")) as GameObject;
            case StatusEffectType.GroupHug:
                return Object.Instantiate(Resources.Load(prefabPath + "GroupHugStatusEffect")) as GameObject;
            case StatusEffectType.YellowEnemyLatch:
                return Object.Instantiate(Resources.Load(prefabPath + "YellowEnemyLatchStatusEffect")) as GameObject;
            case StatusEffectType.Frozen:
                return Object.Instantiate(Resources.Load(prefabPath + "FrozenStatusEffect")) as GameObject;
            case StatusEffectType.FrozenImmunity:
                return Object.Instantiate(Resources.Load(prefabPath + "FrozenImmunityStatusEffect")) as GameObject;
	        case StatusEffectType.GreenSlow:
		        return Object.Instantiate(Resources.Load(prefabPath + "GreenSlowStatusEffect")) as GameObject;
			case StatusEffectType.FireFists:
				return Object.Instantiate(Resources.Load(prefabPath + "FireFistsStatusEffect")) as GameObject;
			case StatusEffectType.IceBreath:
				return Object.Instantiate(Resources.Load(prefabPath + "IceBreathStatusEffect")) as GameObject;
	        case StatusEffectType.YellowImmunity:
		        return Object.Instantiate(Resources.Load(prefabPath + "YellowImmunityStatusEffect")) as GameObject;
            default:
                Debug.LogError("Could not find the " + type.ToString() + " effect object you are looking for.");
                return null;
        }
    }
}
#endregion

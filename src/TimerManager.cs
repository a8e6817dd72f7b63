using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs delayed calls in scaled game time. Timers live on one object that outlasts scene loads,
/// so a scene change must clear them (ClearAllTimers) before their callbacks reach objects that
/// are gone.
/// </summary>
public class TimerManager : MonoBehaviour
{
    private static TimerManager _instance;

    private List<Timer> timers = new List<Timer>();

    private static TimerManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject managerObject = new GameObject("TimerManager");
                DontDestroyOnLoad(managerObject);
                _instance = managerObject.AddComponent<TimerManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Calls callback once after delay seconds. The returned timer can be passed to StopTimer.
    /// </summary>
    public static Timer StartTimer(float delay, Action callback)
    {
        Timer timer = new Timer(delay, callback);
        instance.timers.Add(timer);
        return timer;
    }

    /// <summary>
    /// Cancels the timer; its callback runs now only when invokeCallback is true. A null or
    /// finished timer is ignored.
    /// </summary>
    public static void StopTimer(Timer timer, bool invokeCallback = false)
    {
        if (timer == null)
        {
            return;
        }

        instance.timers.Remove(timer);
        timer.Stop(invokeCallback);
    }

    public static void ClearAllTimers()
    {
        instance.timers.Clear();
    }

    /// <summary>
    /// Works on a copy, so callbacks may start or stop timers.
    /// </summary>
    void Update()
    {
        List<Timer> current = new List<Timer>(timers);
        for (int i = 0; i < current.Count; i++)
        {
            Timer timer = current[i];
            if (!timers.Contains(timer))
            {
                continue;
            }

            timer.UpdateTimer(Time.deltaTime);

            if (!timer.isRunning)
            {
                timers.Remove(timer);
            }
        }
    }
}

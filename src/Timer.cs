using System;

/// <summary>
/// A countdown that its owner drives with UpdateTimer. When the time is up the callback runs;
/// a repeating timer then starts its next round, any other timer stops.
/// </summary>
public class Timer
{
    private float duration;
    private Action callback;
    private bool repeat;
    private bool running;
    private float elapsed;

    /// <summary>
    /// A timer made with start false waits for RestartTimer before it counts.
    /// </summary>
    public Timer(float duration, Action callback, bool repeat = false, bool start = true)
    {
        this.duration = duration;
        this.callback = callback;
        this.repeat = repeat;
        this.running = start;
        this.elapsed = 0f;
    }

    public bool isRunning
    {
        get { return running; }
    }

    /// <summary>
    /// Starts counting again from zero, with the new duration and callback.
    /// </summary>
    public void RestartTimer(float duration, Action callback)
    {
        this.duration = duration;
        this.callback = callback;
        this.elapsed = 0f;
        this.running = true;
    }

    /// <summary>
    /// The callback runs at most once per call, even when deltaTime spans several rounds of a
    /// repeating timer.
    /// </summary>
    public void UpdateTimer(float deltaTime)
    {
        if (!running)
        {
            return;
        }

        elapsed += deltaTime;

        if (elapsed < duration)
        {
            return;
        }

        if (repeat)
        {
            elapsed = 0f;
        }
        else
        {
            running = false;
        }

        if (callback != null)
        {
            callback();
        }
    }

    public void Stop(bool invokeCallback)
    {
        bool wasRunning = running;
        running = false;

        if (invokeCallback && wasRunning && callback != null)
        {
            callback();
        }
    }
}

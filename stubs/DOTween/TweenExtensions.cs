// Stand-in for the DOTween plugin: the chained settings (SetEase, SetDelay, OnComplete, Append …) and the controls (Kill, IsPlaying, WaitForCompletion …) on a tween.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Settings, chained as the plugin's are. A null or killed tween is left alone.</summary>
    public static class TweenSettingsExtensions
    {
        static bool Usable(Tween t) { return t != null && t.active; }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Usable(t)) t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Usable(t) && !t.reached) t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (Usable(t) && !t.reached)
            {
                t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        /// <summary>The duration becomes units per second; no effect inside a sequence.</summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (Usable(t) && !t.started && t.parent == null) t.speedBased = isSpeedBased;
            return t;
        }

        /// <summary>The object that DOKill / DOTween.Kill find the tween by.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Usable(t)) t.target = target;
            return t;
        }

        /// <summary>Called once when the tween reaches its end (not when it is killed).</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t)) t.onComplete = action;
            return t;
        }

        /// <summary>Called every frame that the tween moves.</summary>
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t)) t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (Usable(s)) s.Add(s.duration, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (Usable(s)) s.Add(atPosition, t);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (Usable(s) && callback != null) s.AddCallback(s.duration, callback);
            return s;
        }
    }

    /// <summary>Controls and queries. A null or killed tween is left alone.</summary>
    public static class TweenExtensions
    {
        /// <summary>Stops the tween for good; with complete it first jumps to the end (OnComplete fires).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.Kill(complete);
        }

        /// <summary>True while the tween is alive and running (also during its delay).</summary>
        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.playing;
        }

        /// <summary>Seconds of one loop, or of all loops (infinite loops: Infinity).</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (!includeLoops) return t.duration;
            return t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
        }

        public static float Delay(this Tween t)
        {
            return t != null && t.active ? t.delay : 0f;
        }

        /// <summary>How far through the tween is, 0..1 (of all loops, or of the current loop).</summary>
        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (t.duration <= 0f) return t.reached ? 1f : 0f;
            if (includeLoops)
            {
                double total = t.TotalDuration;
                return double.IsInfinity(total) ? 0f : (float)(t.position / total);
            }
            if (t.complete) return 1f;
            double inLoop = t.position % t.duration;
            return (float)(inLoop / t.duration);
        }

        /// <summary>Reads the start values now (a speed-based tween then knows its duration).</summary>
        public static T ForceInit<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.parent == null) t.Startup();
            return t;
        }

        /// <summary>For a coroutine: waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            if (t == null || !t.active) return null;
            return new WaitForTweenCompletion(t);
        }

        sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;
            public WaitForTweenCompletion(Tween tween) { this.tween = tween; }
            public override bool keepWaiting { get { return tween.active && !tween.complete; } }
        }
    }
}

// Stand-in for the DOTween plugin: Tween and Tweener, a value changed from start to end over time.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode
    {
        /// <summary>Shortest way round on each axis.</summary>
        Fast,
        /// <summary>Straight from the start angles to the end angles, turning past 360 if told to.</summary>
        FastBeyond360
    }

    /// <summary>
    /// A tween or a sequence. It waits out its delay, reads its start value, then moves through its
    /// loops each frame by the frame's time (scaled, or unscaled when time-scale independent).
    /// </summary>
    public abstract class Tween
    {
        internal const double Epsilon = 1e-5;

        /// <summary>This tween's own speed multiplier.</summary>
        public float timeScale = 1f;

        internal object target;
        internal float delay;
        internal float elapsedDelay;
        internal float duration;          // one loop, in seconds (units per second while speed-based and not started)
        internal int loops = 1;           // -1: for ever
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal bool speedBased;
        internal bool independentUpdate;
        internal bool autoKill = true;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;

        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        internal bool reached;            // placed at least once
        internal Sequence parent;
        internal double position;         // time after the delay, 0 .. TotalDuration

        internal Tween()
        {
            independentUpdate = DOTween.defaultTimeScaleIndependent;
        }

        internal double TotalDuration { get { return loops < 0 ? double.PositiveInfinity : (double)duration * loops; } }

        internal bool TargetDestroyed { get { return target is UnityEngine.Object o && o == null; } }

        /// <summary>Reads the start values (once); false if that failed and the tween was dropped.</summary>
        internal bool Startup()
        {
            if (started) return true;
            started = true;
            try
            {
                if (!TargetDestroyed) OnStartup();
            }
            catch (Exception e)
            {
                SafeModeCaught(e);
                return false;
            }
            return true;
        }

        internal virtual void OnStartup() { }

        /// <summary>One frame for a tween at the top level (not inside a sequence).</summary>
        internal void Tick(float dt)
        {
            if (!active || !playing || parent != null) return;
            if (TargetDestroyed) { Kill(false); return; }
            dt *= timeScale;
            if (elapsedDelay < delay)
            {
                if (dt <= 0f) return;
                elapsedDelay += dt;
                if (elapsedDelay < delay - Epsilon) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            if (!Startup()) return;
            Goto(position + dt);
        }

        /// <summary>Places the tween at a time after its delay, applying the value and firing callbacks.</summary>
        internal abstract void Goto(double newPosition);

        /// <summary>Runs the completion: OnComplete once, then the kill at the top level.</summary>
        internal void Finish()
        {
            if (complete) return;
            complete = true;
            if (parent == null) playing = false;
            Call(onComplete);
            if (parent == null && autoKill) Kill(false);
        }

        internal void Complete()
        {
            if (!active || complete || loops < 0 || parent != null) return;
            elapsedDelay = delay;
            if (!Startup()) return;
            Goto(TotalDuration);
        }

        internal void Kill(bool completeFirst)
        {
            if (!active || parent != null) return;
            if (completeFirst) Complete();
            if (!active) return;
            Deactivate();
        }

        internal virtual void Deactivate()
        {
            active = false;
            playing = false;
        }

        /// <summary>A getter or setter threw: DOTween's safe mode drops the tween with a warning.</summary>
        internal void SafeModeCaught(Exception e)
        {
            UnityEngine.Debug.LogWarning("DOTween safe mode: a tween's target or getter/setter failed and the tween was killed (" + e.GetType().Name + ": " + e.Message + ")");
            Sequence root = parent;
            while (root != null && root.parent != null) root = root.parent;
            if (root != null) root.Kill(false);
            else if (active) Deactivate();
        }

        /// <summary>Calls a game callback; what it throws is logged as Unity would, and the tween goes on.</summary>
        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Engine.ReportException(e); }
        }
    }

    /// <summary>A tween of one value (a property, a transform's position, scale or rotation, a shake).</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            ease = Ease.OutQuad;
        }

        /// <summary>Distance from start to end, for speed-based tweens.</summary>
        internal virtual float Distance() { return 0f; }

        /// <summary>Writes the value at eased progress t (0 start, 1 end) of loop number increment for Incremental loops.</summary>
        internal abstract void Apply(float t, int increment);

        internal override void OnStartup()
        {
            ReadStart();
            if (speedBased && parent == null)
            {
                float speed = duration;
                duration = speed > 0f ? Distance() / speed : 0f;
            }
        }

        internal abstract void ReadStart();

        internal override void Goto(double newPosition)
        {
            double total = TotalDuration;
            if (newPosition < 0) newPosition = 0;
            if (newPosition > total) newPosition = total;
            position = newPosition;
            reached = true;

            bool atEnd = !double.IsInfinity(total) && newPosition >= total - Epsilon;
            int loop;
            double fraction;
            if (atEnd) { loop = Math.Max(loops - 1, 0); fraction = 1; }
            else if (duration <= 0f) { loop = 0; fraction = 1; }
            else
            {
                loop = (int)Math.Floor(newPosition / duration);
                fraction = (newPosition - (double)loop * duration) / duration;
            }
            if (!atEnd && complete) complete = false;   // sent back by a sequence or a negative time scale

            bool forward = !(loopType == LoopType.Yoyo && loop % 2 == 1);
            float t = (float)(forward ? fraction : 1 - fraction);
            if (!TargetDestroyed)
            {
                try { Apply(EaseCurve.Evaluate(ease, t), loopType == LoopType.Incremental ? loop : 0); }
                catch (Exception e) { SafeModeCaught(e); return; }
            }
            Call(onUpdate);
            if (!active) return;
            if (atEnd) Finish();
        }
    }

    /// <summary>A value read and written through delegates, kept as a Vector4 (float, Vector2, Vector3, Color).</summary>
    internal sealed class ValueTweener : Tweener
    {
        readonly Func<Vector4> read;
        readonly Action<Vector4> write;
        readonly Func<Vector4, Vector4, Vector4> adjustEnd;
        Vector4 start;
        Vector4 end;
        Vector4 endGiven;
        readonly bool snapping;

        internal ValueTweener(Func<Vector4> read, Action<Vector4> write, Vector4 endValue, float duration,
                              Func<Vector4, Vector4, Vector4> adjustEnd = null, bool snapping = false)
        {
            this.read = read;
            this.write = write;
            this.adjustEnd = adjustEnd;
            this.snapping = snapping;
            endGiven = end = endValue;
            this.duration = duration;
        }

        /// <summary>A tween with a fixed start value (nothing is read at start).</summary>
        internal ValueTweener(Action<Vector4> write, Vector4 startValue, Vector4 endValue, float duration) : this(null, write, endValue, duration)
        {
            start = startValue;
        }

        internal override void ReadStart()
        {
            if (read != null) start = read();
            end = adjustEnd != null ? adjustEnd(start, endGiven) : endGiven;
        }

        internal override float Distance() { return (end - start).magnitude; }

        internal override void Apply(float t, int increment)
        {
            Vector4 change = end - start;
            Vector4 v = t == 1f ? end : t == 0f ? start : start + change * t;
            if (increment != 0) v += change * increment;
            if (snapping) v = new Vector4(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z), Mathf.Round(v.w));
            write(v);
        }
    }

    /// <summary>A shake or punch: offsets from the start value along a path of points that ends back at the start.</summary>
    internal sealed class OffsetTweener : Tweener
    {
        readonly Func<Vector3> read;
        readonly Action<Vector3> write;
        readonly Func<Vector3[]> makePath;
        Vector3 start;
        Vector3[] path;

        internal OffsetTweener(Func<Vector3> read, Action<Vector3> write, Func<Vector3[]> makePath, float duration)
        {
            this.read = read;
            this.write = write;
            this.makePath = makePath;
            this.duration = duration;
        }

        internal override void ReadStart()
        {
            start = read();
            path = makePath();
        }

        internal override void Apply(float t, int increment)
        {
            if (t <= 0f || t >= 1f) { write(start); return; }
            int segments = path.Length - 1;
            float s = t * segments;
            int i = Math.Min((int)s, segments - 1);
            write(start + Vector3.LerpUnclamped(path[i], path[i + 1], s - i));
        }

        /// <summary>Random offsets that swing back and forth, each within 'randomness' degrees of the way back.</summary>
        internal static Vector3[] Shake(float duration, Vector3 strength, int vibrato, float randomness, bool planar, bool fadeOut)
        {
            int segments = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[segments + 1];
            Vector3 direction = Vector3.zero;
            for (int i = 1; i < segments; i++)
            {
                if (i == 1)
                {
                    if (planar)
                    {
                        float angle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
                        direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                    }
                    else direction = UnityEngine.Random.onUnitSphere;
                }
                else if (planar)
                {
                    float turn = UnityEngine.Random.Range(-randomness, randomness);
                    direction = Quaternion.AngleAxis(180f + turn, Vector3.forward) * direction;
                }
                else
                {
                    Quaternion turn = Quaternion.Euler(UnityEngine.Random.Range(-randomness, randomness),
                                                       UnityEngine.Random.Range(-randomness, randomness),
                                                       UnityEngine.Random.Range(-randomness, randomness));
                    direction = (turn * -direction).normalized;
                }
                float decay = fadeOut ? (segments - i) / (float)segments : 1f;
                points[i] = Vector3.Scale(direction, strength) * decay;
            }
            return points;
        }

        /// <summary>Out along the punch, back past the start by 'elasticity', fading to the start.</summary>
        internal static Vector3[] Punch(float duration, Vector3 punch, int vibrato, float elasticity)
        {
            int segments = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[segments + 1];
            for (int i = 1; i < segments; i++)
            {
                float decay = (segments - i) / (float)(segments - 1);
                points[i] = i % 2 == 1 ? punch * decay : -punch * (decay * Mathf.Clamp01(elasticity));
            }
            return points;
        }
    }
}

// Stand-in for the DOTween plugin: the DOTween entry point (generic tweens, sequences, kill by target) and the frame loop that runs tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>New tweens run on unscaled time (ignoring Time.timeScale) while this is set.</summary>
        public static bool defaultTimeScaleIndependent;

        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener(() => new Vector4(getter(), 0f, 0f, 0f), v => setter(v.x),
                                                     new Vector4(endValue, 0f, 0f, 0f), duration));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener(() => getter(), v => setter(v), endValue, duration));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener(() => getter(), v => setter(v), endValue, duration));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener(() => getter(), v => setter(v), endValue, duration));
        }

        /// <summary>A float from a given start to an end, with no getter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener(v => setter(v.x), new Vector4(startValue, 0f, 0f, 0f),
                                                     new Vector4(endValue, 0f, 0f, 0f), duration));
        }

        /// <summary>Only the alpha of a colour; the rest of the colour is left as it is each frame.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener(
                () => new Vector4(getter().a, 0f, 0f, 0f),
                v => { Color c = getter(); c.a = v.x; setter(c); },
                new Vector4(endValue, 0f, 0f, 0f), duration));
        }

        /// <summary>Kills the tweens whose target is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int killed = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (!t.active || t.parent != null || !ReferenceEquals(t.target, targetOrId)) continue;
                t.Kill(complete);
                killed++;
            }
            return killed;
        }

        /// <summary>Drops every tween at once, firing no callbacks.</summary>
        public static void Clear(bool destroy = false)
        {
            TweenManager.Clear();
        }
    }

    /// <summary>Keeps the running tweens and moves them each frame, hooked into the engine's frame loop on first use.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                Engine.Updated += Update;
            }
            tweens.Add(tween);
            return tween;
        }

        internal static Tween[] Snapshot() { return tweens.ToArray(); }

        internal static void Clear()
        {
            foreach (Tween t in tweens.ToArray())
                if (t.active) t.Deactivate();
            tweens.Clear();
        }

        static void Update()
        {
            float scaled = Time.deltaTime;
            float unscaled = Time.unscaledDeltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                t.Tick(t.independentUpdate ? unscaled : scaled);
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }
    }
}

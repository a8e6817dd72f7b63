// Stand-in for the DOTween plugin: the DO… shortcuts on Transform (move, scale, rotate, shake, punch) and DOKill.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Each shortcut's target is its component, so DOKill on that component finds it.</summary>
    public static class ShortcutExtensions
    {
        static T Targeted<T>(T tween, Component target) where T : Tween
        {
            tween.target = target;
            return TweenManager.Add(tween);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener(() => target.position, v => target.position = v, endValue, duration, null, snapping), target);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener(() => new Vector4(target.position.y, 0f, 0f, 0f),
                v => { Vector3 p = target.position; p.y = v.x; target.position = p; },
                new Vector4(endValue, 0f, 0f, 0f), duration, null, snapping), target);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener(() => new Vector4(target.position.z, 0f, 0f, 0f),
                v => { Vector3 p = target.position; p.z = v.x; target.position = p; },
                new Vector4(endValue, 0f, 0f, 0f), duration, null, snapping), target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener(() => target.localPosition, v => target.localPosition = v, endValue, duration, null, snapping), target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener(() => new Vector4(target.localPosition.y, 0f, 0f, 0f),
                v => { Vector3 p = target.localPosition; p.y = v.x; target.localPosition = p; },
                new Vector4(endValue, 0f, 0f, 0f), duration, null, snapping), target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Targeted(new ValueTweener(() => target.localScale, v => target.localScale = v, endValue, duration), target);
        }

        /// <summary>Local Euler angles to the end angles: Fast takes the short way round on each axis, FastBeyond360 goes straight (e.g. 0 to 1800 spins five times).</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Targeted(new ValueTweener(() => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v),
                endValue, duration, mode == RotateMode.Fast ? ShortestAngles : null), target);
        }

        static Vector4 ShortestAngles(Vector4 start, Vector4 end)
        {
            return new Vector4(start.x + Mathf.DeltaAngle(start.x, end.x), start.y + Mathf.DeltaAngle(start.y, end.y),
                               start.z + Mathf.DeltaAngle(start.z, end.z), 0f);
        }

        /// <summary>Shakes the position in the screen plane, back to where it was at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, true, fadeOut);
        }

        /// <summary>Shakes the position by up to 'strength' on each axis, back to where it was at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, duration, strength, vibrato, randomness, false, fadeOut);
        }

        static Tweener Shake(Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool planar, bool fadeOut)
        {
            return Targeted(new OffsetTweener(() => target.localPosition, v => target.localPosition = v,
                () => OffsetTweener.Shake(duration, strength, vibrato, randomness, planar, fadeOut), duration), target);
        }

        /// <summary>Shakes the local rotation by up to 'strength' degrees on each axis, back to where it was at the end.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Targeted(new OffsetTweener(() => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v),
                () => OffsetTweener.Shake(duration, strength, vibrato, randomness, false, fadeOut), duration), target);
        }

        /// <summary>Shakes the local scale by up to 'strength' on each axis, back to where it was at the end.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Vector3 s = new Vector3(strength, strength, strength);
            return Targeted(new OffsetTweener(() => target.localScale, v => target.localScale = v,
                () => OffsetTweener.Shake(duration, s, vibrato, randomness, false, fadeOut), duration), target);
        }

        /// <summary>Scales out by 'punch' and springs back, ending at the scale it had.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Targeted(new OffsetTweener(() => target.localScale, v => target.localScale = v,
                () => OffsetTweener.Punch(duration, punch, vibrato, elasticity), duration), target);
        }

        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}

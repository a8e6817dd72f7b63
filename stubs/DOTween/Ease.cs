// Stand-in for the DOTween plugin: the Ease names and the easing curves behind them.
using System;

namespace DG.Tweening
{
    /// <summary>The usual easing curves; a tween's default is OutQuad, a sequence's Linear.</summary>
    public enum Ease
    {
        /// <summary>
        /// This stub's enum has no Flash, InFlash, OutFlash or InOutFlash values and none of the
        /// internal values DOTween's Ease has.
        /// </summary>
        Unset,
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    /// <summary>Maps a linear 0..1 progress to the eased progress (Back and Elastic overshoot outside 0..1).</summary>
    internal static class EaseCurve
    {
        /// <summary>
        /// This stub fixes the Back overshoot at this value for every tween, while DOTween reads it
        /// from the overshoot a tween passes to SetEase, with this value only as its default.
        /// </summary>
        const double BackOvershoot = 1.70158;

        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            return (float)Evaluate(ease, (double)t);
        }

        static double Evaluate(Ease ease, double t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -(Math.Cos(Math.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5 ? 2 * t * t : 1 - Math.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - Math.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5 ? 4 * t * t * t : 1 - Math.Pow(-2 * t + 2, 3) / 2;
                case Ease.InQuart: return Math.Pow(t, 4);
                case Ease.OutQuart: return 1 - Math.Pow(1 - t, 4);
                case Ease.InOutQuart: return t < 0.5 ? 8 * Math.Pow(t, 4) : 1 - Math.Pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return Math.Pow(t, 5);
                case Ease.OutQuint: return 1 - Math.Pow(1 - t, 5);
                case Ease.InOutQuint: return t < 0.5 ? 16 * Math.Pow(t, 5) : 1 - Math.Pow(-2 * t + 2, 5) / 2;
                case Ease.InExpo: return Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return 1 - Math.Pow(2, -10 * t);
                case Ease.InOutExpo: return t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5 ? (1 - Math.Sqrt(1 - 4 * t * t)) / 2 : (Math.Sqrt(1 - Math.Pow(-2 * t + 2, 2)) + 1) / 2;
                // This stub's Elastic curves use a fixed amplitude and period, while DOTween takes
                // both from the arguments a tween passes to SetEase.
                case Ease.InElastic:
                    return -Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * (2 * Math.PI / 3));
                case Ease.OutElastic:
                    return Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1;
                case Ease.InOutElastic:
                    {
                        double c = 2 * Math.PI / 4.5;
                        return t < 0.5
                            ? -(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * c)) / 2
                            : Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * c) / 2 + 1;
                    }
                case Ease.InBack: return (BackOvershoot + 1) * t * t * t - BackOvershoot * t * t;
                case Ease.OutBack:
                    {
                        double u = t - 1;
                        return 1 + (BackOvershoot + 1) * u * u * u + BackOvershoot * u * u;
                    }
                case Ease.InOutBack:
                    {
                        double s = BackOvershoot * 1.525;
                        return t < 0.5
                            ? Math.Pow(2 * t, 2) * ((s + 1) * 2 * t - s) / 2
                            : (Math.Pow(2 * t - 2, 2) * ((s + 1) * (t * 2 - 2) + s) + 2) / 2;
                    }
                case Ease.InBounce: return 1 - OutBounce(1 - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5 ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
                default: return t;
            }
        }

        static double OutBounce(double t)
        {
            const double n = 7.5625, d = 2.75;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5 / d; return n * t * t + 0.75; }
            if (t < 2.5 / d) { t -= 2.25 / d; return n * t * t + 0.9375; }
            t -= 2.625 / d;
            return n * t * t + 0.984375;
        }
    }
}

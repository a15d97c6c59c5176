// Stand-in for DOTween's Ease enum, its easing equations (EaseManager) and its callback and getter/setter delegates.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart,
        InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic,
        InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash,
        INTERNAL_Zero, INTERNAL_Custom
    }

    public delegate void TweenCallback();

    // Robert Penner's equations as DOTween uses them (overshoot 1.70158, elastic period 0.3); the Flash eases and a
    // custom curve, which nothing here sets, run linear.
    static class EaseManager
    {
        const float S = 1.70158f, P = 0.3f;
        const double Pi = Math.PI;

        public static float Evaluate(Ease ease, float time, float duration)
        {
            if (duration <= 0f || ease == Ease.INTERNAL_Zero) return 1f;
            double t = Math.Min(Math.Max(time / duration, 0f), 1f);
            return (float)Ev(ease == Ease.Unset ? DOTween.defaultEaseType : ease, t);
        }

        static double In(double t, int p) { return Math.Pow(t, p); }
        static double Out(double t, int p) { return 1 - Math.Pow(1 - t, p); }
        static double InOut(double t, int p) { return t < 0.5 ? Math.Pow(2, p - 1) * Math.Pow(t, p) : 1 - Math.Pow(2 - 2 * t, p) / 2; }
        static double OutBounce(double t)
        {
            if (t < 1 / 2.75) return 7.5625 * t * t;
            if (t < 2 / 2.75) { t -= 1.5 / 2.75; return 7.5625 * t * t + 0.75; }
            if (t < 2.5 / 2.75) { t -= 2.25 / 2.75; return 7.5625 * t * t + 0.9375; }
            t -= 2.625 / 2.75; return 7.5625 * t * t + 0.984375;
        }
        static double Elastic(double t, double p) { return -Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - p / 4) * 2 * Pi / p); }

        static double Ev(Ease ease, double t)
        {
            switch (ease)
            {
                case Ease.InSine: return 1 - Math.Cos(t * Pi / 2);
                case Ease.OutSine: return Math.Sin(t * Pi / 2);
                case Ease.InOutSine: return -0.5 * (Math.Cos(Pi * t) - 1);
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t == 0 ? 0 : Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t == 1 ? 1 : 1 - Math.Pow(2, -10 * t);
                case Ease.InOutExpo: return t == 0 || t == 1 ? t : t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc: return t < 0.5 ? (1 - Math.Sqrt(1 - 4 * t * t)) / 2 : (Math.Sqrt(1 - Math.Pow(2 - 2 * t, 2)) + 1) / 2;
                case Ease.InElastic: return t == 0 || t == 1 ? t : Elastic(t, P);
                case Ease.OutElastic: return t == 0 || t == 1 ? t : 1 - Elastic(1 - t, P);
                case Ease.InOutElastic: return t == 0 || t == 1 ? t : t < 0.5 ? Elastic(2 * t, P * 1.5) / 2 : 1 - Elastic(2 - 2 * t, P * 1.5) / 2;
                case Ease.InBack: return t * t * ((S + 1) * t - S);
                case Ease.OutBack: t -= 1; return t * t * ((S + 1) * t + S) + 1;
                case Ease.InOutBack:
                    const double s = S * 1.525;
                    return t < 0.5 ? 2 * t * t * ((s + 1) * 2 * t - s) : (Math.Pow(2 * t - 2, 2) * ((s + 1) * (2 * t - 2) + s) + 2) / 2;
                case Ease.InBounce: return 1 - OutBounce(1 - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5 ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
                default: return t;
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

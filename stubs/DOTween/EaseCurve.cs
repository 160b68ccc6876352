// Stand-in for DOTween (DG.Tweening.Core): the ease curves, own formulas mapping 0..1 time to 0..1 progress. See README.
using System;

namespace DG.Tweening.Core
{
    internal static class EaseCurve
    {
        const float HalfPi = (float)(Math.PI / 2);

        public static float Evaluate(Ease ease, float t, float overshoot, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - Pow(1 - t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1 - Pow(1 - t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1 - Pow(1 - t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0 || t >= 1)
                    {
                        return t <= 0 ? 0 : 1;
                    }
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1 - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2 : ((float)Math.Sqrt(1 - (2 * t - 2) * (2 * t - 2)) + 1) / 2;
                case Ease.InElastic: return 1 - OutElastic(1 - t, overshoot, period);
                case Ease.OutElastic: return OutElastic(t, overshoot, period);
                case Ease.InOutElastic:
                    return t < 0.5f ? (1 - OutElastic(1 - 2 * t, overshoot, period)) / 2 : (1 + OutElastic(2 * t - 1, overshoot, period)) / 2;
                case Ease.InBack: return t * t * ((overshoot + 1) * t - overshoot);
                case Ease.OutBack: return 1 - InBack(1 - t, overshoot);
                case Ease.InOutBack: return t < 0.5f ? InBack(2 * t, overshoot) / 2 : 1 - InBack(2 - 2 * t, overshoot) / 2;
                case Ease.InBounce: return 1 - OutBounce(1 - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash:
                    // The period argument is not passed on, so Flash eases here ignore it; DOTween
                    // uses period as the power of each flash.
                    return Flash(ease, t, overshoot);
                default:
                    // Unset, and any value not listed, always gives OutQuad here; DOTween instead
                    // uses its settable default ease type, which starts as OutQuad.
                    return 1 - (1 - t) * (1 - t);
            }
        }

        static float Pow(float t, int n)
        {
            return (float)Math.Pow(t, n);
        }

        static float InOut(float t, int n)
        {
            return t < 0.5f ? Pow(2 * t, n) / 2 : 1 - Pow(2 - 2 * t, n) / 2;
        }

        static float InBack(float t, float s)
        {
            return t * t * ((s + 1) * t - s);
        }

        static float OutElastic(float t, float amplitude, float period)
        {
            if (t <= 0 || t >= 1)
            {
                return t <= 0 ? 0 : 1;
            }
            if (period <= 0)
            {
                period = 0.3f;
            }
            float s;
            if (amplitude < 1)
            {
                amplitude = 1;
                s = period / 4;
            }
            else
            {
                s = period / (float)(2 * Math.PI) * (float)Math.Asin(1 / amplitude);
            }
            return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2 * Math.PI) / period) + 1;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1 / d)
            {
                return n * t * t;
            }
            if (t < 2 / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        // Flash eases go from start to end and back `overshoot` times (rounded, at least once): an odd count ends
        // on the end value, an even count back on the start value. The In/Out/InOut variants shape each stroke.
        static float Flash(Ease ease, float t, float overshoot)
        {
            int strokes = Math.Max(1, (int)Math.Round(overshoot));
            float s = t * strokes;
            int stroke = Math.Min((int)s, strokes - 1);
            float f = s - stroke;
            switch (ease)
            {
                case Ease.InFlash: f = f * f; break;
                case Ease.OutFlash: f = 1 - (1 - f) * (1 - f); break;
                case Ease.InOutFlash: f = f * f * (3 - 2 * f); break;
            }
            return stroke % 2 == 0 ? f : 1 - f;
        }
    }
}

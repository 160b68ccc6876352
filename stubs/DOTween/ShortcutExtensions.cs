// Stand-in for DOTween (DG.Tweening): the shortcut tweens on Transform, RectTransform, uGUI, sprites and CanvasGroup. Own code; see README.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The fixed seed makes shake offsets come out in the same order on every run, unlike
        /// DOTween, which draws them from Unity's random generator.
        /// </summary>
        static readonly System.Random random = new System.Random(7);

        internal static T Target<T>(T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }

        internal static TweenerCore<float, float, FloatOptions> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping)
        {
            return Target(DOTween.Create<float, float, FloatOptions>(getter, setter, endValue, duration, v => v,
                (s, e, t) => Snap(s + (e - s) * t, snapping)), target);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
        {
            return Target(DOTween.Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, v => v,
                (s, e, t) => Snap(s + (e - s) * t, snapping)), target);
        }

        internal static TweenerCore<Vector2, Vector2, VectorOptions> Vector(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, bool snapping)
        {
            return Target(DOTween.Create<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, v => v,
                (s, e, t) => snapping ? new Vector2(Snap(s.x + (e.x - s.x) * t, true), Snap(s.y + (e.y - s.y) * t, true)) : s + (e - s) * t), target);
        }

        internal static TweenerCore<Color, Color, ColorOptions> Colour(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Target(DOTween.Create<Color, Color, ColorOptions>(getter, setter, endValue, duration, v => v, (s, e, t) => s + (e - s) * t), target);
        }

        // Fades only the alpha; the colour's other channels stay whatever they are at each step.
        internal static TweenerCore<float, float, FloatOptions> Alpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return Float(target, () => getter().a, a =>
            {
                Color c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration, false);
        }

        static float Snap(float v, bool snapping)
        {
            return snapping ? (float)Math.Round(v) : v;
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        }

        static float ShortestAngle(float from, float to)
        {
            float d = (to - from) % 360;
            if (d > 180)
            {
                d -= 360;
            }
            if (d < -180)
            {
                d += 360;
            }
            return d;
        }

        // Punch: out to start + punch and back, vibrato times, shrinking to nothing at the end; elasticity scales the
        // swings past the start (0 = never beyond the start, 1 = as far as the punch).
        static TweenerCore<Vector3, Vector3, VectorOptions> Punch(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity, bool snapping)
        {
            int swings = Math.Max(1, vibrato);
            TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.Create<Vector3, Vector3, VectorOptions>(getter, setter, Vector3.zero, duration, v => v, (s, e, p) =>
            {
                float f = (float)Math.Sin(Math.PI * swings * p) * (1 - p);
                if (f < 0)
                {
                    f *= elasticity;
                }
                return Snap(s + punch * f, snapping);
            });
            t.ease = Ease.Linear;
            return Target(t, target);
        }

        // Shake: random offsets (up to strength per axis; randomness 0..180 widens their spread) vibrato times a second,
        // fading to nothing if fadeOut, always ending back on the start value.
        static TweenerCore<Vector3, Vector3, VectorOptions> Shake(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            Vector3[] points = new Vector3[n + 1];
            float spread = Math.Min(Math.Abs(randomness), 180) / 180;
            for (int k = 1; k < n; k++)
            {
                float amplitude = fadeOut ? 1 - (float)k / n : 1;
                float sign = k % 2 == 1 ? 1 : -1;
                points[k] = new Vector3(
                    strength.x * Offset(sign, amplitude, spread),
                    strength.y * Offset(sign, amplitude, spread),
                    strength.z * Offset(sign, amplitude, spread));
            }
            points[0] = Vector3.zero;
            points[n] = Vector3.zero;
            TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.Create<Vector3, Vector3, VectorOptions>(getter, setter, Vector3.zero, duration, v => v, (s, e, p) =>
            {
                float at = Math.Clamp(p, 0, 1) * n;
                int k = Math.Min((int)at, n - 1);
                float f = at - k;
                return Snap(s + points[k] + (points[k + 1] - points[k]) * f, snapping);
            });
            t.ease = Ease.Linear;
            return Target(t, target);
        }

        static float Offset(float sign, float amplitude, float spread)
        {
            float r = (float)random.NextDouble();
            if (random.NextDouble() < spread / 2)
            {
                sign = -sign;
            }
            return sign * amplitude * (1 - spread * r);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// Returns a float tweener on x alone, whereas DOTween's DOScaleX, like its single-axis
        /// move shortcuts below, is a Vector3 tweener constrained to one axis.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOScaleX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.x, x =>
            {
                Vector3 v = target.localScale;
                v.x = x;
                target.localScale = v;
            }, endValue, duration, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.y, y =>
            {
                Vector3 v = target.position;
                v.y = y;
                target.position = v;
            }, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.x, x =>
            {
                Vector3 v = target.localPosition;
                v.x = x;
                target.localPosition = v;
            }, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.y, y =>
            {
                Vector3 v = target.localPosition;
                v.y = y;
                target.localPosition = v;
            }, endValue, duration, snapping);
        }

        // Turns the shortest way to the given euler angles.
        public static TweenerCore<Vector3, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // This is a Vector3 tweener that writes eulerAngles and takes no RotateMode argument,
            // whereas DOTween's DORotate is a Quaternion-over-Vector3 tweener with a RotateMode
            // parameter that defaults to Fast.
            return Target(DOTween.Create<Vector3, Vector3, QuaternionOptions>(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, v => v,
                (s, e, t) => new Vector3(
                    s.x + ShortestAngle(s.x, e.x) * t,
                    s.y + ShortestAngle(s.y, e.y) * t,
                    s.z + ShortestAngle(s.z, e.z) * t)), target);
        }

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Target(DOTween.Create<Quaternion, Quaternion, NoOptions>(() => target.rotation, q => target.rotation = q, endValue, duration, q => q,
                (s, e, t) => Quaternion.Slerp(s, e, t)), target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Punch(target, () => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration, vibrato, elasticity, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return DOShakePosition(target, duration, new Vector3(strength, strength, 0), vibrato, randomness, snapping, fadeOut);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, () => target.localPosition, v => target.localPosition = v, duration, strength, vibrato, randomness, snapping, fadeOut);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return DOShakeRotation(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return Shake(target, () => target.localEulerAngles, v => target.localEulerAngles = v, duration, strength, vibrato, randomness, false, fadeOut);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return DOShakeScale(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return Shake(target, () => target.localScale, v => target.localScale = v, duration, strength, vibrato, randomness, false, fadeOut);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return DOShakeAnchorPos(target, duration, new Vector2(strength, strength), vibrato, randomness, snapping, fadeOut);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, () => target.anchoredPosition, v => target.anchoredPosition = v, duration, new Vector3(strength.x, strength.y, 0), vibrato, randomness, snapping, fadeOut);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.ForTarget(target, t => t.DoKill(complete));
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return DOTween.ForTarget(target, t => t.DoComplete(withCallbacks));
        }

        public static int DORestart(this Component target, bool includeDelay = true)
        {
            return DOTween.ForTarget(target, t => t.DoRestart(includeDelay, -1));
        }
    }

    public static class DOTweenModuleUI
    {
        /// <summary>
        /// Returns a float tweener on alpha here, whereas DOTween's DOFade on a Graphic, like its
        /// DOFade on a SpriteRenderer, returns a Color tweener that changes only the alpha.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.Colour(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration, false);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration, false);
        }

        public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.value, v => target.value = v, endValue, duration, snapping);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);
        }

        /// <summary>
        /// Returns a float tweener here, whereas DOTween's DOAnchorPosX and DOAnchorPosY are
        /// Vector2 tweeners constrained to one axis.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 v = target.anchoredPosition;
                v.x = x;
                target.anchoredPosition = v;
            }, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.anchoredPosition.y, y =>
            {
                Vector2 v = target.anchoredPosition;
                v.y = y;
                target.anchoredPosition = v;
            }, endValue, duration, snapping);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vector(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DONormalizedPos(this ScrollRect target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vector(target, () => target.normalizedPosition, v => target.normalizedPosition = v, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration, snapping);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return ShortcutExtensions.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return ShortcutExtensions.Colour(target, () => target.color, c => target.color = c, endValue, duration);
        }
    }
}

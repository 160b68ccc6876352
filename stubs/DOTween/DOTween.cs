// Stand-in for DOTween (DG.Tweening): the DOTween manager (list of live tweens, driven once a frame) and DOVirtual. Own code; see README.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static AutoPlay defaultAutoPlay = AutoPlay.All;

        static readonly List<Tween> tweens = new List<Tween>();
        static readonly List<Tween> updating = new List<Tween>();

        /// <summary>
        /// Empty here, so the recycling, safe-mode and log-behaviour arguments are all ignored;
        /// DOTween's Init applies these settings and sets up its engine.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour)
        {
        }

        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            // Tweeners and sequences share one list here, so the two capacities are summed,
            // whereas DOTween keeps them apart; the Max stops the capacity from going below the
            // live count, which List would reject.
            tweens.Capacity = Math.Max(tweens.Count, tweenersCapacity + sequencesCapacity);
        }

        // Advances every live top-level tween; the player loop calls this once a frame.
        public static void Update(float deltaTime, float unscaledDeltaTime)
        {
            updating.Clear();
            updating.AddRange(tweens);
            foreach (Tween t in updating)
            {
                if (!t.active)
                {
                    continue;
                }
                if (t.hasLink && (t.link == null || (t.linkBehaviour == LinkBehaviour.KillOnDisable && !t.link.activeInHierarchy)))
                {
                    t.DoKill(false);
                    continue;
                }
                if (t.playing)
                {
                    t.Tick(t.ignoreTimeScale ? unscaledDeltaTime : deltaTime);
                }
            }
            updating.Clear();
        }

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            Add(s, defaultAutoPlay == AutoPlay.All || defaultAutoPlay == AutoPlay.AutoPlaySequences);
            return s;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Create<float, float, FloatOptions>(getter, setter, endValue, duration, v => v, (s, e, t) => s + (e - s) * t);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Create<int, int, NoOptions>(getter, setter, endValue, duration, v => v, (s, e, t) => (int)Math.Round(s + (e - s) * (double)t));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, v => v, (s, e, t) => s + (e - s) * t);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Create<Color, Color, ColorOptions>(getter, setter, endValue, duration, v => v, (s, e, t) => s + (e - s) * t);
        }

        public static List<Tween> PlayingTweens()
        {
            List<Tween> playing = tweens.FindAll(t => t.playing);
            return playing.Count > 0 ? playing : null;
        }

        public static int KillAll(bool complete = false)
        {
            List<Tween> all = new List<Tween>(tweens);
            foreach (Tween t in all)
            {
                t.DoKill(complete);
            }
            return all.Count;
        }

        // There is no tween pool to empty here: killed tweens are left to the garbage collector.
        public static void ClearCachedTweens()
        {
        }

        internal static TweenerCore<T1, T2, TOptions> Create<T1, T2, TOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            Func<T1, T2> read, Func<T2, T2, float, T1> evaluate) where TOptions : struct
        {
            TweenerCore<T1, T2, TOptions> t = new TweenerCore<T1, T2, TOptions>(getter, setter, endValue, duration, read, evaluate);
            Add(t, defaultAutoPlay == AutoPlay.All || defaultAutoPlay == AutoPlay.AutoPlayTweeners);
            return t;
        }

        static void Add(Tween t, bool autoPlay)
        {
            t.playing = autoPlay;
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            List<Tween> found = tweens.FindAll(t => t.active && ReferenceEquals(t.target, target));
            foreach (Tween t in found)
            {
                action(t);
            }
            return found.Count;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence().AppendInterval(delay);
            s.onComplete = callback;
            s.ignoreTimeScale = ignoreTimeScale;
            return s;
        }
    }
}

// Stand-in for DOTween (DG.Tweening): the settings and control extensions on tweens. Own code; see README.
using System.Threading.Tasks;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            t.ease = ease;
            t.overshoot = amplitude;
            t.period = period;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.ignoreTimeScale = isIndependentUpdate;
            return t;
        }

        public static T SetAutoKill<T>(this T t) where T : Tween
        {
            t.autoKill = true;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            return SetLink(t, gameObject, LinkBehaviour.KillOnDestroy);
        }

        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour) where T : Tween
        {
            t.link = gameObject;
            t.hasLink = true;
            t.linkBehaviour = behaviour;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        // The tween runs from the given end value back to the value the target has now, which it takes at once.
        public static T From<T>(this T t) where T : Tweener
        {
            t.SetFrom();
            return t;
        }
    }

    // Control calls on a null tween, or on a tween nested in a sequence, do nothing, as DOTween's do.
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null)
            {
                t.DoPlay();
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.parent == null)
            {
                t.playing = false;
            }
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (t != null && t.active && t.parent == null)
            {
                t.isBackwards = false;
                t.playing = !t.complete;
            }
        }

        public static void PlayBackwards(this Tween t)
        {
            if (t != null && t.active && t.parent == null)
            {
                t.isBackwards = true;
                t.playing = t.time > 0;
            }
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (t != null)
            {
                t.DoRestart(includeDelay, changeDelayTo);
            }
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t != null)
            {
                t.DoRewind(includeDelay);
            }
        }

        public static void Complete(this Tween t)
        {
            Complete(t, false);
        }

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t != null)
            {
                t.DoComplete(withCallbacks);
            }
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null && t.parent == null)
            {
                t.DoKill(complete);
            }
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.playing;
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.active && t.complete;
        }

        public static Task AsyncWaitForCompletion(this Tween t)
        {
            return t == null ? Task.CompletedTask : t.WhenFinished();
        }
    }
}

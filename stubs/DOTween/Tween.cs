// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence with their clock, loops, callbacks. Own code; see README.
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal float period;
        internal bool autoKill = true;
        internal bool ignoreTimeScale;
        internal GameObject link;
        internal bool hasLink;
        internal LinkBehaviour linkBehaviour;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        /// <summary>
        /// Only the final completion has a callback in this stub. DOTween also offers
        /// OnStepComplete, which fires each time a loop ends, and this stub has no counterpart for
        /// it.
        /// </summary>
        internal TweenCallback onComplete;
        internal TweenCallback onKill;
        internal Sequence parent;
        internal bool active = true;
        internal bool playing;
        public bool isBackwards;
        internal bool started;
        internal bool complete;
        internal float elapsedDelay;
        internal float time;
        internal bool atStart = true;
        TaskCompletionSource<bool> finished;

        internal bool Infinite
        {
            get { return loops < 0 && duration > 0; }
        }

        internal float FullDuration
        {
            get { return Infinite ? float.PositiveInfinity : duration * (loops < 1 ? 1 : loops); }
        }

        protected virtual void Startup()
        {
        }

        // Renders the part of one loop from position a to position b (both in 0..duration, already yoyo-mapped).
        internal abstract void Render(float a, float b, bool innerCallbacks, bool fromLoopStart);

        // A new Restart-type loop begins: go back to the start without callbacks.
        internal virtual void ResetForLoop()
        {
        }

        int LoopOf(float t)
        {
            if (duration <= 0)
            {
                return 0;
            }
            int loop = (int)(t / duration);
            return Infinite || loop < loops ? loop : (loops < 1 ? 1 : loops) - 1;
        }

        float Map(int loop, float p)
        {
            return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - p : p;
        }

        // Moves the tween's own clock (delay excluded) to newTime and renders what lies between.
        internal void Goto(float newTime, bool ownCallbacks, bool innerCallbacks)
        {
            float full = FullDuration;
            if (newTime > full)
            {
                newTime = full;
            }
            if (newTime < 0)
            {
                newTime = 0;
            }
            bool fresh = atStart;
            if (!started)
            {
                started = true;
                Startup();
                if (ownCallbacks && onStart != null)
                {
                    onStart();
                }
            }
            float prevTime = time;
            time = newTime;
            int prevLoop = LoopOf(prevTime);
            int newLoop = LoopOf(newTime);
            if (newTime >= prevTime)
            {
                for (int loop = prevLoop; loop <= newLoop && active; loop++)
                {
                    float a = loop == prevLoop ? prevTime - loop * duration : 0;
                    float b = loop == newLoop ? newTime - loop * duration : duration;
                    if (loop != prevLoop && loopType == LoopType.Restart)
                    {
                        ResetForLoop();
                    }
                    Render(Map(loop, a), Map(loop, b), innerCallbacks, fresh || loop != prevLoop);
                }
                atStart = false;
            }
            else
            {
                for (int loop = prevLoop; loop >= newLoop && active; loop--)
                {
                    float a = loop == prevLoop ? prevTime - loop * duration : duration;
                    float b = loop == newLoop ? newTime - loop * duration : 0;
                    Render(Map(loop, a), Map(loop, b), false, false);
                }
                atStart = newTime <= 0;
            }
            if (!active)
            {
                return;
            }
            if (ownCallbacks && onUpdate != null)
            {
                onUpdate();
                if (!active)
                {
                    return;
                }
            }
            bool wasComplete = complete;
            complete = !Infinite && newTime >= full;
            if (complete && !wasComplete && ownCallbacks)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            if (complete && parent == null)
            {
                Finish();
            }
        }

        // One frame of the top-level clock.
        internal void Tick(float deltaTime)
        {
            if (!isBackwards && elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                {
                    return;
                }
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            Goto(isBackwards ? time - deltaTime : time + deltaTime, true, true);
            if (!active)
            {
                return;
            }
            if (isBackwards ? time <= 0 : complete)
            {
                playing = false;
                if (!isBackwards && autoKill)
                {
                    DoKill(false);
                }
            }
        }

        /// <summary>
        /// This only sets the playing flag and fires nothing. DOTween's Play also fires the tween's
        /// OnPlay callback, which this stub lacks.
        /// </summary>
        internal void DoPlay()
        {
            if (active && parent == null)
            {
                playing = true;
            }
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || parent != null || Infinite)
            {
                return;
            }
            elapsedDelay = delay;
            isBackwards = false;
            if (!complete)
            {
                Goto(FullDuration, true, withCallbacks);
            }
            playing = false;
            if (active && autoKill)
            {
                DoKill(false);
            }
        }

        /// <summary>
        /// No rewind callback exists in this stub, and the Goto(0) call here fires no callbacks.
        /// DOTween has an OnRewind callback that fires both when Rewind is called and when a tween
        /// playing backwards reaches its start.
        /// </summary>
        internal void DoRewind(bool includeDelay)
        {
            if (!active || parent != null)
            {
                return;
            }
            playing = false;
            isBackwards = false;
            if (includeDelay)
            {
                elapsedDelay = 0;
            }
            if (started)
            {
                Goto(0, false, false);
            }
            atStart = true;
            complete = false;
            if (finished != null && finished.Task.IsCompleted)
            {
                finished = null;
            }
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!active || parent != null)
            {
                return;
            }
            if (changeDelayTo >= 0)
            {
                delay = changeDelayTo;
            }
            DoRewind(includeDelay);
            playing = true;
        }

        internal void DoKill(bool completeFirst)
        {
            if (!active)
            {
                return;
            }
            if (completeFirst)
            {
                DoComplete(true);
                if (!active)
                {
                    return;
                }
            }
            active = false;
            playing = false;
            if (parent == null)
            {
                DOTween.Remove(this);
            }
            KillChildren();
            if (onKill != null)
            {
                onKill();
            }
            Finish();
        }

        internal virtual void KillChildren()
        {
        }

        void Finish()
        {
            if (finished != null)
            {
                finished.TrySetResult(true);
            }
        }

        internal Task WhenFinished()
        {
            if (!active || complete)
            {
                return Task.CompletedTask;
            }
            if (finished == null)
            {
                finished = new TaskCompletionSource<bool>();
            }
            return finished.Task;
        }

        internal float Eased(float position)
        {
            if (duration <= 0)
            {
                return 1;
            }
            return EaseCurve.Evaluate(ease, position / duration, overshoot, period);
        }
    }

    public abstract class Tweener : Tween
    {
        internal bool isFrom;

        internal abstract void SetFrom();

        internal abstract void Apply(float eased);

        internal override void Render(float a, float b, bool innerCallbacks, bool fromLoopStart)
        {
            Apply(Eased(b));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsertTime;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        static float Span(Tween t)
        {
            return t.loops < 0 ? t.duration : t.FullDuration;
        }

        void Add(float at, Tween t)
        {
            DOTween.Remove(t);
            t.parent = this;
            t.playing = false;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            Item item = new Item { start = at + t.delay, tween = t };
            int index = items.Count;
            while (index > 0 && items[index - 1].start > item.start)
            {
                index--;
            }
            items.Insert(index, item);
            lastInsertTime = at;
            if (at + t.delay + Span(t) > duration)
            {
                duration = at + t.delay + Span(t);
            }
        }

        void AddCallback(float at, TweenCallback callback, bool first)
        {
            int index = 0;
            while (index < items.Count && (first ? items[index].start < at : items[index].start <= at))
            {
                index++;
            }
            items.Insert(index, new Item { start = at, callback = callback });
            if (at > duration)
            {
                duration = at;
            }
        }

        void Shift(float by)
        {
            foreach (Item item in items)
            {
                item.start += by;
            }
            duration += by;
            lastInsertTime += by;
        }

        public Sequence Append(Tween t)
        {
            Add(duration, t);
            return this;
        }

        public Sequence Join(Tween t)
        {
            Add(lastInsertTime, t);
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            Add(atPosition, t);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            AddCallback(duration, callback, false);
            return this;
        }

        public Sequence PrependCallback(TweenCallback callback)
        {
            AddCallback(0, callback, true);
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            AddCallback(atPosition, callback, false);
            return this;
        }

        internal override void Render(float a, float b, bool innerCallbacks, bool fromLoopStart)
        {
            float from = EasedTime(a);
            float to = EasedTime(b);
            if (to >= from)
            {
                // Tweens are brought up to each callback's time before it runs, so a callback sees the state of its moment.
                for (int i = 0; i < items.Count && active; i++)
                {
                    Item item = items[i];
                    bool reached = fromLoopStart ? item.start >= from : item.start > from;
                    if (item.callback != null && innerCallbacks && reached && item.start <= to)
                    {
                        RenderTweens(item.start, i, innerCallbacks);
                        if (active)
                        {
                            item.callback();
                        }
                    }
                }
                RenderTweens(to, items.Count, innerCallbacks);
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && active; i--)
                {
                    Item item = items[i];
                    if (item.tween != null && item.tween.started && item.tween.active)
                    {
                        float local = to - item.start;
                        if (local < 0)
                        {
                            local = 0;
                        }
                        if (local < item.tween.time)
                        {
                            item.tween.Goto(local, false, false);
                        }
                    }
                }
            }
        }

        // Brings the tweens up to time `to`; one starting exactly at `to` only if it stands before item `before`.
        void RenderTweens(float to, int before, bool innerCallbacks)
        {
            for (int i = 0; i < items.Count && active; i++)
            {
                Item item = items[i];
                if (item.tween != null && (to > item.start || (to == item.start && i < before)) && item.tween.active)
                {
                    float local = System.Math.Min(to - item.start, item.tween.FullDuration);
                    if (!item.tween.started || local != item.tween.time)
                    {
                        item.tween.Goto(local, true, innerCallbacks);
                    }
                }
            }
        }

        float EasedTime(float position)
        {
            return ease == Ease.Linear || duration <= 0 ? position : Eased(position) * duration;
        }

        internal override void ResetForLoop()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Tween t = items[i].tween;
                if (t != null && t.started && t.active)
                {
                    t.Goto(0, false, false);
                    t.atStart = true;
                    t.complete = false;
                }
            }
        }

        internal override void KillChildren()
        {
            foreach (Item item in items)
            {
                if (item.tween != null)
                {
                    item.tween.DoKill(false);
                }
            }
        }
    }
}

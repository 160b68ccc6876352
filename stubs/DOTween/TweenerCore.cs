// Stand-in for DOTween (DG.Tweening.Core, DG.Tweening.Plugins.Options): the typed tweener and its option types. Own code; see README.
using System;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    // Tweens a value read through getter (as T1) from its start (as T2) to endValue and writes it through setter.
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal T2 startValue;
        internal T2 endValue;
        readonly DOGetter<T1> getter;
        readonly DOSetter<T1> setter;
        readonly Func<T1, T2> read;
        readonly Func<T2, T2, float, T1> evaluate;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2> read, Func<T2, T2, float, T1> evaluate)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.read = read;
            this.evaluate = evaluate;
        }

        protected override void Startup()
        {
            if (!isFrom)
            {
                startValue = read(getter());
            }
        }

        internal override void SetFrom()
        {
            isFrom = true;
            startValue = endValue;
            endValue = read(getter());
            setter(evaluate(startValue, endValue, 0));
        }

        internal override void Apply(float eased)
        {
            setter(evaluate(startValue, endValue, eased));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }

    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }
}

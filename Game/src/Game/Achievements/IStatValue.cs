/*
 * A typed stat value that exposes its Value, accumulates increments through Add and, through
 * IComparable, can be ordered against other values.
 */
using System;

namespace Game.Achievements
{
    public interface IStatValue<T> : IStatValue, IComparable
    {
        T Value { get; }
        void Add(T incrementValue);
    }
}

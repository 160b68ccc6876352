using System;

namespace Game.Achievements
{
    /// <summary>
    /// Untyped stat value, so stats of any value type can be compared against each other and
    /// against a completion value.
    /// </summary>
    public interface IStatValue : IComparable
    {
    }
}

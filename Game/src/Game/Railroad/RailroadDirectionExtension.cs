/*
 * Maps East and West to each other; any other value throws ArgumentOutOfRangeException, so callers
 * must pass one of these two.
 */
using System;

namespace Game.Railroad
{
    public static class RailroadDirectionExtension
    {
        public static RailroadDirection Opposite(this RailroadDirection direction)
        {
            switch (direction)
            {
                case RailroadDirection.East:
                    return RailroadDirection.West;
                case RailroadDirection.West:
                    return RailroadDirection.East;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }
    }
}

/*
 * Serializable enum for the two railroad directions, East and West.
 */
using System;

namespace Game.Railroad
{
    [Serializable]
    public enum RailroadDirection
    {
        East,
        West
    }
}

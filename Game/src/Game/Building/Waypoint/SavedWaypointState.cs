/*
 * Saved node state for a waypoint; it records nothing beyond SavedNodeState.
 */
using System;
using Game.Railroad;

namespace Game.Building.Waypoint
{
    [Serializable]
    public class SavedWaypointState : SavedNodeState
    {
        protected SavedWaypointState() { }

        public SavedWaypointState(Waypoint waypoint) : base(waypoint)
        {
        }
    }
}

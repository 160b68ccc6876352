using Game.GameIcons;
using Game.Placeables;
using UnityEngine;

namespace Game.Maintenance
{
    /// <summary>
    /// Map marker of an incident (a malfunctioned node or a broken-down train). It is saved while
    /// shown and drops itself once the incident is over (HasToBeDestroyed).
    /// </summary>
    public abstract class IncidentMarkerPlaceable : GameIconPlaceable
    {
        private const string IncidentMarkerAddress = "Placeables/Game Icons/Incident Marker.prefab";

        /// <summary>
        /// Whether the marker's border is moved off the element it marks, so it does not cover it.
        /// </summary>
        public virtual bool ShiftBorderOffElement => false;

        /// <summary>
        /// The board position the marker follows, or null when it has none.
        /// </summary>
        public virtual Vector3? Anchor => null;

        public override bool ShouldBeSaved => !HasToBeDestroyed;

        protected IncidentMarkerPlaceable(string uuid) : base(uuid, IncidentMarkerAddress)
        {
        }
    }
}

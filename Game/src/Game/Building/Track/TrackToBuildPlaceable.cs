using Game.Placeables.Items;
using System.Linq;
using Game.Board;
using UnityEngine;

namespace Game.Building.Track
{
    /// <summary>
    /// Handles both displaying source->track and track->destination vectors that hint the
    /// player what is being built. The reltative positions of three endpoint objects that
    /// represent the source, origin and destination positions are used.
    /// </summary>
    public class TrackToBuildPlaceable : AddressablePlaceable, Game.Placeables.IAutoPositionPlaceable
    {
        private TrackToBuild trackToBuild;

        /// <summary>
        /// Only a placement preview, so it is not stored in saves.
        /// </summary>
        public override bool ShouldBeSaved => false;

        public TrackToBuildPlaceable(TrackToBuild trackToBuild) : base("Assets/Prefabs/Placeables/Building/Track To Build View.prefab", null)
        {
            this.trackToBuild = trackToBuild;
        }

        public Vector3 PlacingPosition =>
            GameBoard.ScalePoint(trackToBuild.BendingGridPoints.First(), 0);

        /// <summary>
        /// Placement is possible only when both endpoints allow it.
        /// </summary>
        public bool ModificationPossible => trackToBuild.Origin.IsModificationPossible && trackToBuild.Destination.IsModificationPossible;

        public void Show(TrackToBuild trackToBuild)
        {
            this.trackToBuild = trackToBuild;
            Hidden = false;
        }

        public void Hide()
        {
            Hidden = true;
        }

        public bool Hidden { get; private set; }

        public System.Collections.Generic.IEnumerable<Vector3> BendPointGridPoints
            => trackToBuild.BendingGridPoints.Select(v => GameBoard.ScalePoint(v, 2));
    }
}

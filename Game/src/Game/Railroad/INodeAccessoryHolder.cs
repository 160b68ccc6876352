using System.Collections.Generic;
using UnityEngine;

namespace Game.Railroad
{
    public interface INodeAccessoryHolder
    {
        /// <summary>
        /// Returns list of containers used by this node.
        /// </summary>
        IEnumerable<TrackAccessoryContainer> TrackAccessoryContainers { get; }
        /// <summary>
        /// Creates a container when none exists at the grid point; GetTrackAccessoryContainer only
        /// looks one up.
        /// </summary>
        TrackAccessoryContainer GetOrCreateTrackAccessoryContainer(Vector2 gridPoint);
        TrackAccessoryContainer GetTrackAccessoryContainer(Vector2 gridPoint);
        
        /// <summary>
        /// This method is used only during loading game state.
        /// </summary>
        void AssignTrackAccessoryContainer(TrackAccessoryContainer container, Vector2 gridPoint);
        void RemoveTrackAccessoryContainer(Vector2 gridPoint);
        /// <summary>
        /// Checks whether an accessory may be built at this grid point.
        /// </summary>
        bool CanAccessoryBeBuild(Vector2 gridPoint);
    }
}

/*
 * Ties one shunting track to its configuration focus view prefab, loaded by address, and holds the
 * track for the view to read and edit.
 */
using Game.Building.Placeable;
using Game.Context;
using Game.Placeables;
using UnityEngine;

namespace Game.Building.ShuntingTrack
{
    /// <summary>
    /// Focus-view model for editing one track's group. It writes edits straight to the track.
    /// </summary>
    public class ShuntingTrackConfigurationPlaceable : TrackAccessoryConfigurationPlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public override bool UsingCanvas => true;
        public ShuntingTrack ShuntingTrack { get; }

        public ShuntingTrackConfigurationPlaceable(ShuntingTrack shuntingTrack) : base(shuntingTrack, "Assets/Prefabs/Placeables/Focus Views/Shunting Track Configuration View.prefab", null)
        {
            ShuntingTrack = shuntingTrack;
        }

        /// <summary>
        /// Assigning through the track's property also makes this value the group for the next
        /// track built and refreshes the board node, and an empty string is stored as it is.
        /// </summary>
        public void OnLabelChanged(string shuntingGroup)
        {
            ShuntingTrack.ShuntingGroup = shuntingGroup;
        }
    }
}

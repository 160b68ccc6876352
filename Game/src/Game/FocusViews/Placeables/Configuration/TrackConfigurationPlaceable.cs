/*
 * Focus-view placeable wrapping a Track and naming the track configuration prefab;
 * TrackConfigurationView reads the track from it to show its length and top speed.
 */
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.FocusViews.Placeables.Configuration
{
    public class TrackConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public readonly Track Track;
        public override bool UsingCanvas => true;

        public TrackConfigurationPlaceable(Track track) : base("Assets/Prefabs/Placeables/Focus Views/Track Configuration View.prefab")
        {
            Track = track;
        }
    }
}

/*
 * Binds a track accessory to an addressable placeable, and redraws it when a configuration is
 * pasted onto it.
 */
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.Building.Placeable
{
    public class TrackAccessoryConfigurationPlaceable : AddressablePlaceable
    {
        public readonly TrackAccessory TrackAccessory;

        protected TrackAccessoryConfigurationPlaceable(TrackAccessory trackAccessory, string address, string uuid = null) : base(address, uuid)
        {
            TrackAccessory = trackAccessory;
        }

        public void OnConfigurationPasted()
        {
            Refresh();
        }
    }
}

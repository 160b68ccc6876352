/*
 * Decides whether a shunting track may be placed at the evaluated point. It is never allowed
 * inside a station, and beyond the base topology checks it is only allowed on a track node that
 * holds no shunting track yet.
 */
using System.Linq;
using Game.Building.Sensor;
using Game.Railroad;
using Utils;

namespace Game.Building.ShuntingTrack
{
    using Track = Game.Railroad.Track;

    public class ShuntingTrackBuilder : TrackAccessoryBuilder<ShuntingTrack, BoardShuntingTrack, ShuntingTrackItem>
    {
        protected override bool BuildableInStation => false;
        protected override bool BuildableOutsideStation => true;
        protected override TrackAccessory.AccessoryType AccessoryType => TrackAccessory.AccessoryType.ShuntingTrack;

        protected override void EvaluatePointTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            base.EvaluatePointTopology(out canBuild, out buildingMessage);
            if (!canBuild)
                return;

            // A node other than a Track gets the generic topology message.
            if (ExpandedNode is not Track track)
            {
                canBuild = false;
                buildingMessage = CantBuildByTopologyMessage;
                return;
            }
            
            // Scans every accessory container on the track; a single existing shunting track
            // anywhere on it blocks the build with the already-built message.
            if (track.TrackAccessoryContainers.Values.Any(
                container => container.TrackAccessories.Any(
                    accessory => accessory is ShuntingTrack)))
            {
                canBuild = false;
                buildingMessage = Deps.LocalizationController.LsAlreadyBuilt;
                return;
            }
        }
    }
}

/*
 * Removes shunting tracks with the generic sensor bulldozer, typed for this board object and item.
 */
using Game.Building.Sensor;
using UnityEngine;
using Utils;

namespace Game.Building.ShuntingTrack
{
    public class ShuntingTrackBulldozer : SensorBulldozer<BoardShuntingTrack, ShuntingTrackItem>
    {
    }
}

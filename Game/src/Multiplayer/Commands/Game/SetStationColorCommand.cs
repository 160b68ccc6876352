/*
 * Sets a station's colour index and raises the station-colour event.
 */
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("setStationColor")]
    public class SetStationColorCommand : AbstractCommand
    {
        public Station Station;
        public int ColorIndex;
        
        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteStation(Station);
            writer.WriteInt(ColorIndex);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Station = reader.ReadStation();
            ColorIndex = reader.ReadInt();
        }

        /// <summary>
        /// Neither Station nor ColorIndex is checked before use; the index is stored as sent.
        /// </summary>
        public override void Run()
        {
            Station.StationColorIndex = ColorIndex;
            Ctx.Deps.EventManager.TriggerStationColorChanged();
        }

        public override string ToString()
        {
            return $"{nameof(SetStationColorCommand)} station={Station.Name} colorIndex={ColorIndex}";
        }
    }
}

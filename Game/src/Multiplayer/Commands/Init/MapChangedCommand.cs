/*
 * Carries one fragment of a save with its tick, transmission id, index and total count, and on Run
 * hands it to the client controller. This is the same path SyncGameStateCommand uses, but with
 * empty player maps.
 */
using System.Collections.Generic;
using Game.Context;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Init {
    [CommandName("mapChanged")]
    public class MapChangedCommand: AbstractCommand {
        public byte[] SaveDataFragment;
        public long Tick;
        public string TransmissionId;
        public int FragmentIdx;
        public int FragmentsCount;

        /// <summary>
        /// Field order here must match NetworkDeserialize exactly.
        /// </summary>
        public override void NetworkSerialize(NetworkWriter writer) {
            writer.WriteBytesAndSize(SaveDataFragment);
            writer.WriteLong(Tick);
            writer.WriteString(TransmissionId);
            writer.WriteInt(FragmentIdx);
            writer.WriteInt(FragmentsCount);
        }
        
        public override void NetworkDeserialize(NetworkReader reader) {
            SaveDataFragment = reader.ReadBytesAndSize();
            Tick = reader.ReadLong();
            TransmissionId = reader.ReadString();
            FragmentIdx = reader.ReadInt();
            FragmentsCount = reader.ReadInt();
        }
        
        public override void Run() {
            // New empty dictionaries are passed for edited contracts and instantiated blueprints,
            // so no per-player state travels with this fragment.
            Context.Ctx.Deps.NetworkClientController.GameStateFragmentReceived(
                SaveDataFragment, new Dictionary<RailRoutePlayer, string>(), 
                new Dictionary<RailRoutePlayer, string>(), 
                TransmissionId,
                FragmentIdx, FragmentsCount, Tick);
        }
    }
}

/*
 * Targeted command that sends one fragment of the game state to a single client connection,
 * together with each player's edited contract id and instantiated blueprint id. Target exposes
 * ClientId as the receiving connection. On read, players are resolved from their network ids. Run
 * passes the fragment and both maps to the client controller.
 */
using System.Collections.Generic;
using Game.Context;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Init {
    [CommandName("syncGameState")]
    public class SyncGameStateCommand: AbstractCommand, ITargetCommand {
        public byte[] SaveDataFragment;
        public Dictionary<RailRoutePlayer, string> EditedContracts;
        public Dictionary<RailRoutePlayer, string> InstantiatedBlueprints;
        public long Tick;
        public string TransmissionId;
        public int FragmentIdx;
        public int FragmentsCount;
        public NetworkConnectionToClient ClientId;
        public NetworkConnectionToClient Target => ClientId;

        public override void NetworkSerialize(NetworkWriter writer) {
            writer.WriteBytesAndSize(SaveDataFragment);
            
            // The count comes from EditedContracts alone, so every player in it must also be in
            // InstantiatedBlueprints or the lookup throws; players found only in
            // InstantiatedBlueprints are not sent.
            writer.WriteInt(EditedContracts.Count);
            foreach ((RailRoutePlayer player, string contractId) in EditedContracts) {
                string blueprintId = InstantiatedBlueprints[player];
                // Each player travels as its netId widened to long, and the reader turns it back
                // into a player.
                writer.WriteLong((long)player.netId);
                writer.WriteString(contractId);
                writer.WriteString(blueprintId);
            }
            
            writer.WriteLong(Tick);
            writer.WriteString(TransmissionId);
            writer.WriteInt(FragmentIdx);
            writer.WriteInt(FragmentsCount);
        }

        public override void NetworkDeserialize(NetworkReader reader) {
            SaveDataFragment = reader.ReadBytesAndSize();
            
            var playerCount = reader.ReadInt();
            EditedContracts = new Dictionary<RailRoutePlayer, string>();
            InstantiatedBlueprints = new Dictionary<RailRoutePlayer, string>();
            for (var i = 0; i < playerCount; i++) {
                long netId = reader.ReadLong();
                string contractId = reader.ReadString();
                string blueprintId = reader.ReadString();
                
                // Entries with unknown net ids are skipped only after their strings are read, so
                // the stream stays aligned; for example, three entries with one unknown player
                // yield two-entry maps.
                var player = Context.Ctx.Deps.RailRouteNetworkManager.GetPlayer(netId);
                if (player == null) continue;
                
                EditedContracts[player] = contractId;
                InstantiatedBlueprints[player] = blueprintId;
            }
            
            // The trailing fields follow the player block in the same order they were written.
            Tick = reader.ReadLong();
            TransmissionId = reader.ReadString();
            FragmentIdx = reader.ReadInt();
            FragmentsCount = reader.ReadInt();
        }
        
        public override void Run() {
            Context.Ctx.Deps.NetworkClientController.GameStateFragmentReceived(
                SaveDataFragment,
                EditedContracts,
                InstantiatedBlueprints,
                TransmissionId,
                FragmentIdx, FragmentsCount, Tick);
        }
    }
}

/*
 * Network command that spawns a debug train on each peer. It sends a node name as a string, looks
 * the node up by that name, and passes it to the train controller.
 */
using Game.Context;
using Game.Railroad;
using Mirror;

namespace Multiplayer.Commands.Game.Debug
{
    [CommandName("trainDebugSpawn")]
    public class SpawnDebugTrainCommand : AbstractCommand
    {
        public string Connection;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteString(Connection);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Connection = reader.ReadString();
        }

        public override bool Validate()
        {
            return true;
        }

        public override void Run()
        {
            // The cast to Connection throws if the named node is of a different node type.
            Ctx.Deps.GameControllers.TrainController.SpawnDebugTrain((Connection)Ctx.Deps.NodeRepository.GetNodeByName(Connection));
        }
    }
}

/*
 * Clears the malfunction on a node and raises the node-repaired event.
 */
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("repairNode")]
    public class RepairNodeCommand : AbstractCommand
    {
        public Node AffectedNode;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(AffectedNode);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            AffectedNode = reader.ReadModelObjectRef<Node>();
        }

        public override bool Validate()
        {
            // Only requires a live node; it does not check that the node is actually
            // malfunctioning.
            return AffectedNode != null && !AffectedNode.Destroyed;
        }

        public override void Run()
        {
            AffectedNode.SetMalfunctioned(false);
            Ctx.Deps.EventManager.TriggerNodeRepaired(AffectedNode);
        }

        public override string ToString()
        {
            return $"{nameof(RepairNodeCommand)} node={AffectedNode?.Name}";
        }
    }
}

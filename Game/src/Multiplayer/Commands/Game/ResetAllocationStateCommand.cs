/*
 * Forces a node's allocation state back to Free, when the node's own reset check allows it.
 */
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("resetAllocationState")]
    public class ResetAllocationStateCommand : AbstractCommand
    {
        public Node Node;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Node);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Node = reader.ReadModelObjectRef<Node>();
        }

        public override bool Validate()
        {
            // Node is not null-checked before this call.
            return Node.CanResetAllocationNode();
        }

        public override void Run()
        {
            Node.AllocationState = Node.State.Free;
        }
    }
}

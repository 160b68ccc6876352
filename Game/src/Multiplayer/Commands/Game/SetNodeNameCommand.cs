/*
 * Sets a node's friendly name. The node travels by its name, and Validate resolves it on the
 * receiver before Run applies the new label.
 */
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("setNodeName")]
    public class SetNodeNameCommand : AbstractCommand
    {
        public string FriendlyName;
        public Node Node;

        private string nodeName;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            // Falls back to the received name when Node is unset, so a deserialized command still
            // serializes its target.
            writer.WriteString(Node?.Name ?? nodeName);
            writer.WriteString(FriendlyName);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            nodeName = reader.ReadString();
            FriendlyName = reader.ReadString();
        }

        public override bool Validate()
        {
            // A node that cannot be found, or that is destroyed, makes the command invalid, so Run
            // always has a live node.
            if (Node == null)
            {
                Node = Ctx.Deps.NodeRepository.GetNodeByName(nodeName);
            }

            return Node != null && !Node.Destroyed;
        }

        public override void Run()
        {
            Node.SetFriendlyName(FriendlyName);
        }

        public override string ToString()
        {
            return $"{nameof(SetNodeNameCommand)} nodeName={Node?.Name ?? nodeName} friendlyName={FriendlyName}";
        }
    }
}

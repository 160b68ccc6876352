/*
 * Removes an entry from a signal's auto-route queue by calling RemoveFromAutoRouteQueue with 0.
 * There is no Validate override here.
 */
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("removeFromSignalQueueCommand")]
    public class RemoveFromSignalQueueCommand : AbstractCommand
    {
        public Semaphore Signal;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Signal);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Signal = reader.ReadModelObjectRef<Semaphore>();
        }

        public override void Run()
        {
            Signal.RemoveFromAutoRouteQueue(0);
        }
    }
}

/*
 * Network command carrying a semaphore reference; Run empties that semaphore's automatic route
 * queue on each peer.
 */
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.FocusView
{
    [CommandName("clearSignalQueue")]
    public class ClearSignalQueueCommand : AbstractCommand
    {
        /// <summary>
        /// Sent as a model-object reference and resolved back to a Semaphore when read.
        /// </summary>
        public Semaphore Semaphore;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Semaphore);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Semaphore = reader.ReadModelObjectRef<Semaphore>();
        }

        public override void Run()
        {
            Semaphore.ClearAutoRouteQueue();
        }

        public override string ToString()
        {
            return $"{nameof(ClearSignalQueueCommand)} semaphore={Semaphore.Name}";
        }
    }
}

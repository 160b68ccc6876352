/*
 * Changes a signal's semaphore type and refreshes its board representation.
 */
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("setSignalType")]
    public class SetSignalTypeCommand : AbstractCommand
    {
        public Semaphore Signal;
        public Semaphore.SemaphoreType NewType;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Signal);
            writer.WriteInt((int)NewType);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Signal = reader.ReadModelObjectRef<Semaphore>();
            NewType = (Semaphore.SemaphoreType)reader.ReadInt();
        }

        public override bool Validate()
        {
            return Signal != null && !Signal.Destroyed;
        }

        public override void Run()
        {
            Signal.Type = NewType;
            // The type is set first, so the refresh draws the new type; signals without a board
            // semaphore just skip the refresh.
            Signal.BoardSemaphore?.Refresh();
        }

        public override string ToString()
        {
            return $"{nameof(SetSignalTypeCommand)} signal={Signal?.Name} newType={NewType}";
        }
    }
}

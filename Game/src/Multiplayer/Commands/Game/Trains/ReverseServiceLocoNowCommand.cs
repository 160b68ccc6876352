/*
 * Network command that makes a standalone service loco reverse as soon as possible. Validate
 * requires a resolved service loco that reports CanReverse, and Run then calls ReverseAsap.
 */
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("reverseServiceLocoNow")]
    public class ReverseServiceLocoNowCommand : AbstractCommand
    {
        public Train Train;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
        }

        public override bool Validate()
        {
            // A null train, a train that is not a service loco, or one whose CanReverse is false
            // rejects the command before Run.
            return Train != null
                   && Train.IsServiceLoco
                   && Train.CanReverse();
        }

        public override void Run()
        {
            Train.ReverseAsap(true);
        }

        public override string ToString()
        {
            return $"{nameof(ReverseServiceLocoNowCommand)} train={Train?.ReportingNumber}";
        }
    }
}

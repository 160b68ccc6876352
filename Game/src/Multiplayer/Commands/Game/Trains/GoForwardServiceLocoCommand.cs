/*
 * Network command that switches a service loco's go-forward flag on or off. Run assigns State to
 * GoForward and starts the train when State is true.
 */
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("goForwardServiceLoco")]
    public class GoForwardServiceLocoCommand : AbstractCommand
    {
        public Train Train;
        public bool State;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteBool(State);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            State = reader.ReadBool();
        }

        public override bool Validate()
        {
            // Accepts a standalone service loco or a train that only carries an embedded service
            // unit. ReverseServiceLocoNowCommand and SetServiceLocoExitViaSinkCommand accept the
            // standalone case only.
            return Train != null && (Train.IsServiceLoco || Train.HasEmbeddedServiceUnit);
        }

        public override void Run()
        {
            Train.GoForward = State;

            // Depart only when going forward is switched on.
            if (State)
            {
                Train.Start();
            }
        }

        public override string ToString()
        {
            return $"{nameof(GoForwardServiceLocoCommand)} train={Train?.ReportingNumber} state={State}";
        }
    }
}

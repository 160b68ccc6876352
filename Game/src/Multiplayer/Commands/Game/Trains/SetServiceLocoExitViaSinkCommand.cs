/*
 * Network command that sets a service loco's ExitViaSink flag to the sent State. Validate rejects
 * a train that did not resolve or is not a service loco, and Run only assigns the flag.
 */
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("setServiceLocoExitViaSink")]
    public class SetServiceLocoExitViaSinkCommand : AbstractCommand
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
            // Unlike GoForwardServiceLocoCommand, a train that only carries an embedded service
            // unit is rejected here.
            return Train != null && Train.IsServiceLoco;
        }

        public override void Run()
        {
            Train.ExitViaSink = State;
        }

        public override string ToString()
        {
            return $"{nameof(SetServiceLocoExitViaSinkCommand)} train={Train.ReportingNumber} state={State}";
        }
    }
}

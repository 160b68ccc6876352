/*
 * Network command that stops a train by adding the User stop reason and raising the stop-reasons
 * event, but only when that reason was new.
 */
using System.Linq;
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("stopTrain")]
    public class StopTrainCommand : AbstractCommand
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

        public override bool Validate() => Train != null;

        public override void Run()
        {
            // Taken before the add so listeners get the set as it was.
            var previousStopReasons = Train.StopReasons.ToHashSet();

            // When User is already present the add returns false and Run returns, so a repeated
            // stop raises no second event.
            if (!Train.StopReasons.Add(StopReason.User))
            {
                return;
            }

            // Passes true here, while the delay and detach commands pass false for the same
            // argument.
            Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(Train, previousStopReasons, true);
        }

        public override string ToString()
        {
            return $"{nameof(StopTrainCommand)} train={Train?.ReportingNumber}";
        }
    }
}

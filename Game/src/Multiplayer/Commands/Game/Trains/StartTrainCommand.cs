/*
 * Network command that starts a single train. The train travels as a reference, Validate only
 * checks that it resolved, and Run calls Start on it.
 */
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("startTrain")]
    public class StartTrainCommand : AbstractCommand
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

        /// <summary>
        /// Validate has checked that the train resolved on this peer.
        /// </summary>
        public override void Run()
        {
            // Run does not edit StopReasons itself, while StopTrainCommand adds the User reason
            // directly.
            Train.Start();
        }

        public override string ToString()
        {
            return $"{nameof(StartTrainCommand)} train={Train?.ReportingNumber}";
        }
    }
}

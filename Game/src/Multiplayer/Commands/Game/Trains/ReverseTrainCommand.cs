/*
 * Network command that applies a sent reverse setting to a train. The only check is that the train
 * reference resolved, after which Run passes State to ToggleReverse.
 */
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("reverseTrain")]
    public class ReverseTrainCommand : AbstractCommand
    {
        public Train Train;
        /// <summary>
        /// Sent with the command and passed to ToggleReverse as is, so each peer applies the
        /// sender's value rather than choosing its own.
        /// </summary>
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

        public override bool Validate() => Train != null;

        /// <summary>
        /// Validate has checked that the train resolved on this peer.
        /// </summary>
        public override void Run()
        {
            Train.ToggleReverse(State);
        }

        public override string ToString()
        {
            return $"{nameof(ReverseTrainCommand)} train={Train?.ReportingNumber} state={State}";
        }
    }
}

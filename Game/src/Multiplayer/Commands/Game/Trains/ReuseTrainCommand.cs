/*
 * Names two trains: an on-board one whose slot is taken and an off-board one that takes it. Both
 * are sent as train references and checked on each peer, then handed as a pair to the spawn
 * controller's ReuseTrain.
 */
using Game;
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    /// <summary>
    /// Reuses an on-board train's slot for an off-board train.
    /// </summary>
    [CommandName("reuseTrain")]
    public class ReuseTrainCommand : AbstractCommand
    {
        public Train OldTrainTrainInstance;
        public Train NewTrainInstance;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(OldTrainTrainInstance);
            writer.WriteTrain(NewTrainInstance);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            // Read in the order they were written, old train first, then the new one; swapping the
            // two reads would swap their roles.
            OldTrainTrainInstance = reader.ReadTrain();
            NewTrainInstance = reader.ReadTrain();
        }

        public override bool Validate()
        {
            // An old train heading a coach yard cannot be reused.
            return OldTrainTrainInstance.OnBoard &&
                   !NewTrainInstance.OnBoard &&
                   OldTrainTrainInstance.Head is not CoachYard;
        }

        public override void Run()
        {
            Ctx.Deps.GameControllers.TrainSpawnController.ReuseTrain(OldTrainTrainInstance, NewTrainInstance);
        }
    }
}

/*
 * Network command that adds a train to the timetable, sending a full saved snapshot of Train.
 * After deserialization Train is null, so Run rebuilds the train from the snapshot, adds it, then
 * loads its contract leg. When Train is still set, Run adds it directly and ignores the snapshot.
 */
using Game.Context;
using Game.Train;
using static Game.TrainRepository;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("addTrainToTimetable")]
    public class AddTrainToTimetableCommand : AbstractCommand
    {
        public Train Train;

        private SavedTrainFull savedTrain;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteSavedTrain(new SavedTrainFull(Train));
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            savedTrain = reader.ReadSavedTrain();
        }

        public override void Run()
        {
            if (Train == null)
            {
                Train = savedTrain.Load();
                Ctx.Deps.Timetable.AddTrain(Train);
                // Runs after AddTrain, so the rebuilt train is already in the timetable when its
                // contract leg is loaded.
                savedTrain.LoadContractLeg();
            }
            else
            {
                Ctx.Deps.Timetable.AddTrain(Train);
            }
        }
    }
}

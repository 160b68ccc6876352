/*
 * Network command that brings a train that is not yet on the board out of a coach yard. Validate
 * checks the allocation state of the yard's outlet rather than that of a track. Run hands the
 * train, the yard and the pushing preference to the spawn controller.
 */
using Game.Context;
using Game.Train;
using Mirror;
using Utils.Extensions;
using Game;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("acceptTrainFromCoachYard")]
    public class AcceptTrainFromCoachYardCommand : AbstractCommand
    {
        public Train Train;
        public CoachYard CoachYard;
        public bool? Pushing; // null = no preference

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteModelObjectRef(CoachYard);
            // The nullable bool helpers keep null distinct from true and false across the round
            // trip.
            writer.WriteBoolNullable(Pushing);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            CoachYard = reader.ReadModelObjectRef<CoachYard>();
            Pushing = reader.ReadBoolNullable();
        }

        public override bool Validate()
        {
            return !Train.OnBoard && Train.CanBeAcceptedOntoAllocation(CoachYard.Outlet.AllocationState);
        }

        public override void Run()
        {
            Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(Train, CoachYard, Pushing);
        }
    }
}

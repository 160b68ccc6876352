/*
 * Network command that accepts a waiting train onto a chosen station track. Train and track travel
 * as references. Validate checks that the train is not yet on the board and that the track's
 * allocation state admits it. Run asks the spawn controller to place the train at the station of
 * that track's platform.
 */
using Game.Context;
using Game.Railroad;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("acceptTrain")]
    public class AcceptTrainCommand : AbstractCommand
    {
        public Train Train;
        public Track Track;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteModelObjectRef(Track);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            Track = reader.ReadModelObjectRef<Track>();
        }

        public override bool Validate()
        {
            return !Train.OnBoard && Train.CanBeAcceptedOntoAllocation(Track.AllocationState);
        }

        public override void Run()
        {
            // The station number comes from Track.Platform, so the track is expected to belong to
            // a platform.
            Ctx.Deps.GameControllers.TrainSpawnController.SpawnManuallyAcceptedTrainInStation(Train, Track.Platform.StationNumber);
        }

        public override string ToString()
        {
            return $"{nameof(AcceptTrainCommand)} train={Train.ReportingNumber} track={Track.Name}";
        }
    }
}

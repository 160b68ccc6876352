/*
 * Network command that brings a service loco parked at a sink back onto a chosen track. Validate
 * requires a service loco with ParkedAtSink set and a track that is active, passes the
 * construction gate's operational check, has a sink and has an allocation state that admits the
 * train. Run delegates to the public static Summon, which can be called without a command
 * instance. Summon un-disposes the train, clears its reverse orders and parking, spawns it on the
 * track, and destroys the incoming-loco map icons that point at it.
 */
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("summonParkedServiceLoco")]
    public class SummonParkedServiceLocoCommand : AbstractCommand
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
            if (Train == null || !Train.IsServiceLoco || Train.ParkedAtSink == null)
            {
                return false;
            }

            return Track != null
                   && Track.Active
                   && global::Game.Building.ConstructionGate.IsOperational(Track)
                   && Track.HasSink
                   && Train.CanBeAcceptedOntoAllocation(Track.AllocationState);
        }

        public override void Run()
        {
            Summon(Train, Track);
        }

        public static void Summon(Train train, Track track)
        {
            // Disposed is cleared on the same train object before spawning, so the parked train
            // itself is placed back rather than a new one.
            train.Disposed = false;
            train.ClearReverseOrders();
            // With ParkedAtSink cleared, a second summon of the same train fails Validate.
            train.ParkedAtSink = null;
            Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrain(train, track);

            // Drop the map icon — train is back in the world.
            var icons = Ctx.Deps.PlaceableController.GetPlaceablesOfType<global::Game.GameIcons.IncomingServiceLoco.IncomingServiceLocoIconPlaceable>()
                           .Where(icon => icon.Train == train)
                           .ToList();
            // The icons are first collected into a list, so destroying them does not alter the
            // sequence being enumerated.
            foreach (var icon in icons)
            {
                icon.Destroy();
            }
        }

        public override string ToString()
        {
            return $"{nameof(SummonParkedServiceLocoCommand)} train={Train.ReportingNumber} track={Track?.Name}";
        }
    }
}

/*
 * Pair of network commands that put a train on an in-network incident hold and later release it.
 * TrainDelayCommand adds the Incident stop reason and lets the host, or a single-player game,
 * register the hold with the InNetworkDelayModule. It stamps the train with a release time of
 * current game time plus HoldSeconds and shows the delay panel on every peer.
 * TrainDelayReleaseCommand adds the game delay to the train, clears the release time, removes
 * Incident, has the host forget the hold and removes the panel everywhere. Each raises the
 * stop-reasons event only when the set actually changed.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Maintenance;
using Game.Maintenance.Incidents;
using Game.Train;
using Mirror;
using Multiplayer.Commands.Game.Time;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("trainDelay")]
    public class TrainDelayCommand : AbstractCommand
    {
        public Train AffectedTrain;
        public float HoldSeconds;
        public InNetworkDelayKind Kind;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(AffectedTrain);
            writer.WriteFloat(HoldSeconds);
            writer.WriteInt((int)Kind);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            AffectedTrain = reader.ReadTrain();
            HoldSeconds = reader.ReadFloat();
            Kind = (InNetworkDelayKind)reader.ReadInt();
        }

        public override bool Validate()
        {
            // Rejects a missing, disposed or broken-down train, and one already stopped for an
            // incident, so a train cannot be put on a second hold while one is active.
            return AffectedTrain != null
                   && !AffectedTrain.Disposed
                   && !AffectedTrain.IsBrokenDown
                   && !AffectedTrain.StopReasons.Contains(StopReason.Incident);
        }

        public override void Run()
        {
            // Apply the Incident stop reason and notify listeners.
            var previousStopReasons = AffectedTrain.StopReasons.ToHashSet();
            // The snapshot above is taken before the add so listeners get the previous set. Add
            // returns false when Incident is already present, and then no event is raised.
            if (AffectedTrain.StopReasons.Add(StopReason.Incident))
            {
                var evmgr = Ctx.Deps.EventManager;
                evmgr.TriggerTrainStopReasonsChanged(AffectedTrain, previousStopReasons, false);
            }

            // Only the host registers the hold; every peer shows the delay panel.
            var controller = Ctx.Deps.GameController;
            var disruptionSystem = Ctx.Deps.DisruptionSystem as DisruptionsController;
            // True in a game that is not multiplayer and on the host. A non-host client skips
            // registration, so only one peer tracks the hold.
            if (!Ctx.Deps.NetworkClientController.IsMultiplayer() || Ctx.Deps.NetworkServerController.IsHost)
            {
                // Both lookups are null-conditional. If the disruption system is not a
                // DisruptionsController or has no such module, registration is skipped without
                // error.
                disruptionSystem?.GetIncidentModule<InNetworkDelayModule>()?
                    .RegisterHold(AffectedTrain, HoldSeconds);
            }

            // Falls back to TimeSpan.Zero when the game controllers or the time controller are
            // missing. Example: current time 10:00:00 with HoldSeconds 90 gives releaseAt
            // 10:01:30.
            var startGameTime = Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? TimeSpan.Zero;
            var releaseAt = startGameTime + TimeSpan.FromSeconds(HoldSeconds);
            // Set on every peer, not only the host, so all peers hold the same release time.
            // TrainDelayReleaseCommand sets it back to null.
            AffectedTrain.IncidentReleaseAt = releaseAt;
            disruptionSystem?.GetIncidentModule<InNetworkDelayModule>()?
                .ShowDelayPanel(AffectedTrain, releaseAt);
        }

        public override string ToString()
        {
            // The hold prints with no decimals, so 89.6 shows as 90s.
            return $"{nameof(TrainDelayCommand)} train={AffectedTrain?.ReportingNumber} hold={HoldSeconds:0}s kind={Kind}";
        }
    }

    [CommandName("trainDelayRelease")]
    public class TrainDelayReleaseCommand : AbstractCommand
    {
        public Train AffectedTrain;
        /// <summary>
        /// Defaults to zero, so a release sent without a delay leaves IncidentDelay unchanged.
        /// </summary>
        public TimeSpan IncidentGameDelay = TimeSpan.Zero;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(AffectedTrain);
            // The TimeSpan is sent as its long tick count and rebuilt with the TimeSpan(long)
            // constructor, which keeps the value exact.
            writer.WriteLong(IncidentGameDelay.Ticks);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            AffectedTrain = reader.ReadTrain();
            IncidentGameDelay = new TimeSpan(reader.ReadLong());
        }

        public override bool Validate()
        {
            // Unlike the delay command, only null is rejected here, so a disposed or broken-down
            // train can still be released.
            return AffectedTrain != null;
        }

        public override void Run()
        {
            // Adds rather than replaces, so delays from several incidents accumulate on the same
            // train.
            AffectedTrain.IncidentDelay += IncidentGameDelay;
            AffectedTrain.IncidentReleaseAt = null;

            // Remove the Incident stop reason on every peer and notify listeners.
            var previousStopReasons = AffectedTrain.StopReasons.ToHashSet();
            // Remove returns false when the train had no Incident reason, and then no event is
            // raised.
            if (AffectedTrain.StopReasons.Remove(StopReason.Incident))
            {
                Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(AffectedTrain, previousStopReasons, false);
            }

            // Only the host forgets the hold.
            var controller = Ctx.Deps.GameController;
            var disruptionSystem = Ctx.Deps.DisruptionSystem as DisruptionsController;
            if (!Ctx.Deps.NetworkClientController.IsMultiplayer() || Ctx.Deps.NetworkServerController.IsHost)
            {
                disruptionSystem?.GetIncidentModule<InNetworkDelayModule>()?.ForgetHold(AffectedTrain);
            }

            // Hide the prompt on every peer.
            disruptionSystem?.GetIncidentModule<InNetworkDelayModule>()?.RemoveDelayPanel(AffectedTrain);
        }

        public override string ToString()
        {
            return $"{nameof(TrainDelayReleaseCommand)} train={AffectedTrain?.ReportingNumber}";
        }
    }
}

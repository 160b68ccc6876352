using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Railroad.Sensor;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// Sim-only icon→effect layer over AreaSelector + the electrical outage commands. CanFire checks
    /// a real selection + ≥1 sensor; Fire sends an ElectricalOutageStartCommand; TickResolution
    /// (auto-clear side) sends ElectricalOutageEndCommand when time expired OR every snapshotted
    /// sensor is repaired.
    /// </summary>
    public class ElectricalIncidentModule : IIncidentModule
    {
        /// <summary>Flood-fill cap for the generic AreaSelector (hops outward from a trigger seed).</summary>
        public const int ElectricalMaxRadiusHops = 8;

        /// <summary>Reject auto-triggered areas smaller than this many elements.</summary>
        public const int ElectricalMinAreaElements = 12;

        /// <summary>Max world distance from a node to the trigger seed for Electrical auto-triggering.</summary>
        public const float ElectricalSeedRadiusWorld = 288f;

        /// <summary>Lower bound (minutes) for an auto-triggered electrical outage's duration.</summary>
        public const int OutageMinMinutes = 15;

        /// <summary>Upper bound (minutes) for an auto-triggered electrical outage's duration.</summary>
        public const int OutageMaxMinutes = 60;

        /// <summary>ProbeSeed for the CanFire availability probe — any fixed value; probe must not depend on a real event.</summary>
        private const int ProbeSeed = 0;

        public RandomIncidentTypes Type => RandomIncidentTypes.Electrical;

        /// <summary>
        /// True if <paramref name="node"/> is eligible for an electrical auto-trigger (AreaSelector
        /// area filter): active and not destroyed, TrackAccessory / TrackAccessoryContainer excluded.
        /// </summary>
        public static bool ElectricalAreaEligible(Node node)
        {
            return node != null
                && node.Active
                && !node.Destroyed
                && node is not TrackAccessory
                && node is not TrackAccessoryContainer;
        }

        /// <summary>
        /// Active auto-signal sensors on connections inside <paramref name="area"/>, i.e. the sensors
        /// an electrical outage there would affect. Ordered by Name, ordinal-compared for
        /// determinism. Public for direct unit testing.
        /// </summary>
        public static List<AutoSignalSensor> CollectAffectedSensors(AreaSelectionResult area)
        {
            if (area == null)
            {
                return new List<AutoSignalSensor>();
            }

            HashSet<Connection> areaConnections = new HashSet<Connection>(
                area.Area.Select(t => t.node).OfType<Connection>());
            if (areaConnections.Count == 0)
            {
                return new List<AutoSignalSensor>();
            }

            INodeRepository repo = Ctx.Deps?.NodeRepository;
            if (repo == null)
            {
                return new List<AutoSignalSensor>();
            }

            // Sensors are ordered by name with ordinal comparison, so the result does not depend
            // on repository enumeration order or culture.
            return repo.GetNodes()
                .OfType<AutoSignalSensor>()
                .Where(s => s.Active
                    && !s.Destroyed
                    && s.BelongsTo?.Connection != null
                    && areaConnections.Contains(s.BelongsTo.Connection))
                .OrderBy(s => s.Name, System.StringComparer.Ordinal)
                .ToList();
        }

        public bool CanFire()
        {
            // A fixed seed makes the probe deterministic. It answers whether the seed-0 selection
            // would have sensors, which can differ from the area a real seed later selects in
            // Fire.
            AreaSelectionResult area = AreaSelector.Select(
                ProbeSeed,
                ElectricalMaxRadiusHops,
                ElectricalMinAreaElements,
                ElectricalSeedRadiusWorld,
                ElectricalAreaEligible);
            return area != null && CollectAffectedSensors(area).Count > 0;
        }

        public void Fire(IncidentFireContext ctx)
        {
            // The selection uses the event seed, so the same seed reproduces the same outage area
            // and duration.
            AreaSelectionResult area = AreaSelector.Select(
                ctx.Seed,
                ElectricalMaxRadiusHops,
                ElectricalMinAreaElements,
                ElectricalSeedRadiusWorld,
                ElectricalAreaEligible);
            if (area == null)
            {
                return;
            }

            // Re-verify sensor effect explicitly at fire time even though CanFire() normally gates
            // this: a caller invoking Fire() directly must not be able to fire a sensor-less outage
            // onto the network silently.
            if (CollectAffectedSensors(area).Count == 0)
            {
                return;
            }

            System.Random rng = ctx.NewRandom();
            // The duration is uniform over 15–60 minutes, converted to seconds. Example: a roll of
            // 0.5 gives 37.5 min, or 2250 s.
            float durationSeconds = (OutageMinMinutes + ((float)rng.NextDouble() * (OutageMaxMinutes - OutageMinMinutes))) * 60f;
            // The outage is only requested through a command; the sensors and expiry are applied
            // wherever that command is handled.
            Ctx.Deps.CommandController.SendCommand(new Multiplayer.Commands.Game.ElectricalOutageStartCommand
            {
                IncidentId = "electrical_" + ((uint)ctx.Seed),
                Seed = ctx.Seed,
                DurationSeconds = durationSeconds,
            });
        }

        /// <summary>
        /// Ends every active outage whose time has expired or whose snapshotted sensors are all
        /// repaired.
        /// </summary>
        public void TickResolution(System.TimeSpan now)
        {
            DisruptionsController dc = Ctx.Deps.DisruptionSystem as DisruptionsController;
            IReadOnlyList<ActiveSensorOutage> outages = dc?.ActiveSensorOutages;
            if (outages == null || outages.Count == 0)
            {
                return;
            }

            // Ids are collected first and ended in a second loop, so the outage list is not walked
            // while end commands are being sent.
            List<string> expired = null;
            for (int i = 0; i < outages.Count; i++)
            {
                ActiveSensorOutage outage = outages[i];
                // ExpiresAt is compared against the caller's simulation time, not wall-clock.
                bool expiredByTime = now >= outage.ExpiresAt;
                bool repairedAll = AllSensorsRepaired(outage);
                if (expiredByTime || repairedAll)
                {
                    (expired ??= new List<string>()).Add(outage.Id);
                }
            }

            if (expired == null)
            {
                return;
            }

            for (int i = 0; i < expired.Count; i++)
            {
                Ctx.Deps.CommandController.SendCommand(new Multiplayer.Commands.Game.ElectricalOutageEndCommand
                {
                    IncidentId = expired[i],
                });
            }
        }

        private static bool AllSensorsRepaired(ActiveSensorOutage outage)
        {
            if (outage?.SensorSnapshots == null)
            {
                // An outage with no snapshot counts as fully repaired and ends on the next tick.
                return true;
            }

            foreach (Node sensor in outage.SensorSnapshots.Keys)
            {
                // Destroyed or null sensors do not hold an outage open.
                if (sensor != null && sensor.IsMalfunctioned)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

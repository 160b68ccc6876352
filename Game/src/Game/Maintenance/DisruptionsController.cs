/*
 * Keeps the disruption state of a running game in one place. Area incidents and sensor outages are
 * registered and removed by id from outside, and queries over them (speed factor, breakdown
 * multiplier, whether a node is affected) fold every overlapping entry into one answer. The
 * director exists only after InitializeDirector or RestoreDirectorState and is dropped again by
 * ClearAll; Update copes with its absence and measures each step from the game clock, not from
 * frame time. Area membership is recomputed lazily: marking it dirty only sets a flag, and the
 * next read of ActiveAreaIncidents rebuilds every affected set from its epicenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Context;
using Game.Maintenance.Incidents;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance
{
    /// <summary>
    /// The disruption system of a game: holds the incident modules, the director that decides when
    /// random incidents fire, and the active area incidents (weather) and sensor outages. Every
    /// frame it advances the director by the game time passed and lets the modules resolve their
    /// incidents.
    /// </summary>
    public class DisruptionsController : MonoBehaviour, IDisruptionSystem
    {
        /// <summary>
        /// Update ticks the modules in this order every frame. There is one instance per type, so
        /// GetIncidentModule always finds the single module of a requested type.
        /// </summary>
        private readonly List<IIncidentModule> modules = new List<IIncidentModule>
        {
            new CleanBreakdownModule(),
            new WeatherIncidentModule(),
            new ElectricalIncidentModule(),
            new InNetworkDelayModule(),
        };

        /// <summary>
        /// Ids are not checked for uniqueness: Register appends duplicates, Get returns the first
        /// match and Remove drops every match. AffectedSet can be stale until the next read of
        /// ActiveAreaIncidents.
        /// </summary>
        private readonly List<ActiveAreaIncident> activeAreaIncidents = new List<ActiveAreaIncident>();
        private readonly List<ActiveSensorOutage> activeSensorOutages = new List<ActiveSensorOutage>();

        /// <summary>
        /// Null until InitializeDirector or RestoreDirectorState runs, and again after ClearAll.
        /// Update and GetDirectorState both handle the null case.
        /// </summary>
        private DisruptionDirector director;
        private DisruptionFrequency frequency = DisruptionFrequency.Normal;
        private bool areaMembershipDirty;
        /// <summary>
        /// Null means there is no earlier sample, so the next Update uses a zero delta. For
        /// example, if the previous sample was 08:00:00 and now is 08:00:30, the director gets 30
        /// seconds.
        /// </summary>
        private TimeSpan? lastTickTime;

        public IReadOnlyList<ActiveAreaIncident> ActiveAreaIncidents
        {
            get
            {
                // The refresh runs before the list is returned, so every caller that goes through
                // this property sees affected sets rebuilt after a network change.
                RefreshAreaMembership();
                return activeAreaIncidents;
            }
        }

        public IReadOnlyList<ActiveSensorOutage> ActiveSensorOutages => activeSensorOutages;

        /// <summary>
        /// Counts calls to NotifyDisruptionOccurred. ClearAll leaves it unchanged.
        /// </summary>
        public int DisruptionsOccurred { get; private set; }

        public DisruptionFrequency CurrentFrequency => frequency;

        public T GetIncidentModule<T>() where T : class, IIncidentModule
        {
            // Returns null when no module is assignable to T.
            return modules.OfType<T>().FirstOrDefault();
        }

        private void Update()
        {
            TimeSpan now = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            TimeSpan delta = lastTickTime.HasValue ? now - lastTickTime.Value : TimeSpan.Zero;
            lastTickTime = now;

            // A paused clock gives a zero delta, on which the director does nothing.
            director?.Tick(delta);
            // The modules get the absolute game time and are ticked even when no director exists.
            foreach (IIncidentModule module in modules)
            {
                module.TickResolution(now);
            }
        }

        /// <summary>
        /// Each call builds a new director, so any earlier director and its state are dropped.
        /// </summary>
        public void InitializeDirector(int difficultyIndex, DisruptionFrequency disruptionFrequency)
        {
            frequency = disruptionFrequency;
            director = new DisruptionDirector(this, Ctx.Deps.MaintenanceBalanceProfile);
            director.Initialize(difficultyIndex, disruptionFrequency);
        }

        public DisruptionDirector.DirectorState GetDirectorState()
        {
            // Returns null when there is no director. RestoreDirectorState ignores null, so saving
            // and then loading a game without a director leaves the current director in place.
            return director?.GetState();
        }

        public void RestoreDirectorState(DisruptionDirector.DirectorState state)
        {
            if (state == null)
            {
                return;
            }

            // An existing director is reused and overwritten. A new one is created only when none
            // exists.
            director ??= new DisruptionDirector(this, Ctx.Deps.MaintenanceBalanceProfile);
            director.RestoreState(state);
            // The frequency is read back from the restored director, so a saved Off setting stays
            // off.
            frequency = director.Frequency;
        }

        /// <summary>
        /// Drops every active incident, outage and delay panel, and the director.
        /// </summary>
        public void ClearAll()
        {
            activeAreaIncidents.Clear();
            activeSensorOutages.Clear();
            GetIncidentModule<InNetworkDelayModule>()?.ClearPanels();
            // Until InitializeDirector or RestoreDirectorState runs again, Update skips the
            // director and GetDirectorState returns null.
            director = null;
            // The first frame after the clear gets a zero delta instead of the time since the last
            // frame before it.
            lastTickTime = null;
        }

        public ActiveAreaIncident GetAreaIncident(string id)
        {
            return activeAreaIncidents.FirstOrDefault(incident => incident.Id == id);
        }

        public void RegisterAreaIncident(ActiveAreaIncident incident)
        {
            activeAreaIncidents.Add(incident);
        }

        public void RemoveAreaIncident(string id)
        {
            activeAreaIncidents.RemoveAll(incident => incident.Id == id);
        }

        public ActiveSensorOutage GetSensorOutage(string id)
        {
            return activeSensorOutages.FirstOrDefault(outage => outage.Id == id);
        }

        public void RegisterSensorOutage(ActiveSensorOutage outage)
        {
            activeSensorOutages.Add(outage);
        }

        public void RemoveSensorOutage(string id)
        {
            activeSensorOutages.RemoveAll(outage => outage.Id == id);
        }

        public bool IsNodeUnderActiveIncident(Node node)
        {
            // Area incidents are read through the property, so membership is refreshed first.
            // Outages count a node only when it is a key of their SensorSnapshots. Null sets are
            // skipped.
            return ActiveAreaIncidents.Any(incident => incident.AffectedSet != null && incident.AffectedSet.Contains(node))
                   || activeSensorOutages.Any(outage => outage.SensorSnapshots != null && outage.SensorSnapshots.ContainsKey(node));
        }

        /// <summary>
        /// A text of the active incidents and outages, equal on every peer with the same state.
        /// </summary>
        public string GetIncidentStateDigest()
        {
            var digest = new StringBuilder();
            // Ordinal ordering by id makes the text independent of registration order and of
            // culture.
            foreach (ActiveAreaIncident incident in ActiveAreaIncidents.OrderBy(incident => incident.Id, StringComparer.Ordinal))
            {
                // Only the size of the affected set enters the text, not its members. For example,
                // id "w1", mode X, expiry ticks 600 and 12 members give "A:w1:X:600:12;".
                digest.Append($"A:{incident.Id}:{incident.Mode}:{incident.ExpiresAt.Ticks}:{incident.AffectedSet?.Count ?? 0};");
            }

            foreach (ActiveSensorOutage outage in activeSensorOutages.OrderBy(outage => outage.Id, StringComparer.Ordinal))
            {
                digest.Append($"S:{outage.Id}:{outage.ExpiresAt.Ticks}:{outage.SensorSnapshots?.Count ?? 0};");
            }

            return digest.ToString();
        }

        public bool ShouldAllowDisruption()
        {
            return !AreDisruptionsOff();
        }

        public void NotifyDisruptionOccurred()
        {
            DisruptionsOccurred++;
        }

        public bool AreDisruptionsOff()
        {
            return frequency == DisruptionFrequency.Off;
        }

        public float GetIncidentSpeedFactor(Connection connection)
        {
            // Starts at 1 and keeps the minimum. Incidents with 0.6 and 0.8 give 0.6, a connection
            // outside every incident gets 1, and no factor above 1 can raise the result.
            float factor = 1f;
            foreach (ActiveAreaIncident incident in ActiveAreaIncidents)
            {
                if (incident.AffectedSet != null && incident.AffectedSet.Contains(connection))
                {
                    factor = Mathf.Min(factor, incident.SpeedFactor);
                }
            }

            return factor;
        }

        public float GetIncidentBreakdownMultiplier(Node node)
        {
            // Starts at 1 and keeps the maximum. Multipliers 1.5 and 2 give 2, and a multiplier
            // below 1 can never lower the result.
            float multiplier = 1f;
            foreach (ActiveAreaIncident incident in ActiveAreaIncidents)
            {
                if (incident.AffectedSet != null && incident.AffectedSet.Contains(node))
                {
                    multiplier = Mathf.Max(multiplier, incident.BreakdownMultiplier);
                }
            }

            return multiplier;
        }

        public void MarkAreaIncidentMembershipDirty()
        {
            // Nothing is recomputed here. The work waits until the next read of
            // ActiveAreaIncidents.
            areaMembershipDirty = true;
        }

        /// <summary>
        /// After the network changed, each incident's affected nodes are gathered again around its
        /// epicenter.
        /// </summary>
        private void RefreshAreaMembership()
        {
            if (!areaMembershipDirty)
            {
                return;
            }

            areaMembershipDirty = false;
            foreach (ActiveAreaIncident incident in activeAreaIncidents)
            {
                // Replaces the whole set with one resolved from the stored epicenter.
                incident.AffectedSet = WeatherIncidentModule.ResolveAffectedSet(incident.EpicenterWorld);
            }
        }
    }
}

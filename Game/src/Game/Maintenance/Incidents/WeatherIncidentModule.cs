using System;
using System.Collections.Generic;
using Game.Context;
using Game.Railroad;
using Multiplayer.Commands.Game;
using UnityEngine;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// Weather incident: picks an epicenter, resolves the affected area, rolls the mode (heavy-fog window or
    /// critical) and requests the incident through an <c>IncidentStartCommand</c>. Expired area incidents are
    /// ended through an <c>IncidentEndCommand</c>.
    /// </summary>
    public class WeatherIncidentModule : IIncidentModule
    {
        /// <summary>Search radius cap in cells.</summary>
        public const int MaxRadiusCells = 5;
        /// <summary>Minimum number of elements gathered for an area.</summary>
        public const int MinAreaElements = 10;
        /// <summary>Seed radius for picking the epicenter.</summary>
        public const float SeedRadiusWorld = 192f;
        /// <summary>World-space max area radius.</summary>
        public const float MaxRadiusWorld = 480f;
        /// <summary>Resolution window for a heavy-fog incident: 20–80 game-minutes.</summary>
        public const int BadWeatherMinMinutes = 20;
        /// <summary>
        /// The window is drawn uniformly in this range and converted to seconds. Example: a draw of
        /// 0.5 gives (20 + 0.5 × 60) × 60 = 3000 s.
        /// </summary>
        public const int BadWeatherMaxMinutes = 80;
        /// <summary>Default severity.</summary>
        private const float DefaultSeverity = 0.6f;
        /// <summary>Seed for <see cref="CanFire"/>'s probe.</summary>
        private const int ProbeSeed = 0;

        public RandomIncidentTypes Type => RandomIncidentTypes.Weather;

        /// <summary>A live, available node the weather area can cover.</summary>
        public static bool WeatherEligible(Node node)
        {
            // Only these nodes are counted toward MinAreaElements and included in the area.
            return node != null && node.Active && node.HasCondition && !node.Destroyed;
        }

        // ---- pure geometry ------------------------------------------------

        /// <summary>Selects the weather area for a seed — see <see cref="AreaSelector.SelectByDistance"/>.</summary>
        public static AreaSelectionResult SelectArea(int seed)
        {
            // Passes MaxRadiusWorld and SeedRadiusWorld; MaxRadiusCells is not used here.
            return AreaSelector.SelectByDistance(seed, MaxRadiusWorld, MinAreaElements, SeedRadiusWorld, WeatherEligible);
        }

        /// <summary>
        /// The set of <see cref="Node"/>s in the selection's area.
        /// </summary>
        public static HashSet<Node> BuildAffectedSet(AreaSelectionResult selection)
        {
            HashSet<Node> result = new HashSet<Node>();
            foreach ((Node node, int _) in selection.Area)
            {
                result.Add(node);
            }
            return result;
        }

        /// <summary>
        /// The affected set for a given epicenter, re-derived via <see cref="AreaSelector.ResolveArea"/>
        /// with the eligibility predicate.
        /// </summary>
        public static HashSet<Node> ResolveAffectedSet(Vector2 epicenterWorld)
        {
            HashSet<Node> result = new HashSet<Node>();
            foreach ((Node node, int _) in AreaSelector.ResolveArea(epicenterWorld, MaxRadiusWorld, SeedRadiusWorld, WeatherEligible))
            {
                result.Add(node);
            }
            return result;
        }

        // ---- fire path ------------------------------------------------------

        public bool CanFire()
        {
            // The fixed probe seed makes CanFire answer only whether some area exists; the actual
            // fire uses ctx.Seed, so its selection can differ from the probe.
            return SelectArea(ProbeSeed) != null;
        }

        public void Fire(IncidentFireContext ctx)
        {
            FireMode(ctx, null);
        }

        /// <summary>
        /// Fire a specific weather mode. <c>null</c> rolls the mode from the critical chance.
        /// </summary>
        public void FireMode(IncidentFireContext ctx, WeatherMode? forcedMode)
        {
            // The area comes from the seed and not from rng, so selection does not use up any
            // random draws.
            AreaSelectionResult selection = SelectArea(ctx.Seed);
            if (selection == null)
            {
                return;
            }

            System.Random rng = ctx.NewRandom();

            MaintenanceBalanceProfile profile = Ctx.Deps.MaintenanceBalanceProfile;
            // Falls back to 0.3 when no maintenance profile is loaded.
            float criticalChance = profile != null ? profile.WeatherCriticalChance : 0.3f;

            // Heavy fog gets a resolution window; a critical incident has none. A forced mode overrides the roll.
            WeatherMode mode = forcedMode ?? (rng.NextDouble() < criticalChance ? WeatherMode.Critical : WeatherMode.Bad);
            // This draw is taken only for heavy fog, so a forced or rolled critical mode uses one
            // fewer random value.
            float window = mode == WeatherMode.Bad
                ? (BadWeatherMinMinutes + (float)rng.NextDouble() * (BadWeatherMaxMinutes - BadWeatherMinMinutes)) * 60f
                : 0f;

            // Deterministic id from the seed — same seed ⇒ same id on every client.
            string incidentId = "weather_" + ((uint)ctx.Seed).ToString();

            // A critical incident is sent with DurationSeconds of 0.
            Ctx.Deps.CommandController.SendCommand(new IncidentStartCommand
            {
                IncidentId = incidentId,
                Mode = (int)mode,
                Epicenter = selection.Epicenter,
                Seed = ctx.Seed,
                Severity = DefaultSeverity,
                DurationSeconds = window
            });
        }

        /// <summary>
        /// Each frame: send an <c>IncidentEndCommand</c> for every active area incident that has expired.
        /// </summary>
        public void TickResolution(TimeSpan now)
        {
            // If the disruption system is not a DisruptionsController, this is null and nothing
            // ever expires through this module.
            IReadOnlyList<ActiveAreaIncident> incidents = (Ctx.Deps.DisruptionSystem as DisruptionsController)?.ActiveAreaIncidents;
            if (incidents == null || incidents.Count == 0)
            {
                return;
            }

            // Ids are collected first and sent afterwards, so the incident list is not iterated
            // while the commands may change it; the list is allocated only when something has
            // expired.
            List<string> expired = null;
            for (int i = 0; i < incidents.Count; i++)
            {
                ActiveAreaIncident incident = incidents[i];
                if (now >= incident.ExpiresAt)
                {
                    expired ??= new List<string>();
                    expired.Add(incident.Id);
                }
            }

            if (expired == null)
            {
                return;
            }

            for (int i = 0; i < expired.Count; i++)
            {
                Ctx.Deps.CommandController.SendCommand(new IncidentEndCommand
                {
                    IncidentId = expired[i]
                });
            }
        }
    }
}

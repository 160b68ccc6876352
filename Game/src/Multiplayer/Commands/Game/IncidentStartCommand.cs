/*
 * Starts an area weather incident identically on each receiver from the id, mode, epicenter, seed
 * and duration sent with it. Run casts Mode to WeatherMode and lets WeatherIncidentModule pick the
 * area from Seed alone. It then branches to RunSevere, which lowers node Condition once, or
 * RunBadWeather, which registers a timed ActiveAreaIncident. Both paths anchor a banner on the
 * epicenter's board node when one exists and then refresh the maintenance overlay. Severity is
 * serialized but not read by the code here.
 */
using System;
using Game.Context;
using Game.Level;
using Game.Maintenance;
using Game.Maintenance.Incidents;
using Game.Railroad;
using Mirror;
using Utils.Extensions;
using UnityEngine;

namespace Multiplayer.Commands.Game
{
    // Starts an area weather incident.
    //  Critical: damages the affected nodes once on the receiver.
    //  Bad weather: registers a temporary speed drag in the DisruptionsController until it expires.
    [CommandName("incidentStart")]
    public class IncidentStartCommand : AbstractCommand
    {
        /// <summary>
        /// Bad-weather incidents always register this factor, halving speed in the affected set,
        /// with the breakdown multiplier left at 1.
        /// </summary>
        private const float BadWeatherSpeedFactor = 0.5f;

        public string IncidentId;
        /// <summary>
        /// Sent as a raw int and cast back to WeatherMode in Run; any value other than Critical
        /// takes the bad-weather path.
        /// </summary>
        public int Mode; // WeatherMode
        public Node Epicenter;
        public int Seed;
        public float Severity;
        public float DurationSeconds;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteString(IncidentId ?? "");
            writer.WriteInt(Mode);
            writer.WriteModelObjectRef(Epicenter);
            writer.WriteInt(Seed);
            writer.WriteFloat(Severity);
            writer.WriteFloat(DurationSeconds);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            IncidentId = reader.ReadString();
            Mode = reader.ReadInt();
            Epicenter = reader.ReadModelObjectRef<Node>();
            Seed = reader.ReadInt();
            Severity = reader.ReadFloat();
            DurationSeconds = reader.ReadFloat();
        }

        public override bool Validate() => !string.IsNullOrEmpty(IncidentId) && Epicenter != null;

        public override void Run()
        {
            DisruptionsController disruptions = Ctx.Deps.DisruptionSystem as DisruptionsController;
            if (disruptions == null) return;

            WeatherMode mode = (WeatherMode)Mode;

            // The area depends only on Seed, not on Epicenter, so peers given the same seed get
            // the same selection; a null result ends the command silently.
            AreaSelectionResult selection = WeatherIncidentModule.SelectArea(Seed);
            if (selection == null) return;

            if (mode == WeatherMode.Critical)
            {
                RunSevere(selection);
            }
            else
            {
                RunBadWeather(disruptions, selection);
            }
        }

        // Applies the area damage once on this receiver, then shows the banner.
        private void RunSevere(AreaSelectionResult selection)
        {
            MaintenanceBalanceProfile profile = Ctx.Deps.MaintenanceBalanceProfile;
            if (profile == null) return;

            // With degradation off the area is still selected and announced, but no damage is applied.
            bool applyDegradation =
                Ctx.Deps.LevelController?.StartSettings?.DegradationSpeed != DegradationSpeed.Off;

            // Nodes are collected for the banner even when degradation is off, so players still
            // see what was hit.
            var affected = new System.Collections.Generic.List<Node>(selection.Area.Count);
            foreach ((Node node, int hops) in selection.Area)
            {
                if (applyDegradation)
                {
                    // Damage falls off linearly with hop distance and is clamped into the profile
                    // range; e.g. epicenter 0.5, falloff 0.1 and 2 hops give 0.3, kept if it lies
                    // within min and max.
                    float damage = Mathf.Clamp(
                        profile.WeatherEpicenterDamage - (hops * profile.WeatherDamageFalloffPerHop),
                        profile.WeatherMinDamage,
                        profile.WeatherMaxDamage);
                    // Jitter can push the value outside the range, so it is clamped a second time.
                    damage += SeededJitter(Seed, node, profile.WeatherJitterAmplitude);
                    damage = Mathf.Clamp(damage, profile.WeatherMinDamage, profile.WeatherMaxDamage);

                    // Condition is kept within 0 to 1, so a heavily damaged node bottoms out at 0
                    // instead of going negative.
                    node.Condition = Mathf.Clamp01(node.Condition - damage);
                }

                affected.Add(node);
            }

            // No board node means a null anchor, and the banner is shown without a map position.
            Bounds? anchor = Epicenter?.BoardNode != null
                ? Epicenter.BoardNode.GetBounds()
                : null;

            IncidentNotifier.ShowOneShot(
                IncidentStrings.SevereWeatherTitle(),
                IncidentStrings.SevereWeatherBody(),
                anchor,
                affected);

            Ctx.Deps.MaintenanceOverlayController?.RefreshOverlay();
        }

        // Registers the temporary speed drag and shows the active banner until it expires.
        private void RunBadWeather(DisruptionsController disruptions, AreaSelectionResult selection)
        {
            // An incident with this id is already registered.
            if (disruptions.GetAreaIncident(IncidentId) != null)
            {
                return;
            }

            // Nodes in this set are the ones the registered incident applies its speed factor to.
            System.Collections.Generic.HashSet<Node> affected = WeatherIncidentModule.BuildAffectedSet(selection);

            // With no time controller the clock falls back to zero, so the expiry becomes just the
            // duration.
            System.TimeSpan now = Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? System.TimeSpan.Zero;

            // A negative DurationSeconds is floored to 0, making the incident expire at the
            // current time; e.g. now 10:00:00 with 90 s gives 10:01:30.
            var active = new ActiveAreaIncident
            {
                Id = IncidentId,
                Seed = Seed,
                Mode = WeatherMode.Bad,
                EpicenterWorld = AreaSelector.WorldPosition(Epicenter),
                AffectedSet = affected,
                SpeedFactor = BadWeatherSpeedFactor,
                BreakdownMultiplier = 1f,
                ExpiresAt = now + System.TimeSpan.FromSeconds(
                    System.Math.Max(0f, (double)DurationSeconds)),
            };

            // The incident is registered before its banner exists; ActivePanel is filled in
            // afterwards so IncidentEndCommand can clear that panel later.
            disruptions.RegisterAreaIncident(active);

            Bounds? anchor = Epicenter?.BoardNode != null
                ? Epicenter.BoardNode.GetBounds()
                : null;

            active.ActivePanel = IncidentNotifier.ShowActive(
                IncidentStrings.BadWeatherTitle(),
                IncidentStrings.BadWeatherBody(),
                active.ExpiresAt,
                anchor,
                affected);

            Ctx.Deps.MaintenanceOverlayController?.RefreshOverlay();
        }

        private static float SeededJitter(int seed, Node node, float amplitude)
        {
            // Multiplication binds before XOR, so the seed is (seed * 397) ^ hash of the node
            // name; each node gets its own sequence, and a null name falls back to 0.
            var jitterRandom = new System.Random(seed * 397 ^ (node.Name?.GetHashCode() ?? 0));
            // NextDouble in [0,1) is mapped to [-amplitude, amplitude); e.g. 0.75 with amplitude
            // 0.1 gives (1.5 - 1) * 0.1 = 0.05.
            return (float)((jitterRandom.NextDouble() * 2.0 - 1.0) * amplitude);
        }

        public override string ToString() =>
            $"{nameof(IncidentStartCommand)} id={IncidentId} mode={(WeatherMode)Mode} epicenter={Epicenter?.Name} dur={DurationSeconds:0}s";
    }
}

using Game.Context;
using Game.Maintenance.Incidents;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Maintenance
{
    // Derives effect descriptions from a node's condition and malfunction state.
    public static class MaintenanceEffectText
    {
        /// <summary>
        /// Returns a human-readable effect string for the given node, or empty if no effect is applicable.
        /// Suitable for display in segment info and tile selection panels.
        /// </summary>
        public static string GetEffectText(Node node)
        {
            // Nodes without a condition never show an effect, even when they are malfunctioned.
            if (node == null || !node.HasCondition)
                return "";

            MaintenanceBalanceProfile profile = Ctx.Deps.MaintenanceBalanceProfile;
            if (profile == null) return "";

            // Condition is compared against 1, so 1 means full condition and anything below it
            // degrades speed or adds delay.
            float condition = node.Condition;
            bool malfunctioned = node.IsMalfunctioned;

            // Speed-restricted segments (tracks and auto-blocks)
            // Check incident speed factor first so players see why a segment is slower than design.
            if (node is Track track)
            {
                int designSpeed = Connection.Speeds[track.MaxSpeedIdx];
                int effectiveBeforeWeather = designSpeed;
                // A malfunction takes precedence: the slow order speed replaces the
                // condition-based speed rather than combining with it.
                if (malfunctioned)
                {
                    effectiveBeforeWeather = profile.GetSlowOrderSpeedKmph(designSpeed);
                }
                else if (condition < 1f)
                {
                    effectiveBeforeWeather = profile.GetEffectiveMaxSpeedKmph(designSpeed, condition);
                }
                // The Track and AutoBlock branches are kept identical; a change to one should be
                // mirrored in the other.
                return SpeedEffectText(track, designSpeed, effectiveBeforeWeather);
            }

            if (node is AutoBlock autoBlock)
            {
                int designSpeed = Connection.Speeds[autoBlock.MaxSpeedIdx];
                int effectiveBeforeWeather = designSpeed;
                if (malfunctioned)
                {
                    effectiveBeforeWeather = profile.GetSlowOrderSpeedKmph(designSpeed);
                }
                else if (condition < 1f)
                {
                    effectiveBeforeWeather = profile.GetEffectiveMaxSpeedKmph(designSpeed, condition);
                }
                return SpeedEffectText(autoBlock, designSpeed, effectiveBeforeWeather);
            }

            // Switch state-change delay
            if (node is Switch)
            {
                // A malfunctioned switch uses the fixed malfunction delay, and condition is
                // ignored.
                float delay = malfunctioned
                    ? profile.SwitchMalfunctionDelay
                    : profile.GetSwitchDelay(condition);
                if (delay > 0f)
                    return string.Format(SwitchDelayLoc.GetLocalizedString(), $"{delay:F1}");
                return "";
            }

            // Semaphore signal delay
            if (node is Semaphore)
            {
                float delay = malfunctioned
                    ? profile.SignalMalfunctionDelay
                    : profile.GetSignalDelay(condition);
                if (delay > 0f)
                    return string.Format(SignalDelayLoc.GetLocalizedString(), $"{delay:F1}");
                return "";
            }

            // Track accessory — malfunctioned accessories are excluded from auto-routing
            if (node is TrackAccessory accessory)
            {
                // This checks the accessory's own flag rather than the malfunctioned value read
                // earlier; condition does not matter here.
                if (accessory.IsMalfunctioned)
                    return AutoRoutingDisabledLoc.GetLocalizedString();
                return "";
            }

            return "";
        }

        /// <summary>
        /// Builds the speed label when design speed is limited by condition, weather, or both.
        /// Pass <paramref name="effectiveBeforeWeather"/> = effective speed after condition only.
        /// </summary>
        private static string SpeedEffectText(Connection connection, int designSpeed, int effectiveBeforeWeather)
        {
            // The factor defaults to 1 when the dependencies or the disruption system are missing,
            // so only the condition-based reduction is shown.
            float factor = Ctx.Deps?.DisruptionSystem?.GetIncidentSpeedFactor(connection) ?? 1f;
            // An incident reduction replaces the condition message and is applied on top of the
            // condition speed. For example, design 120 reduced to 80 by condition, with factor
            // 0.5, shows 40.
            if (factor < 1f)
                return IncidentStrings.SpeedRestrictedWeather(Mathf.RoundToInt(effectiveBeforeWeather * factor).Kmph());

            // When no incident applies and the speed is not reduced, no text is shown.
            if (effectiveBeforeWeather < designSpeed)
                return string.Format(SpeedReducedToLoc.GetLocalizedString(), effectiveBeforeWeather.Kmph());
            return "";
        }

        /// <summary>
        /// A new localized string wrapper is built on every access, not stored in a static field.
        /// </summary>
        private static CachedLocalizedString SpeedReducedToLoc =>
            new(Ctx.Deps.LocalizationController.UiTableReference, "maintenance_effect_speed_reduced");

        private static CachedLocalizedString SwitchDelayLoc =>
            new(Ctx.Deps.LocalizationController.UiTableReference, "maintenance_effect_switch_delay");

        private static CachedLocalizedString SignalDelayLoc =>
            new(Ctx.Deps.LocalizationController.UiTableReference, "maintenance_effect_signal_delay");

        private static CachedLocalizedString AutoRoutingDisabledLoc =>
            new(Ctx.Deps.LocalizationController.UiTableReference, "maintenance_effect_auto_routing_disabled");
    }
}

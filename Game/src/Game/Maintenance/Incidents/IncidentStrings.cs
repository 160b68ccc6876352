using System.Collections.Generic;
using Game.Context;
using UnityEngine.Localization.Tables;
using Utils;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// Player-facing wording for incident headlines. Resolves every key from the UI table
    /// (Ctx.Deps.LocalizationController.UiTableReference) rather than a second table; falls back to
    /// the key itself when no table is available. Resolved entries are cached per key.
    /// </summary>
    public static class IncidentStrings
    {
        private static readonly Dictionary<string, CachedLocalizedString> cache = new Dictionary<string, CachedLocalizedString>();

        public static string BadWeatherTitle() => Resolve("incident_weather_bad_title");

        public static string BadWeatherBody() => Resolve("incident_weather_bad_body");

        public static string BadWeatherCleared() => Resolve("incident_weather_bad_cleared");

        public static string SevereWeatherTitle() => Resolve("incident_weather_severe_title");

        public static string SevereWeatherBody() => Resolve("incident_weather_severe_body");

        public static string SevereWeatherCleared() => Resolve("incident_weather_severe_cleared");

        public static string ElectricalTitle() => Resolve("incident_electrical_title");

        public static string ElectricalBody() => Resolve("incident_electrical_body");

        public static string ElectricalCleared() => Resolve("incident_electrical_cleared");

        public static string DelayTitle() => Resolve("disruption_title_generic");

        /// <param name="reportingNumber">The delayed train's reporting number.</param>
        public static string TrainDelayedBody(object reportingNumber) => Resolve("incident_train_delayed_body", reportingNumber);

        /// <param name="reportingNumber">The same train's reporting number as <see cref="TrainDelayedBody"/>.</param>
        public static string TrainDelayCleared(object reportingNumber) => Resolve("incident_train_delay_cleared", reportingNumber);

        /// <summary>
        /// Countdown appended to an active notification, wrapping the already formatted
        /// <paramref name="remaining"/> time.
        /// </summary>
        public static string ClearsIn(string remaining) => Resolve("incident_notifier_clears_in", remaining);

        /// <param name="speed">Already formatted speed value.</param>
        public static string SpeedRestrictedWeather(string speed) => Resolve("incident_speed_restricted_weather", speed);

        private static string Resolve(string key, params object[] args)
        {
            TableReference? tableRef = Ctx.Deps?.LocalizationController?.UiTableReference;
            // Without a UI table the raw key is returned and nothing is cached, so strings
            // resolved before localization is ready show keys but are looked up again later.
            string tableReference = tableRef.HasValue ? (string)tableRef.Value : null;
            if (string.IsNullOrEmpty(tableReference))
            {
                return key;
            }

            // The cache is keyed by key only, not by table. Entries created against one table
            // reference are reused after that reference changes.
            if (!cache.TryGetValue(key, out CachedLocalizedString entry))
            {
                entry = new CachedLocalizedString(tableReference, key);
                cache[key] = entry;
            }

            // Format arguments are applied on every call; only the localized-string entry is
            // cached.
            return entry.GetLocalizedString(args);
        }
    }
}

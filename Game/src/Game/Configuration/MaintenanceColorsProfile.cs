/*
 * Supplies the colors used to paint maintenance state. Four status colors can be overridden by the
 * player: they are read from stored preferences, with the serialized field as fallback, and
 * written back with a change event. The other colors are plain serialized fields.
 * GetConditionColor maps a condition value onto a three-stop gradient, GetNodeColor lets a
 * malfunction override that gradient, and GetStatusColor picks one flat color per status.
 */
using Game.Context;
using Game.Maintenance;
using UnityEngine;
using UnityEngine.Serialization;

namespace Game.Configuration {
    [CreateAssetMenu(menuName = "Configuration/Maintenance Colors", fileName = "Maintenance Colors")]
    public class MaintenanceColorsProfile : ScriptableObject {
        // Distinct preference key from the original "MaintenanceConditionHealthy"
        // so a previously stored value is not read and the current default applies.
        [Header("Condition Gradient")]
        [Tooltip("Condition 0.8-1.0: infrastructure in good shape")]
        [SerializeField] [FormerlySerializedAs("ConditionHealthy")]
        private Color defaultConditionHealthy = new(0.10f, 0.35f, 0.65f, 0.8f);

        public Color ConditionHealthy {
            get => PlayerSettings.GetColorPreference("MaintenanceConditionHealthy2", defaultConditionHealthy);
            // Each setter stores the preference and then raises the color-change event, so
            // listeners read the new value through the getter. The serialized default field stays
            // unchanged.
            set { PlayerSettings.SetColorPreference("MaintenanceConditionHealthy2", value); Ctx.Deps.EventManager.TriggerColorPreferenceChanged(); }
        }

        [Tooltip("Condition ~0.6: noticeable wear, performance starting to degrade")]
        [SerializeField] [FormerlySerializedAs("ConditionWorn")]
        private Color defaultConditionWorn = new(0.96f, 0.70f, 0.10f, 0.8f);
        public Color ConditionWorn {
            get => PlayerSettings.GetColorPreference("MaintenanceConditionWorn", defaultConditionWorn);
            set { PlayerSettings.SetColorPreference("MaintenanceConditionWorn", value); Ctx.Deps.EventManager.TriggerColorPreferenceChanged(); }
        }

        [Tooltip("Condition 0.0-0.4: severe degradation, malfunction risk high")]
        [SerializeField] [FormerlySerializedAs("ConditionCritical")]
        private Color defaultConditionCritical = new(0.90f, 0.25f, 0.20f, 0.8f);
        public Color ConditionCritical {
            get => PlayerSettings.GetColorPreference("MaintenanceConditionCritical", defaultConditionCritical);
            set { PlayerSettings.SetColorPreference("MaintenanceConditionCritical", value); Ctx.Deps.EventManager.TriggerColorPreferenceChanged(); }
        }

        [Header("Status Markers")]
        [Tooltip("Active malfunction — urgent operational response needed. A vivid hot magenta-pink, kept deliberately bright/saturated so it reads as an alarm rather than blending into the muted lavender of the station color pool, and pink enough not to be mistaken for critical red.")]
        [SerializeField] [FormerlySerializedAs("Malfunctioned")]
        private Color defaultMalfunctioned = new(0.96f, 0.16f, 0.60f, 1.00f);
        public Color Malfunctioned {
            get => PlayerSettings.GetColorPreference("MaintenanceMalfunctioned", defaultMalfunctioned);
            set { PlayerSettings.SetColorPreference("MaintenanceMalfunctioned", value); Ctx.Deps.EventManager.TriggerColorPreferenceChanged(); }
        }

        /// <summary>
        /// From here on, colors are used exactly as serialized, with no preference lookup.
        /// </summary>
        [Tooltip("Service locomotive actively working on this element")]
        public Color ServiceInProgress = new(0.20f, 0.70f, 0.90f, 1f);
        [Tooltip("Brief confirmation flash after service completes")]
        public Color Resolved = new(0.30f, 0.90f, 0.40f, 1f);

        [Header("Service Locomotive")]
        [Tooltip("Yellow/orange utility livery for the hero vehicle")]
        public Color ServiceLoco = new(1.0f, 0.75f, 0.15f, 1f);

        [Header("Incident Effects")]
        [Tooltip("Track under an active area speed restriction (Bad Weather) — an icy blue distinct from the condition gradient, malfunction pink, and service cyan")]
        public Color SpeedRestricted = new(0.5f, 0.8f, 1f, 1f);

        /// <summary>
        /// Status color for a structural element based on its condition.
        /// </summary>
        public Color GetConditionColor(float condition) {
            // The healthy threshold comes from the maintenance balance profile when one is
            // available, else 0.8, so the top of the gradient follows that profile.
            var profile = Ctx.Deps?.MaintenanceBalanceProfile;
            float healthyThreshold = profile != null ? profile.HealthyThreshold : 0.8f;

            if (condition >= healthyThreshold) return ConditionHealthy;
            // With a threshold of 0.8, a condition of 0.7 gives t = 0.1 / 0.2 = 0.5, halfway
            // between worn and healthy. A threshold at or below 0.6 makes this branch unreachable,
            // because any condition of at least 0.6 has already returned healthy above.
            if (condition >= 0.6f) {
                float t = Mathf.Clamp01((condition - 0.6f) / (healthyThreshold - 0.6f));
                return Color.Lerp(ConditionWorn, ConditionHealthy, t);
            }
            // Below 0.6 the color runs from critical at 0 to worn at 0.6, so a condition of 0.3
            // gives u = 0.5. Negative conditions yield critical because Color.Lerp clamps its t.
            float u = condition / 0.6f;
            return Color.Lerp(ConditionCritical, ConditionWorn, u);
        }

        /// <summary>
        /// Status color accounting for malfunction overlay.
        /// </summary>
        public Color GetNodeColor(MaintenanceStatus status, float condition) {
            // A malfunction overrides any condition. Every other status is ignored here, and the
            // color comes from the condition value alone.
            if (status == MaintenanceStatus.Malfunctioned) return Malfunctioned;
            return GetConditionColor(condition);
        }

        /// <summary>Per-status colorblind color for shape+color encoding.</summary>
        public Color GetStatusColor(MaintenanceStatus status) {
            // Any status not listed falls back to the healthy color.
            return status switch {
                MaintenanceStatus.Healthy => ConditionHealthy,
                MaintenanceStatus.Degraded => ConditionWorn,
                MaintenanceStatus.Critical => ConditionCritical,
                MaintenanceStatus.Malfunctioned => Malfunctioned,
                _ => ConditionHealthy
            };
        }
    }
}

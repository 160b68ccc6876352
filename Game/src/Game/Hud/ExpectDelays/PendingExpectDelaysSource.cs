/*
 * Holds a pending, in-memory copy of expect-delays settings that is seeded from a map's current
 * settings and edited without affecting them. The values live only in this object until some
 * caller reads them back.
 */
using Game.Level;
using Game.Maintenance;

namespace Game.Hud.ExpectDelays
{
    public class PendingExpectDelaysSource : IExpectDelaysSettingsSource
    {
        /// <summary>
        /// A null currentSettings gives every value Normal, construction time on, and incidents
        /// All.
        /// </summary>
        public PendingExpectDelaysSource(IMapSettings currentSettings)
        {
            DisruptionFrequency = currentSettings != null ? currentSettings.DisruptionFrequency : DisruptionFrequency.Normal;
            DegradationSpeed = currentSettings != null ? currentSettings.DegradationSpeed : DegradationSpeed.Normal;
            StartingDegradation = currentSettings != null ? currentSettings.StartingDegradation : StartingDegradation.Normal;
            ArrivalJitterAmount = currentSettings != null ? currentSettings.ArrivalJitterAmount : ArrivalJitterAmount.Normal;
            ConstructionTimeEnabled = currentSettings != null ? currentSettings.ConstructionTimeEnabled : true;
            RandomIncidentTypes incidents = currentSettings != null ? currentSettings.EnabledIncidents : RandomIncidentTypes.None;
            // An empty incident mask is widened to All, so a pending setup always starts with some
            // categories ticked. For example, None becomes All, while Weather alone stays Weather.
            EnabledIncidents = incidents == RandomIncidentTypes.None ? RandomIncidentTypes.All : incidents;
        }

        public bool DlcOwned => Context.Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays);

        /// <summary>
        /// Always reports enabled and ignores writes, so the configuration view's enable toggle
        /// snaps back to on.
        /// </summary>
        public bool ExpectDelaysEnabled { get => true; set { } }
        public DisruptionFrequency DisruptionFrequency { get; set; }
        public DegradationSpeed DegradationSpeed { get; set; }
        public StartingDegradation StartingDegradation { get; set; }
        public ArrivalJitterAmount ArrivalJitterAmount { get; set; }
        public RandomIncidentTypes EnabledIncidents { get; set; }
        public bool ConstructionTimeEnabled { get; set; }
    }
}

/*
 * Exposes the running level's expect-delays settings through the settings-source interface.
 * Getters read the level controller's start settings and fall back to fixed defaults when there is
 * no level or settings. Setters don't write those settings: each sends the matching multiplayer
 * command. Enabling goes through the level controller instead, passing every other current setting
 * along.
 */
using Game.Level;
using Game.Maintenance;

namespace Game.Hud.ExpectDelays
{
    public class LiveExpectDelaysSource : IExpectDelaysSettingsSource
    {
        /// <summary>
        /// Null whenever there is no level controller, and every getter then returns its default.
        /// </summary>
        private IMapSettings Settings => Context.Ctx.Deps.LevelController?.StartSettings;

        public bool DlcOwned => Context.Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays);

        public bool ExpectDelaysEnabled
        {
            get => Settings?.ExpectDelaysEnabled ?? false;
            set
            {
                // Only a switch from off to on acts. Turning off, and enabling when already
                // enabled or with no settings, are ignored.
                if (!value || Settings == null || Settings.ExpectDelaysEnabled) return;
                // The current values are read back through this class's getters, so they come from
                // the same settings object.
                Context.Ctx.Deps.LevelController.EnableExpectDelaysRuntime(DisruptionFrequency, DegradationSpeed, ArrivalJitterAmount, EnabledIncidents, ConstructionTimeEnabled, StartingDegradation);
            }
        }

        public DisruptionFrequency DisruptionFrequency
        {
            get => Settings?.DisruptionFrequency ?? DisruptionFrequency.Normal;
            set => Multiplayer.Commands.Game.ApplyExpectDelaysSettingsCommand.SendDisruptionFrequency(value);
        }

        public DegradationSpeed DegradationSpeed
        {
            get => Settings?.DegradationSpeed ?? DegradationSpeed.Normal;
            set => Multiplayer.Commands.Game.ApplyExpectDelaysSettingsCommand.SendDegradationSpeed(value);
        }

        public StartingDegradation StartingDegradation
        {
            get => Settings?.StartingDegradation ?? StartingDegradation.Normal;
            set => Multiplayer.Commands.Game.ApplyExpectDelaysSettingsCommand.SendStartingDegradation(value);
        }

        public ArrivalJitterAmount ArrivalJitterAmount
        {
            get => Settings?.ArrivalJitterAmount ?? ArrivalJitterAmount.Normal;
            set => Multiplayer.Commands.Game.ApplyExpectDelaysSettingsCommand.SendArrivalJitterAmount(value);
        }

        public RandomIncidentTypes EnabledIncidents
        {
            get => Settings?.EnabledIncidents ?? RandomIncidentTypes.None;
            set => Multiplayer.Commands.Game.ApplyExpectDelaysSettingsCommand.SendEnabledIncidents(value);
        }

        public bool ConstructionTimeEnabled
        {
            // Construction time defaults to on when there are no settings, unlike the other flags
            // here.
            get => Settings?.ConstructionTimeEnabled ?? true;
            set => Multiplayer.Commands.Game.ApplyExpectDelaysSettingsCommand.SendConstructionTimeEnabled(value);
        }
    }
}

/*
 * Reads and stores the expect-delays choices for the next new game in player settings, so they
 * persist between sessions. Each property maps one-to-one onto a PlayerSettings getter and setter
 * pair. DlcOwned asks the mod controller whether the expect-delays DLC is owned. Nothing here
 * touches a running level.
 */
using Game.Level;
using Game.Maintenance;

namespace Game.Hud.ExpectDelays
{
    public class NewGameExpectDelaysSource : IExpectDelaysSettingsSource
    {
        public bool DlcOwned => Context.Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays);

        public bool ExpectDelaysEnabled
        {
            get => PlayerSettings.GetExpectDelaysEnabledForNewGame();
            set => PlayerSettings.SetExpectDelaysEnabledForNewGame(value);
        }

        public DisruptionFrequency DisruptionFrequency
        {
            // Disruption frequency is stored as an int, so it is cast both ways, and the stored
            // value must be a valid enum member.
            get => (DisruptionFrequency)PlayerSettings.GetDisruptionFrequencyForNewGame();
            set => PlayerSettings.SetDisruptionFrequencyForNewGame((int)value);
        }

        public DegradationSpeed DegradationSpeed
        {
            get => PlayerSettings.GetDegradationSpeedForNewGame();
            set => PlayerSettings.SetDegradationSpeedForNewGame(value);
        }

        public StartingDegradation StartingDegradation
        {
            get => PlayerSettings.GetStartingDegradationForNewGame();
            set => PlayerSettings.SetStartingDegradationForNewGame(value);
        }

        public ArrivalJitterAmount ArrivalJitterAmount
        {
            get => PlayerSettings.GetArrivalJitterAmountForNewGame();
            set => PlayerSettings.SetArrivalJitterAmountForNewGame(value);
        }

        public RandomIncidentTypes EnabledIncidents
        {
            get => PlayerSettings.GetEnabledIncidentsForNewGame();
            set => PlayerSettings.SetEnabledIncidentsForNewGame(value);
        }

        public bool ConstructionTimeEnabled
        {
            get => PlayerSettings.GetConstructionTimeEnabledForNewGame();
            set => PlayerSettings.SetConstructionTimeEnabledForNewGame(value);
        }
    }
}

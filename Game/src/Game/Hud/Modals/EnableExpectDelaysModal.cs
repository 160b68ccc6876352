using Game.Context;
using Game.Hud.ExpectDelays;
using Game.Level;
using Game.Maintenance;
using UnityEngine;
using Utils;

namespace Game.Hud.Modals
{
    /// Modal shown when the user enables EXPECT + DELAYS for a level. The user picks the configuration
    /// first; the current game is saved as a backup before the feature is enabled.
    public class EnableExpectDelaysModal : AbstractModal
    {
        [SerializeField] private Game.Hud.ExpectDelays.ExpectDelaysConfigurationView configView;

        private LevelDefinition level;

        public void Show(LevelDefinition levelToEnableOn, IMapSettings currentSettings)
        {
            level = levelToEnableOn;
            // The view is bound to a pending copy built from the current settings, so changes made
            // here are applied only in EnableClicked.
            configView.Bind(new PendingExpectDelaysSource(currentSettings));
            // enabling is implied here, so the enable row is hidden
            configView.SetEnableRowVisible(false);
            configView.SetStartingDegradationRowVisible(true);
            Show();
        }

        public void EnableClicked()
        {
            // Values are read before the save starts, so the callback applies the choices made at
            // the moment of the click.
            DisruptionFrequency freq = configView.Frequency;
            DegradationSpeed degr = configView.Degradation;
            ArrivalJitterAmount jitter = configView.Jitter;
            RandomIncidentTypes incidents = configView.EnabledIncidents;
            bool construction = configView.ConstructionTimeEnabled;
            StartingDegradation startingDegradation = configView.StartingDegradation;
            Ctx.Deps.GameController.SaveGameAndWait(BuildBackupSaveName(), _ =>
            {
                // Runs only when the backup-save callback fires, so the feature is turned on after
                // the backup save completes.
                Ctx.Deps.LevelController.EnableExpectDelaysRuntime(freq, degr, jitter, incidents, construction, startingDegradation);
                Hide();
            }, false, false);
        }

        public void CancelClicked()
        {
            Hide();
        }

        private string BuildBackupSaveName()
        {
            var nameLabel = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "enable_expect_delays_backup_save_name");
            // A null level gives a name that starts with " - ".
            return (level != null ? level.Name : "") + " - " + nameLabel.GetLocalizedString();
        }
    }
}

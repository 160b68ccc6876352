/*
 * Shows the interface preferences as toggles bound to the shared InterfaceController, plus an
 * entry to the soundtrack player. Refresh copies the controller's values into the toggles, and
 * each Toggle method writes one toggle back. UpdateSettingsVisibility shows or hides controls and
 * groups by game mode and by the current level's scoring model. The configuration changed, board
 * cleared and level started handlers are attached by PushCallbacks and removed in OnHide, so the
 * panel follows outside changes only while those handlers are attached.
 */
using DG.Tweening;


using Game.Context;
using Game.Level;


using Game.Hud.InGame.ConfigurationPanel;
using Game.Hud.InGame.InfoPanel;
using Mods.MusicPlayer;

using TMPro;


using UIElements;

using UnityEngine;


namespace Game.Hud.InGame.ConfigurationPanel.Variants
{
    /// <summary>
    /// Panel for display, alert and signal preferences and the soundtrack player entry.
    /// </summary>
    public class InterfaceConfigurationPanelView : ConfigurationPanelView
    {
        /// <summary>
        /// These three toggles sit outside the alert and signal groups, so UpdateSettingsVisibility
        /// switches each one on its own game object.
        /// </summary>
        [SerializeField]
        private ToggleButton gameIconsStackingToggle;
        [SerializeField]
        private ToggleButton stationSignColorsToggle;
        [SerializeField]
        private ToggleButton overviewPanelToggle;

        [Space]
        [SerializeField]
        private GameObject alertSettingsContent;
        [SerializeField]
        private ToggleButton brakingTrainAlertsToggle;
        [SerializeField]
        private ToggleButton stoppedTrainAlertsToggle;
        [SerializeField]
        private ToggleButton arrivedTrainAlertsToggle;
        [SerializeField]
        private ToggleButton stoppedByUserTrainAlertsToggle;
        [SerializeField]
        private ToggleButton incomingTrainAlertsToggle;
        
        [Space]
        [SerializeField]
        private GameObject signalSettingsContent;
        [SerializeField]
        private ToggleButton manualSignalRoutePreviewToggle;
        [SerializeField]
        private ToggleButton signallingSafetyToggle;

        /// <summary>
        /// Label that Init sets to one of two glyph strings, depending on whether the soundtrack
        /// DLC is owned.
        /// </summary>
        [Space] [SerializeField]
        private TextMeshProUGUI MusicMixerDlcLock;
        [SerializeField]
        private NormalButton MusicMixerButton;

        /// <summary>
        /// Init subscribes, OnHide unsubscribes and OnShow subscribes again, so these events reach
        /// the panel whenever it is shown.
        /// </summary>
        public override void Init(ConfigurationPanelModel model)
        {
            base.Init(model);

            // Running these at Init means the toggles hold the current values and visibility
            // before the panel is first shown.
            Refresh();
            UpdateSettingsVisibility();

            // Push all callbacks.
            PushCallbacks();
            
            // The lock label only reflects ownership at Init and is not refreshed if ownership
            // changes later.
            var ownedMusicMixDlc = Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.Soundtrack);
            // The label is picked by ownership alone; the button stays usable either way, and
            // MusicMixerClicked decides what a click does.
            MusicMixerDlcLock.text = ownedMusicMixDlc ? "\uF3C1" : "\uF023";
        }

        // Each callback is removed before it is added, so Init right after Show subscribes it once.
        private void PushCallbacks()
        {
            // Removing a handler that is not attached does nothing, so this remove-then-add pair
            // is harmless on the first call and prevents a double subscription on later calls.
            Deps.EventManager.InterfaceConfigurationChanged -= Refresh;
            Deps.EventManager.InterfaceConfigurationChanged += Refresh;
            Deps.EventManager.BoardCleared -= UpdateSettingsVisibility;
            Deps.EventManager.BoardCleared += UpdateSettingsVisibility;
            // LevelStarted goes through the event manager's listen methods instead of a C# event,
            // following the same stop-then-start pattern.
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        protected override void OnShow()
        {
            base.OnShow();

            // OnHide detached the handlers, so changes made while the panel was hidden were
            // missed; Refresh and the visibility update catch up on them here.
            PushCallbacks();
            Refresh();
            UpdateSettingsVisibility();
            
            // Controller navigation starts at firstSelected.
            Deps.InputController.AllowNavigationInGame(firstSelected);
        }

        protected override void OnHide()
        {
            base.OnHide();

            // Detaches exactly the three handlers that PushCallbacks attaches.
            Deps.EventManager.InterfaceConfigurationChanged -= Refresh;
            Deps.EventManager.BoardCleared -= UpdateSettingsVisibility;
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        /// <summary>
        /// A new level can carry a different scoring model, so visibility is worked out again; the
        /// event arguments are not read.
        /// </summary>
        private void OnLevelStarted(object[] arg0)
        {
            UpdateSettingsVisibility();
        }

        /// <summary>
        /// Hidden or non-interactable toggles are skipped so navigation starts on a control the
        /// player can use.
        /// </summary>
        protected override GameObject GetCalculatedFirstSelected()
        {
            // Candidates are checked in this fixed order. For example, in the editor only station
            // sign colours is active among the first three, so it is returned if it is
            // interactable.
            if (gameIconsStackingToggle.gameObject.activeSelf && gameIconsStackingToggle.Interactable)
            {
                return gameIconsStackingToggle.gameObject;
            }
            else if (stationSignColorsToggle.gameObject.activeSelf && stationSignColorsToggle.Interactable)
            {
                return stationSignColorsToggle.gameObject;
            }
            else if (overviewPanelToggle.gameObject.activeSelf && overviewPanelToggle.Interactable)
            {
                return overviewPanelToggle.gameObject;
            }
            else if (brakingTrainAlertsToggle.gameObject.activeSelf && brakingTrainAlertsToggle.Interactable)
            {
                return brakingTrainAlertsToggle.gameObject;
            }
            else if (manualSignalRoutePreviewToggle.gameObject.activeSelf && manualSignalRoutePreviewToggle.Interactable)
            {
                return manualSignalRoutePreviewToggle.gameObject;
            }
            else if (signallingSafetyToggle.gameObject.activeSelf && signallingSafetyToggle.Interactable)
            {
                return signallingSafetyToggle.gameObject;
            }

            return base.GetCalculatedFirstSelected();
        }

        /// <summary>
        /// Values are set without notify so refreshing on a configuration change does not fire the
        /// toggle callbacks and loop back into the controller.
        /// </summary>
        private void Refresh()
        {
            // Each toggle mirrors one controller property; the arrived toggle reads
            // ArrivingTrainAlerts.
            stationSignColorsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.ColoredStationSigns);
            gameIconsStackingToggle.SetIsOnWithoutNotify(Deps.InterfaceController.GameIconsStacking);
            overviewPanelToggle.SetIsOnWithoutNotify(Deps.InterfaceController.OverviewPanelShown);
            brakingTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.BrakingTrainAlerts);
            stoppedTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.StoppedTrainAlerts);
            arrivedTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.ArrivingTrainAlerts);
            stoppedByUserTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.StoppedByUserTrainAlerts);
            incomingTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.IncomingTrainAlerts);
            manualSignalRoutePreviewToggle.SetIsOnWithoutNotify(Deps.InterfaceController.ManualSignalRoutePreview);
            signallingSafetyToggle.SetIsOnWithoutNotify(Deps.InterfaceController.SignallingSafety);
        }

        /// <summary>
        /// The editor shows only station sign colours; rush hour levels hide station colours, the
        /// overview and alerts; all other modes show everything.
        /// </summary>
        private void UpdateSettingsVisibility()
        {
            // The editor check comes first, so it wins over any level's scoring model. When there
            // is no current level, the ?. gives null, which never equals RushHour, so that case
            // falls through to the show-everything branch.
            if (Deps.CurrentMode == GameMode.Editor)
            {
                gameIconsStackingToggle.gameObject.SetActiveWithCheck(false);
                stationSignColorsToggle.gameObject.SetActiveWithCheck(true);
                overviewPanelToggle.gameObject.SetActiveWithCheck(false);
                alertSettingsContent.SetActiveWithCheck(false);
                signalSettingsContent.SetActiveWithCheck(false);
            }
            else if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                // Rush hour keeps icon stacking and the signal group but hides station colours,
                // the overview toggle and the alert group.
                gameIconsStackingToggle.gameObject.SetActiveWithCheck(true);
                stationSignColorsToggle.gameObject.SetActiveWithCheck(false);
                overviewPanelToggle.gameObject.SetActiveWithCheck(false);
                alertSettingsContent.SetActiveWithCheck(false);
                signalSettingsContent.SetActiveWithCheck(true);
            }
            else
            {
                // Normal play shows every control and both groups.
                gameIconsStackingToggle.gameObject.SetActiveWithCheck(true);
                stationSignColorsToggle.gameObject.SetActiveWithCheck(true);
                overviewPanelToggle.gameObject.SetActiveWithCheck(true);
                alertSettingsContent.SetActiveWithCheck(true);
                signalSettingsContent.SetActiveWithCheck(true);
            }
        }

        public void ToggleStationColors()
        {
            // Each Toggle method passes its toggle's current IsOn to one controller setter. If the
            // controller then raises InterfaceConfigurationChanged, Refresh runs and reapplies the
            // values without notify, so no callback loop forms.
            Deps.InterfaceController.SetColoredStationSignsPreference(stationSignColorsToggle.IsOn);
        }

        public void ToggleOverviewPanel()
        {
            Deps.InterfaceController.SetOverviewPanelShownPreference(overviewPanelToggle.IsOn);
        }

        public void ToggleBrakingTrainAlerts()
        {
            Deps.InterfaceController.SetBrakingTrainAlertPreference(brakingTrainAlertsToggle.IsOn);
        }

        public void ToggleStoppedTrainAlerts()
        {
            Deps.InterfaceController.SetStoppedTrainAlertPreference(stoppedTrainAlertsToggle.IsOn);
        }

        public void ToggleArrivedTrainAlerts()
        {
            // The arrived toggle writes through SetArrivedTrainAlertPreference but is read back
            // from ArrivingTrainAlerts in Refresh.
            Deps.InterfaceController.SetArrivedTrainAlertPreference(arrivedTrainAlertsToggle.IsOn);
        }        

        public void ToggleStoppedByUserTrainAlerts()
        {
            Deps.InterfaceController.SetStoppedByUserTrainAlertPreference(stoppedByUserTrainAlertsToggle.IsOn);
        }

        public void ToggleIncomingTrainAlerts()
        {
            Deps.InterfaceController.SetIncomingTrainAlertPreference(incomingTrainAlertsToggle.IsOn);
        }
        
        public void ToggleManualSignalRoutePreview()
        {
            // This setter and SetSignallingSafety lack the Preference suffix that the others
            // carry; each is called with the toggle state in the same way.
            Deps.InterfaceController.SetManualSignalRoutePreview(manualSignalRoutePreviewToggle.IsOn);
        }
        
        public void ToggleSignallingSafety()
        {
            Deps.InterfaceController.SetSignallingSafety(signallingSafetyToggle.IsOn);
        }

        public void ToggleGameIconsStacking()
        {
            // Icon stacking is written through SetGameIconStacking and read back through
            // GameIconsStacking.
            Deps.InterfaceController.SetGameIconStacking(gameIconsStackingToggle.IsOn);
        }

        /// <summary>
        /// Ownership is checked again on click; owners get the music player panel and others are
        /// sent to the soundtrack DLC page.
        /// </summary>
        public void MusicMixerClicked()
        {
            // Ownership is read fresh on each click rather than taken from the state shown on the
            // lock label.
            var ownedMusicMixDlc = Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.Soundtrack);
            if (ownedMusicMixDlc) {
                // A new MusicPlayerPanelModel at the preferred location is created on every click
                // and handed to the info panels controller.
                Deps.InfoPanelsController.ShowInfoPanel(new MusicPlayerPanelModel(InfoPanelModel.PanelLocation.Preferred));
            } else {
                // Non-owners are sent to the soundtrack DLC page through the social links service.
                Ctx.Deps.SocialLinks.OpenSoundtrackDlc();
            }
        }
    }
}

/*
 * Keeps the player's interface preferences as private flags and exposes them through properties
 * that also check the game mode and research progress, so the alert and signalling options read
 * false in the editor or before their research is complete. Each setter stores a new value and
 * raises the interface-configuration-changed event only when the value differs or the caller
 * forces it. The mode handler refreshes the cached editor flag, and the research handlers raise
 * the same event. The nested serializable class snapshots the raw flags and writes them back in
 * Load, raising the event once afterwards.
 */
using Game.Controller;
using Game.Context;
using UnityEngine;

namespace Game.Hud
{
    public class InterfaceController : AbstractController, IInterfaceController
    {
        /// <summary>
        /// Raw preference, returned unchanged in every mode; it is true until a setter or Load
        /// changes it.
        /// </summary>
        public bool ColoredStationSigns => coloredStationSigns;

        private bool coloredStationSigns = true;
        private bool overviewPanelShown;

        /// <summary>
        /// False whenever construction mode is on. Otherwise the editor always shows the panel and
        /// normal play follows the stored preference; the expression reduces to inEditor ||
        /// overviewPanelShown.
        /// </summary>
        public bool OverviewPanelShown =>
            !Deps.ConstructionController.InConstructionMode &&
            (inEditor || !inEditor && overviewPanelShown);

        /// <summary>
        /// Raw alert preferences as the player set them; the public properties below combine them
        /// with mode and research, and only these raw values are saved.
        /// </summary>
        private bool brakingTrainAlerts = true;
        private bool stoppedTrainAlerts = true;
        private bool arrivingTrainAlerts = true;
        private bool stoppedByUserTrainAlerts = true;
        private bool incomingTrainAlerts = true;

        private bool manualSignalRoutePreview = true;

        private bool signallingSafety = true;

        private bool gameIconsStacking;


        /// <summary>
        /// Reads false in the editor and until TrainAlerts is researched, whatever the stored
        /// preference; the other four alert properties follow the same pattern. E.g. preference
        /// true and not researched gives false; once researched it gives true.
        /// </summary>
        public bool BrakingTrainAlerts =>
            !inEditor &&
            Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) &&
            brakingTrainAlerts;

        public bool StoppedTrainAlerts =>
            !inEditor &&
            Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) && stoppedTrainAlerts;

        public bool ArrivingTrainAlerts =>
            !inEditor &&
            Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) && arrivingTrainAlerts;

        public bool StoppedByUserTrainAlerts =>
            !inEditor &&
            Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) &&
            stoppedByUserTrainAlerts;


        public bool IncomingTrainAlerts =>
            !inEditor &&
            Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) && incomingTrainAlerts;


        /// <summary>
        /// Gated by its own research item rather than by TrainAlerts.
        /// </summary>
        public bool ManualSignalRoutePreview =>
            !inEditor && Deps.ResearchController.HasResearched(ResearchController.Research.ManualSignalRoutePreview) &&
            manualSignalRoutePreview;


        public bool SignallingSafety =>
            !inEditor && Deps.ResearchController.HasResearched(ResearchController.Research.SignallingSafety) &&
            signallingSafety;

        /// <summary>
        /// Only the editor check applies here; no research is needed.
        /// </summary>
        public bool GameIconsStacking =>
            !inEditor && gameIconsStacking;

        /// <summary>
        /// Cached from Deps.CurrentMode by OnGameModeChanged; every gated property reads this
        /// cache, so it is only as current as Awake or the last GameModeChanged event.
        /// </summary>
        private bool inEditor;

        protected override void Awake()
        {
            base.Awake();
            // Initialises inEditor from the current mode; the event subscription only reports
            // later changes.
            OnGameModeChanged();
        }

        private void OnEnable()
        {
            // Subscriptions are paired with the removals in OnDisable, so a disabled controller
            // receives no events and re-enabling does not subscribe twice.
            Deps.EventManager.ResearchCompleted += ResearchCompleted;
            Deps.EventManager.StartingResearchStateChanged += StartingResearchStateChanged;
            Deps.EventManager.GameModeChanged += OnGameModeChanged;
        }

        private void OnDisable()
        {
            Deps.EventManager.ResearchCompleted -= ResearchCompleted;
            Deps.EventManager.StartingResearchStateChanged -= StartingResearchStateChanged;
            Deps.EventManager.GameModeChanged -= OnGameModeChanged;
        }

        private void OnGameModeChanged()
        {
            inEditor = Deps.CurrentMode == GameMode.Editor;
        }

        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            // Only these three research items feed the gated properties, so only their completion
            // announces a configuration change; other research is ignored.
            switch (researchItem.Research)
            {
                case ResearchController.Research.TrainAlerts:
                case ResearchController.Research.SignallingSafety:
                case ResearchController.Research.ManualSignalRoutePreview:
                    Deps.EventManager.TriggerInterfaceConfigurationChanged();
                    break;
            }
        }

        private void StartingResearchStateChanged()
        {
            // Raised for every change of the starting research state, without checking which items
            // it touched.
            Deps.EventManager.TriggerInterfaceConfigurationChanged();
        }

        /// <summary>
        /// Stores the preference and raises the configuration-changed event only when the value
        /// differs; forceUpdate raises it even when unchanged. E.g. current true, called with
        /// (true): nothing happens; with (true, true): the event fires. The setters below follow
        /// the same pattern.
        /// </summary>
        public void SetColoredStationSignsPreference(bool enabled, bool forceUpdate = false)
        {
            if (enabled != coloredStationSigns || forceUpdate)
            {
                coloredStationSigns = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetOverviewPanelShownPreference(bool enabled, bool forceUpdate = false)
        {
            if (enabled != overviewPanelShown || forceUpdate)
            {
                overviewPanelShown = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetBrakingTrainAlertPreference(bool enabled, bool forceUpdate = false)
        {
            if (enabled != brakingTrainAlerts || forceUpdate)
            {
                brakingTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetStoppedTrainAlertPreference(bool enabled, bool forceUpdate = false)
        {
            if (enabled != stoppedTrainAlerts || forceUpdate)
            {
                stoppedTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        /// <summary>
        /// Writes arrivingTrainAlerts, the flag behind ArrivingTrainAlerts.
        /// </summary>
        public void SetArrivedTrainAlertPreference(bool enabled, bool forceUpdate = false)
        {
            if (enabled != arrivingTrainAlerts || forceUpdate)
            {
                arrivingTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetStoppedByUserTrainAlertPreference(bool enabled, bool forceUpdate = false)
        {
            if (enabled != stoppedByUserTrainAlerts || forceUpdate)
            {
                stoppedByUserTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetIncomingTrainAlertPreference(bool enabled, bool forceUpdate = false)
        {
            if (enabled != incomingTrainAlerts || forceUpdate)
            {
                incomingTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetManualSignalRoutePreview(bool enabled, bool forceUpdate = false)
        {
            if (enabled != manualSignalRoutePreview || forceUpdate)
            {
                manualSignalRoutePreview = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetSignallingSafety(bool enabled, bool forceUpdate = false)
        {
            if (enabled != signallingSafety || forceUpdate)
            {
                signallingSafety = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        public void SetGameIconStacking(bool enabled, bool forceUpdate = false)
        {
            if (enabled != gameIconsStacking || forceUpdate)
            {
                gameIconsStacking = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        /// <summary>
        /// Serializable snapshot of the raw preference flags, not the mode- and research-gated
        /// property values, so restoring it brings back the player's choices whatever the editor
        /// mode or research state.
        /// </summary>
        [System.Serializable]
        public class SavedInterfaceController
        {
            private readonly bool coloredStationSigns;
            private readonly bool overviewPanelShown;
            private readonly bool brakingTrainAlerts;
            private readonly bool stoppedTrainAlerts;
            private readonly bool arrivingTrainAlerts;
            private readonly bool stoppedByUserTrainAlerts;
            private readonly bool incomingTrainAlerts;
            private readonly bool manualSignalRoutePreview;
            /// <summary>
            /// Read only as a fallback in Load; no constructor assigns it.
            /// </summary>
            private readonly bool manualSignalSecurity;
            /// <summary>
            /// Nullable; the public constructor always stores a value, so null only occurs in
            /// instances not built through it.
            /// </summary>
            private readonly bool? signallingSafety;
            private readonly bool gameIconsStacking;

            /// <summary>
            /// Leaves every field at its default value.
            /// </summary>
            private SavedInterfaceController()
            {
            }

            public SavedInterfaceController(InterfaceController interfaceController)
            {
                coloredStationSigns = interfaceController.coloredStationSigns;
                overviewPanelShown = interfaceController.overviewPanelShown;
                brakingTrainAlerts = interfaceController.brakingTrainAlerts;
                stoppedTrainAlerts = interfaceController.stoppedTrainAlerts;
                arrivingTrainAlerts = interfaceController.arrivingTrainAlerts;
                stoppedByUserTrainAlerts = interfaceController.stoppedByUserTrainAlerts;
                incomingTrainAlerts = interfaceController.incomingTrainAlerts;
                manualSignalRoutePreview = interfaceController.manualSignalRoutePreview;
                signallingSafety = interfaceController.signallingSafety;
                gameIconsStacking = interfaceController.gameIconsStacking;
            }

            public void Load(InterfaceController interfaceController)
            {
                // Writes the private fields directly, bypassing the setters, so restoring the
                // flags raises one event at the end rather than one per changed flag.
                interfaceController.coloredStationSigns = coloredStationSigns;
                interfaceController.overviewPanelShown = overviewPanelShown;
                interfaceController.brakingTrainAlerts = brakingTrainAlerts;
                interfaceController.stoppedTrainAlerts = stoppedTrainAlerts;
                interfaceController.arrivingTrainAlerts = arrivingTrainAlerts;
                interfaceController.stoppedByUserTrainAlerts = stoppedByUserTrainAlerts;
                interfaceController.incomingTrainAlerts = incomingTrainAlerts;
                interfaceController.manualSignalRoutePreview = manualSignalRoutePreview;
                // When the stored signallingSafety is null, manualSignalSecurity supplies the
                // value.
                interfaceController.signallingSafety = signallingSafety ?? manualSignalSecurity;
                interfaceController.gameIconsStacking = gameIconsStacking;

                // Single notification after all fields are in place, so listeners never see a
                // half-restored set.
                Ctx.Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }
    }
}

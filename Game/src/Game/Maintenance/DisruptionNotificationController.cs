/*
 * Turns maintenance events from the event manager into HUD notifications with a sound sting.
 * Handlers are registered in OnEnable and removed in OnDisable, and OnEnable also hands the
 * serialized sting event to DisruptionSting. A node malfunction raises a timed notification,
 * unless the disruption system already reports an active incident on that node. A train breakdown
 * raises a panel with no auto-close; it is tracked per train and removed when the train recovers
 * or is disposed. Clearing the board only forgets the tracked panels and leaves them on screen.
 */
using System.Collections.Generic;
using Game.Controller;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Hud.InGame.PanelControllers;
using Game.Railroad;
using Game.Train;
using Utils;
using UnityEngine;

namespace Game.Maintenance
{
    /// <summary>
    /// Bridges EventManager maintenance events to InfoPanel notifications.
    /// Listens for player-relevant disruption events and surfaces them to the HUD.
    /// </summary>
    public class DisruptionNotificationController : AbstractController
    {
        [SerializeField]
        [Tooltip("Sting played when a new disruption arrives (3 quick pings). Leave empty to disable.")]
        private FMODUnity.EventReference DisruptionStingSound;

        /// <summary>
        /// Used only for node malfunction notifications. Breakdown panels always pass -1, which per
        /// the tooltip means manual dismissal.
        /// </summary>
        [SerializeField]
        [Tooltip("Seconds before the notification auto-dismisses. Set to 0 or negative to require manual dismiss.")]
        private float AutoDismissTime = 15f;

        // Breakdown panels are long-lived (the player needs to act) and are tracking a
        // specific train, so each one is held here and dismissed when that train
        // recovers or is disposed. Timed disruption panels own their own lifetime.
        private readonly Dictionary<Train.Train, InfoPanelModel> breakdownPanels = new Dictionary<Train.Train, InfoPanelModel>();

        protected virtual void OnEnable()
        {
            DisruptionSting.StingEvent = DisruptionStingSound;
            Deps.EventManager.NodeMalfunctioned += OnNodeMalfunctioned;
            Deps.EventManager.TrainBrokeDown += OnTrainBrokeDown;
            Deps.EventManager.TrainRecovered += OnTrainRecovered;
            // TrainDisposed goes through the generic StartListening channel, whose handler
            // receives an object array. It is removed by the matching StopListening call in
            // OnDisable.
            Deps.EventManager.StartListening(Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Deps.EventManager.BoardCleared += OnBoardCleared;
        }

        protected virtual void OnDisable()
        {
            Deps.EventManager.NodeMalfunctioned -= OnNodeMalfunctioned;
            Deps.EventManager.TrainBrokeDown -= OnTrainBrokeDown;
            Deps.EventManager.TrainRecovered -= OnTrainRecovered;
            Deps.EventManager.StopListening(Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Deps.EventManager.BoardCleared -= OnBoardCleared;
        }

        private void OnNodeMalfunctioned(Node node)
        {
            // Skips the notice when the malfunction belongs to an incident that
            // DisruptionsController already tracks. If the disruption system is some other type,
            // no check is made and the notice is shown.
            if (Deps.DisruptionSystem is DisruptionsController disruptions && disruptions.IsNodeUnderActiveIncident(node))
                return;
            var uiTable = (string)Deps.LocalizationController.UiTableReference;
            var titleRaw = new CachedLocalizedString(uiTable, TitleKey(node.GetDisruptionTypeForNode()));
            string title = titleRaw.GetLocalizedString();

            string nodeName = NodeDisplayName(node);
            // Without a display name, the body just repeats the title. Otherwise the "at" template
            // receives the title and the name as its two format arguments.
            string body = string.IsNullOrEmpty(nodeName)
                ? title
                : new CachedLocalizedString(uiTable, "disruption_notification_at")
                    .GetLocalizedString(title, nodeName);

            // Focus bounds come from the board node when one exists; null leaves the notification
            // without a camera target.
            Bounds? cameraTarget = node.BoardNode != null ? node.BoardNode.GetBounds() : (Bounds?)null;
            DisruptionSting.Play();
            Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(title, body, focusLocation: cameraTarget, autoCloseTime: AutoDismissTime, panelLocation: InfoPanelModel.PanelLocation.Preferred);
        }

        private void OnTrainBrokeDown(Train.Train train)
        {
            if (train == null)
                return;
            var uiTable = (string)Deps.LocalizationController.UiTableReference;
            var titleRaw = new CachedLocalizedString(uiTable, TitleKey(DisruptionType.TrainBreakdown));
            string title = titleRaw.GetLocalizedString();

            string trainName = TrainDisplayName(train);
            string body = string.IsNullOrEmpty(trainName)
                ? title
                : new CachedLocalizedString(uiTable, "disruption_notification_at")
                    .GetLocalizedString(title, trainName);

            Bounds? cameraTarget = train.BoardTrain != null ? train.BoardTrain.GetBounds() : (Bounds?)null;
            // An autoCloseTime of -1 keeps the panel open until it is removed.
            var data = new InfoPanelsController.NotificationData(title, body, focusLocation: cameraTarget, autoCloseTime: -1f);
            var panel = new NotificationInfoPanelModel(InfoPanelModel.PanelLocation.Preferred, data);
            // Any earlier panel for the same train is removed first, so a repeated breakdown
            // replaces the old panel instead of leaving it on screen untracked.
            DismissBreakdownPanel(train);
            breakdownPanels[train] = panel;
            DisruptionSting.Play();
            Deps.UI.InfoPanelsController.ShowInfoPanel(panel);
        }

        private void OnTrainRecovered(Train.Train train)
        {
            DismissBreakdownPanel(train);
        }

        private void OnTrainDisposed(object[] args)
        {
            // The disposed train arrives as the first element of the payload. An empty array, or a
            // first element of another type, is ignored.
            if (args.Length > 0 && args[0] is Train.Train train)
                DismissBreakdownPanel(train);
        }

        private void OnBoardCleared()
        {
            // Only drops the tracking entries; panels still on screen are not removed here.
            breakdownPanels.Clear();
        }

        private void DismissBreakdownPanel(Train.Train train)
        {
            // A null train, or a train with no tracked panel, returns without effect. Recovery and
            // disposal events for trains that never broke down therefore do nothing.
            if (train == null || !breakdownPanels.TryGetValue(train, out var panel))
                return;
            // The entry is removed before the panel is checked, so a panel already destroyed
            // elsewhere still stops being tracked.
            breakdownPanels.Remove(train);
            if (panel == null || panel.Destroyed)
                return;
            Deps.UI.InfoPanelsController.RemoveInfoPanel(panel);
        }

        private static string NodeDisplayName(Node node)
        {
            // Uses the friendly name, and falls back to the internal name when the friendly name
            // is null or empty.
            string friendly = node.FriendlyName;
            if (!string.IsNullOrEmpty(friendly))
                return friendly;
            return node.Name;
        }

        private static string TrainDisplayName(Train.Train train)
        {
            return train.ReportingNumber;
        }

        /// <summary>
        /// Maps a disruption type to its UI table title key; any type not listed uses the generic
        /// title.
        /// </summary>
        public static string TitleKey(DisruptionType type)
        {
            switch (type)
            {
                case DisruptionType.TrackDefect: return "disruption_title_track_defect";
                case DisruptionType.SwitchMalfunction: return "disruption_title_switch_malfunction";
                case DisruptionType.SignalMalfunction: return "disruption_title_signal_malfunction";
                case DisruptionType.SensorMalfunction: return "disruption_title_sensor_malfunction";
                case DisruptionType.AutoBlockMalfunction: return "disruption_title_autoblock_malfunction";
                case DisruptionType.TrainBreakdown: return "disruption_title_train_breakdown";
                case DisruptionType.LateBorderArrival: return "disruption_title_late_border_arrival";
                default: return "disruption_title_generic";
            }
        }
    }
}

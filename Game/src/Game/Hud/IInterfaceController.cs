namespace Game.Hud
{
    /// <summary>
    /// Stores the interface preferences; each getter matches its setter.
    /// </summary>
    public interface IInterfaceController
    {
        /// <summary>
        /// Current value; change it only through SetColoredStationSignsPreference.
        /// </summary>
        bool ColoredStationSigns { get ; }

        /// Enables (true) or disables (false) colored station signs
        void SetColoredStationSignsPreference(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether the overview panel opens after load.
        /// </summary>
        bool OverviewPanelShown { get; }

        /// Enables (true) or disables (false) showing the overview panel after the game is loaded
        void SetOverviewPanelShownPreference(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether alerts are shown for braking trains.
        /// </summary>
        bool BrakingTrainAlerts { get; }

        /// Enables (true) or disables (false) braking train alerts
        void SetBrakingTrainAlertPreference(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether alerts are shown for trains held at a mandatory stop.
        /// </summary>
        bool StoppedTrainAlerts { get; }

        /// Enables (true) or disables (false) stopped train alerts for trains stopped due to contract's mandatory stop
        void SetStoppedTrainAlertPreference(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether alerts are shown for trains arriving at their destination.
        /// </summary>
        bool ArrivingTrainAlerts { get; }

        /// Enables (true) or disables (false) stopped train alerts for trains arriving at their destination
        void SetArrivedTrainAlertPreference(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether alerts are shown for trains the player stopped.
        /// </summary>
        bool StoppedByUserTrainAlerts { get; }

        /// Enables (true) or disables (false) stopped by user train alerts
        void SetStoppedByUserTrainAlertPreference(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether alerts are shown for incoming trains.
        /// </summary>
        bool IncomingTrainAlerts { get; }

        /// Enables (true) or disables (false) incoming train alerts
        void SetIncomingTrainAlertPreference(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether a route preview is shown for manual signals.
        /// </summary>
        bool ManualSignalRoutePreview { get; }

        /// Enables (true) or disables (false) manual signal route preview
        void SetManualSignalRoutePreview(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether the signalling safety checks are enabled.
        /// </summary>
        bool SignallingSafety { get; }

        /// Enables (true) or disables (false) signalling safety
        void SetSignallingSafety(bool enabled, bool forceUpdate = false);

        /// <summary>
        /// Whether game icons stack instead of overlapping.
        /// </summary>
        bool GameIconsStacking { get; }

        /// Enables (true) or disables (false) game icons stacking
        void SetGameIconStacking(bool enabled, bool forceUpdate = false);
    }
}

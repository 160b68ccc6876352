using System;
using Game.Configuration;
using Game.Context;
using Game.Hud;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel;
using Game.Level;
using Game.Maintenance;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using Utils;

namespace Game.Delays {
    /// <summary>
    /// Late-border-arrival randomizer. Rolls whether a border train that has no entry
    /// delay yet enters late by a sampled delay, applies that delay and notifies the player.
    /// </summary>
    public static class LateBorderArrivalSystem {
        /// <summary>
        /// Rolls for a late arrival. Returns the sampled delay (seconds, > 0) if the
        /// train is late, else 0. Seeds from the train uuid for per-train determinism.
        /// </summary>
        public static float RollForLateArrival(Train.Train train, DelaysBalanceProfile balance) {
            // Each guard returns 0, which callers read as "not late", so a missing profile,
            // ineligible mode, non-border train or already-delayed train is never delayed.
            if (balance == null) return 0f;
            if (!IsDelayEligibleMode()) return 0f;
            if (!IsBorderTrain(train)) return 0f;
            // A train that already has an entry delay is skipped, so a delay is never stacked or
            // rolled twice.
            if (train.EntryDelay > TimeSpan.Zero) return 0f;

            float probability = GetEffectiveProbability(balance);
            if (probability <= 0f) return 0f;

            // Seeding from the uuid gives the same roll and the same sampled delay for a given
            // train every time this runs.
            var random = new Random(RandomUtils.StableHash(train.Uuid));
            // NextDouble is in [0, 1), so a probability of 0.04 makes the train late when the draw
            // is below 0.04; a probability of 1 or more always makes it late.
            if (random.NextDouble() >= probability) return 0f;

            // The same generator is passed on, so the delay sample continues the sequence the roll
            // used.
            return balance.SampleLateArrivalDelaySeconds(random);
        }

        /// <summary>
        /// Per-train late-arrival probability: the balance profile's base probability
        /// multiplied by the level's disruption frequency multiplier. Zero when
        /// disruptions are off.
        /// </summary>
        private static float GetEffectiveProbability(DelaysBalanceProfile balance) {
            DisruptionFrequency frequency = GetDisruptionFrequency();
            // Off returns early, so the multiplier lookup is skipped and the probability is
            // exactly zero.
            if (MaintenanceBalanceProfile.IsDisruptionsOff(frequency)) return 0f;

            // Without a maintenance profile the base probability is used unscaled.
            float multiplier = 1f;
            MaintenanceBalanceProfile profile = Ctx.Deps.MaintenanceBalanceProfile;
            if (profile != null) multiplier = profile.GetDisruptionRateMultiplier(frequency);
            // Example: a base of 0.04 with a multiplier of 2.0 gives 0.08 per train.
            return balance.LateArrivalBaseProbPerTrain * multiplier;
        }

        /// <summary>
        /// The level's Disruption Frequency, read from the current level's start settings
        /// (<see cref="IMapSettings.DisruptionFrequency"/>). Falls back to Off when no
        /// level settings are available.
        /// </summary>
        private static DisruptionFrequency GetDisruptionFrequency() {
            IMapSettings settings = Ctx.Deps.LevelController?.StartSettings;
            if (settings == null) {
                return DisruptionFrequency.Off;
            }

            // Disabling the Expect Delays toggle or the Late Arrivals incident turns incidents off.
            if (!settings.ExpectDelaysEnabled) return DisruptionFrequency.Off;
            // A level with the late-arrivals flag cleared in its incident mask gets Off even when
            // its frequency setting is higher.
            if ((settings.EnabledIncidents & RandomIncidentTypes.LateArrivals) == 0) return DisruptionFrequency.Off;

            return settings.DisruptionFrequency;
        }

        /// <summary>
        /// Applies the sampled delay by setting the train's EntryDelay and Delay.
        /// </summary>
        public static void ApplyDelay(Train.Train train, float delaySeconds) {
            train.EntryDelay = TimeSpan.FromSeconds(delaySeconds);
            // Delay starts equal to the entry delay; both are set from one sample.
            train.Delay = train.EntryDelay;
        }

        /// <summary>
        /// Notification toast with the localized late-arrival message; clicking it
        /// shows the train's bottom bar.
        /// </summary>
        public static void NotifyPlayer(Train.Train train, float delaySeconds) {
            // The body shows whole minutes, so the seconds are converted through the shared delay
            // display to match other delay readouts.
            int minutes = Hud.TrainDelayDisplay.Minutes(TimeSpan.FromSeconds(delaySeconds));
            string ui = Ctx.Deps.LocalizationController.UiTableReference;

            string title = new CachedLocalizedString(ui, "late_arrival_notification_title")
                .GetLocalizedString();
            string body = new CachedLocalizedString(ui, "late_arrival_notification_body")
                .GetLocalizedString(train.ReportingNumber, minutes);

            // Click the notification to show the train's bottom bar.
            Action onClick = () => {
                // The closure runs later when the toast is clicked, so the schedule is checked
                // again at that time.
                if (train.FirstScheduled == null) return;
                Ctx.Deps.UI.BottomBarController.ShowBottomBar(
                    new TrainBottomBarPlaceable(train)
                );
            };

            Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(
                title,
                body,
                onClickCallback: onClick,
                focusLocation: null,
                autoCloseTime: 10f,
                panelLocation: InfoPanelModel.PanelLocation.Preferred
            );
        }

        /// <summary>
        /// Delay pressure only applies to levels using the Default or Economy scoring model.
        /// </summary>
        public static bool IsDelayEligibleMode() {
            Level.Level level = Ctx.Deps.LevelController?.CurrentLevel;
            // With no current level, delays are never applied.
            if (level == null) return false;

            ScoringModel scoring = level.LevelDefinition.ScoringModel;
            return scoring == ScoringModel.Score || scoring == ScoringModel.Economy;
        }

        /// <summary>True when the train starts at a border station.</summary>
        public static bool IsBorderTrain(Train.Train train) {
            StationVisit first = train.FirstScheduled;
            if (first == null) return false;
            // A first visit without a station counts as not a border train.
            if (first.Station == null) return false;
            return first.Station.BorderStation;
        }
    }
}

using System;
using Game.Board;
using Game.Context;
using Game.Level;
using Game.Score;
using Game.Train;
using UnityEngine;

namespace Game.Hud
{
    /// Central place for how a train's delay is shown in the UI — color and formatting —
    /// so that every indicator stays consistent and the rules live only here.
    public static class TrainDelayDisplay
    {
        private static Utils.CachedLocalizedString lsDurationMm;
        private static Utils.CachedLocalizedString lsDurationHhMm;
        private static Utils.CachedLocalizedString lsDuration24Plus;

        /// <summary>
        /// Truncates toward zero and clamps at zero, e.g. 2m59s gives 2 and a negative delay gives
        /// 0.
        /// </summary>
        public static int Minutes(TimeSpan delay) => Math.Max(0, (int)delay.TotalMinutes);

        public static (int Hours, int Minutes) HoursAndMinutes(TimeSpan delay)
        {
            int totalMinutes = Minutes(delay);
            // For example, 135 minutes gives (2, 15).
            return (totalMinutes / 60, totalMinutes % 60);
        }

        /// Plain duration text using the shared locale keys ("duration_mm" etc.).
        public static string Text(TimeSpan delay, bool withPlusSign = false)
        {
            var (hours, minutes) = HoursAndMinutes(delay);
            string tableName = Ctx.Deps.LocalizationController.UiTableReference;
            string text;
            // At 24 hours or more a fixed "24+" text is shown instead of the hours and minutes.
            if (hours >= 24)
            {
                // Each localized string is created once, on first use, and kept for later calls.
                lsDuration24Plus ??= new Utils.CachedLocalizedString(tableName, "duration_24plus");
                text = lsDuration24Plus.GetLocalizedString();
            }
            else if (hours > 0)
            {
                lsDurationHhMm ??= new Utils.CachedLocalizedString(tableName, "duration_hhmm");
                text = lsDurationHhMm.GetLocalizedString(hours, minutes);
            }
            else
            {
                lsDurationMm ??= new Utils.CachedLocalizedString(tableName, "duration_mm");
                text = lsDurationMm.GetLocalizedString(minutes);
            }
            return withPlusSign ? "+" + text : text;
        }

        /// Indicator color for the train's current delay.
        public static Color Color(Train.Train train) => Color(train, train.Delay);

        /// Indicator color for an explicit delay (contract-recorded delays while the train is still in).
        public static Color Color(Train.Train train, TimeSpan delay)
        {
            Colors colors = Ctx.Deps.Colors;
            // Delays under one whole minute count as on time.
            if (Minutes(delay) <= 0)
                return colors.ContentPositiveColor;

            // The critical colour is used only in Economy levels, and only when the on-time bonus
            // for this delay is lost. Every other late train gets the error colour.
            bool onTimeBonusLost = Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy
                && !CryptoCurrencyWallet.IsOnTimeBonusKept(train, delay);
            return onTimeBonusLost ? colors.ContentCriticalColor : colors.ContentErrorColor;
        }

        /// Rush Hour hides all delay indicators.
        public static bool Visible() =>
            Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour;
    }
}

using System;
using System.Collections.Generic;
using Utils;

namespace Game.Contract {
    public static class ContractRepeatPreview {
        /// <summary>
        /// Defense-in-depth cap on the number of repeats examined by
        /// <see cref="RepeatsInRange"/>, so pathological frequency / duration / period
        /// combinations stay bounded.
        /// </summary>
        private const int RepeatWalkCap = 1024;

        /// <summary>
        /// Returns the indices of a contract's first-leg repeats whose arrival
        /// (firstLegFirstArrival + k*period) falls at or before <paramref name="rangeTo"/>,
        /// starting from the first repeat that reaches <paramref name="rangeFrom"/> once the
        /// run duration is accounted for, and filtered by the optional time-of-day window.
        ///
        /// A pure function of its inputs with no Game.Context reads, so it stays testable.
        /// </summary>
        public static List<int> RepeatsInRange(TimeSpan firstLegFirstArrival,
                                               TimeSpan runDuration,
                                               TimeSpan period,
                                               int? maxCount,
                                               ContractWindow window,
                                               TimeSpan rangeFrom,
                                               TimeSpan rangeTo) {
            var result = new List<int>();
            // A zero or negative period would never advance, so it yields an empty list.
            if (period <= TimeSpan.Zero) {
                return result;
            }
            if (runDuration < TimeSpan.Zero) {
                // A negative run duration is treated as zero so it cannot push the start of the
                // range later.
                runDuration = TimeSpan.Zero;
            }

            // Repeat 0 is the first leg itself; repeats 1..maxCount-1 are duplicates.
            // No maxCount means unbounded. A maxCount below 2 admits no repeats.
            long maximumRepeatIndex = maxCount.HasValue ? (long)maxCount.Value - 1L : long.MaxValue;
            // Example: maxCount 1 gives a maximum index of 0, so the list is empty.
            if (maximumRepeatIndex < 1L) {
                return result;
            }

            long ticksPerPeriod = period.Ticks;
            // Smallest k>=1 that reaches rangeFrom.
            long deltaToRangeFromTicks = (rangeFrom - runDuration - firstLegFirstArrival).Ticks;
            // Ceiling division. Example: a delta of 25 min with a 10 min period gives k = 3.
            long firstCandidateRepeat = deltaToRangeFromTicks <= 0L
                ? 1L
                : (deltaToRangeFromTicks + ticksPerPeriod - 1L) / ticksPerPeriod;
            if (firstCandidateRepeat < 1L) {
                // Defensive: k=0 is the first leg itself and is never a repeat.
                firstCandidateRepeat = 1L;
            }

            // The cap bounds the iterations, including those skipped by the window, so at most
            // 1024 candidates are checked.
            for (int emissionBudgetRemaining = RepeatWalkCap;
                 emissionBudgetRemaining > 0 && firstCandidateRepeat <= maximumRepeatIndex;
                 emissionBudgetRemaining--, firstCandidateRepeat++) {
                // Multiplying ticks by a large k can overflow long; in practice the loop stops
                // early at the cap or at rangeTo.
                TimeSpan repeatArrival = firstLegFirstArrival + new TimeSpan(ticksPerPeriod * firstCandidateRepeat);
                if (repeatArrival > rangeTo) {
                    break;
                }
                // Skipped candidates still use up the budget.
                if (window != null && !TimeOfDayWindow.Contains(window.Start, window.End, repeatArrival)) {
                    continue;
                }
                // The cast to int is safe within the cap only when the first candidate index
                // itself fits in an int.
                result.Add((int)firstCandidateRepeat);
            }
            return result;
        }
    }
}

using System;
using Utils;

namespace Game.Contract {
    /// <summary>
    /// Pure scheduling math for a contract's repeat cadence and optional
    /// <see cref="ContractWindow"/>, kept free of game context so it can be unit-tested.
    ///
    /// Offsets are relative to the contract's first move; window membership is checked
    /// at <c>anchor + offset</c>.
    ///
    ///  • <see cref="NextOffsetAfter"/> — next repeat: lastOffset + period, stepped by
    ///    period until it lands inside the window. Returns <c>null</c> when no in-window
    ///    offset exists within <see cref="WindowWalkCap"/> steps.
    ///
    ///  • <see cref="FirstOffsetAtOrAfter"/> — like NextOffsetAfter, but advanced until
    ///    <c>anchor + offset</c> is at or after <c>earliestAbsolute</c>.
    ///
    ///  • <see cref="FirstEligibleAtOrAfter"/> — first time on the anchor's period grid
    ///    that is at or after <c>earliestAbsolute</c> and inside the window.
    /// </summary>
    public static class ContractWindowScheduling {
        /// <summary>
        /// Defense-in-depth cap on how many period steps the window walk may take
        /// before giving up.
        /// </summary>
        private const int WindowWalkCap = 4096;

        /// <summary>
        /// Bound on the outer catch-up loop in <see cref="FirstOffsetAtOrAfter"/>. Each
        /// step is itself bounded by <see cref="WindowWalkCap"/>.
        /// </summary>
        private const int CatchUpStepCap = 10000;

        /// <summary>
        /// Next repeat offset after <paramref name="lastScheduledOffset"/>. Without a window
        /// this is simply lastScheduledOffset + period; with a window the offset is stepped
        /// by period until <c>anchor + offset</c> lies inside it.
        /// </summary>
        public static TimeSpan? NextOffsetAfter(TimeSpan lastScheduledOffset,
                                                TimeSpan period,
                                                TimeSpan anchor,
                                                ContractWindow window) {
            TimeSpan candidateOffset = lastScheduledOffset + period;
            if (window == null) {
                // With no window there is no stepping; the result is always one period later.
                return candidateOffset;
            }
            // Without this guard a zero period would loop the full cap on the same instant.
            if (period <= TimeSpan.Zero) {
                // Stepping cannot move a non-positive period forward, so only the
                // candidate itself is checked.
                if (!TimeOfDayWindow.Contains(window.Start, window.End, anchor + candidateOffset)) {
                    return null;
                }
                return candidateOffset;
            }

            // Returns null after 4096 steps with no match, for example when the window never
            // overlaps this period grid.
            for (int probeIndex = 0; probeIndex < WindowWalkCap; probeIndex++) {
                if (TimeOfDayWindow.Contains(window.Start, window.End, anchor + candidateOffset)) {
                    return candidateOffset;
                }
                candidateOffset += period;
            }
            return null;
        }

        /// <summary>
        /// Next repeat offset whose absolute time (<c>anchor + offset</c>) is at or after
        /// <paramref name="earliestAbsolute"/> and, when a window is set, lies inside it.
        ///
        /// Without a window the offset is computed in closed form on the period grid.
        /// With a window, the result of <see cref="NextOffsetAfter"/> is advanced until it
        /// reaches <paramref name="earliestAbsolute"/>, bounded by
        /// <see cref="CatchUpStepCap"/>; if no further in-window offset exists, the last
        /// one found is returned.
        /// </summary>
        public static TimeSpan? FirstOffsetAtOrAfter(TimeSpan lastScheduledOffset,
                                                     TimeSpan period,
                                                     TimeSpan anchor,
                                                     ContractWindow window,
                                                     TimeSpan earliestAbsolute) {
            if (period <= TimeSpan.Zero) {
                return NextOffsetAfter(lastScheduledOffset, period, anchor, window);
            }
            if (window == null) {
                // At least one period past the last offset, and enough periods to
                // clear earliestAbsolute.
                TimeSpan rawLowerBound = earliestAbsolute - anchor - lastScheduledOffset;
                // At least one period is always added, so the result is strictly after
                // lastScheduledOffset.
                long periodsToClearBound = 1L;
                if (rawLowerBound.Ticks > period.Ticks) {
                    // Ceiling division. Example: a bound of 25 min with a 10 min period gives 3
                    // periods, that is +30 min.
                    periodsToClearBound = (rawLowerBound.Ticks + period.Ticks - 1L) / period.Ticks;
                }
                return lastScheduledOffset + new TimeSpan(period.Ticks * periodsToClearBound);
            }

            TimeSpan? naturalOffset = NextOffsetAfter(lastScheduledOffset, period, anchor, window);
            if (naturalOffset == null) {
                return null;
            }

            // Each pass calls NextOffsetAfter, which can take up to 4096 probes, so the worst case
            // is about 41 million checks.
            for (int catchUpStep = 0;
                 catchUpStep < CatchUpStepCap && anchor + naturalOffset.Value < earliestAbsolute;
                 catchUpStep++) {
                TimeSpan? nextOffset = NextOffsetAfter(naturalOffset.Value, period, anchor, window);
                if (nextOffset == null) {
                    // If the walk runs dry, the last in-window offset is returned even though it
                    // is before earliestAbsolute.
                    return naturalOffset;
                }
                naturalOffset = nextOffset;
            }

            // If the step cap is reached, the result can still be before earliestAbsolute.
            return naturalOffset;
        }

        /// <summary>
        /// First time on the grid <c>anchor + k * period</c> that is at or after
        /// <paramref name="earliestAbsolute"/> and lies inside <paramref name="window"/>.
        /// Returns <paramref name="anchor"/> when there is no window.
        ///
        /// Starts at the first grid point at or after earliestAbsolute and steps by period;
        /// returns null when no in-window point is found within <see cref="WindowWalkCap"/>
        /// steps.
        /// </summary>
        public static TimeSpan? FirstEligibleAtOrAfter(TimeSpan anchor, TimeSpan period,
                                                       ContractWindow window,
                                                       TimeSpan earliestAbsolute) {
            if (window == null) {
                // Without a window the anchor is returned even when it is before earliestAbsolute.
                return anchor;
            }
            if (period <= TimeSpan.Zero) {
                // Zero period only fires at the anchor itself, so both predicates must
                // hold at the anchor.
                if (anchor >= earliestAbsolute && TimeOfDayWindow.Contains(window.Start, window.End, anchor)) {
                    return anchor;
                }
                return null;
            }
            // C# % keeps the dividend's sign; the second modulo brings it into [0, period).
            long periodTicks = period.Ticks;
            // Example: anchor 0, period 10, earliest -3 gives -3 % 10 = -3, then (-3 + 10) % 10 =
            // 7.
            long earliestModulusDifference = ((earliestAbsolute.Ticks - anchor.Ticks) % periodTicks + periodTicks) % periodTicks;
            // Continuing that example: -3 + (10 - 7) = 0, the next grid point at or after -3.
            long aligned = earliestModulusDifference == 0
                ? earliestAbsolute.Ticks
                : earliestAbsolute.Ticks + (periodTicks - earliestModulusDifference);
            TimeSpan absoluteCursor = new(aligned);
            // Null after 4096 steps when no grid point falls inside the window.
            for (int probeCount = 0; probeCount < WindowWalkCap; probeCount++) {
                if (TimeOfDayWindow.Contains(window.Start, window.End, absoluteCursor)) {
                    return absoluteCursor;
                }
                absoluteCursor += period;
            }
            return null;
        }
    }
}

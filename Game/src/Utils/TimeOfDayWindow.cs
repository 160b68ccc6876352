/*
 * TimeOfDay folds any absolute offset into a single day, and Contains uses it to test a time
 * against a possibly wrapping window. NextOpeningAtOrAfter finds the next occurrence of the
 * window's start. DeferPreservingOffset combines these to move a time that lies outside the window
 * into the next opening. ClampIntoWindow pulls back a time that an adjustment pushed out of the
 * window when its original lay inside.
 */
namespace Utils
{
    using System;

    /// <summary>
    /// Pure maths for a recurring daily time-of-day opening window. All time
    /// values are offsets from day 0 (<see cref="TimeSpan"/>), never calendar
    /// dates, and the window is modelled in whole-day terms: <c>[start, end)</c>
    /// repeats every 24h, and <c>start == end</c> is treated as always-open (the
    /// "default 00:00-00:00" case). No game state is read or written here.
    /// </summary>
    public static class TimeOfDayWindow
    {
        /// <summary>
        /// Reduces an absolute clock value onto the current day: returns only
        /// its time part (<c>[0, 24h)</c>) by taking the value modulo 24h, so
        /// 24h18min is 18min. Negative values are wrapped into the same range.
        /// </summary>
        /// <param name="absolute">An absolute clock offset from day 0 (may exceed 24h or go negative).</param>
        /// <returns>The time part of <paramref name="absolute"/> on day 0 (<c>[0, 24h)</c>).</returns>
        public static TimeSpan TimeOfDay(TimeSpan absolute)
        {
            // C# % keeps the dividend's sign, so -1h stays -1h here and the wrap below turns it
            // into 23h.
            long ticks = absolute.Ticks % TimeSpan.TicksPerDay;
            if (ticks < 0)
            {
                ticks += TimeSpan.TicksPerDay;
            }
            return new TimeSpan(ticks);
        }

        /// <summary>
        /// Whether <paramref name="absolute"/> falls inside the daily window
        /// <c>[start, end)</c>. A wrapping window (<c>start &gt; end</c>) covers
        /// both the tail of the day from <c>start</c> and the head of the day up
        /// to <c>end</c>. <c>start == end</c> always returns false (a zero-length
        /// window), so callers must treat that case as open-all separately.
        /// </summary>
        public static bool Contains(TimeSpan start, TimeSpan end, TimeSpan absolute)
        {
            if (start == end)
            {
                return false;
            }

            TimeSpan timeOfDay = TimeOfDay(absolute);
            // Non-wrapping case, for example 09:00-17:00: 09:00 is inside, while 17:00 is outside
            // because end is exclusive.
            if (start < end)
            {
                return timeOfDay >= start && timeOfDay < end;
            }

            // Wrapping window: open after start (late) or before end (early).
            return timeOfDay >= start || timeOfDay < end;
        }

        /// <summary>
        /// Earliest occurrence of the next window opening that is at or after
        /// <paramref name="absolute"/>. If <paramref name="absolute"/> falls at
        /// or before today's opening, that is today's opening; once today's
        /// opening has passed, it is tomorrow's opening. All times are absolute
        /// offsets from day 0; the opening is today's day (in
        /// <paramref name="absolute"/>'s day index) plus
        /// <paramref name="start"/>, with the day index bumped one day
        /// if that is not yet <c>&gt;= absolute</c>.
        /// </summary>
        public static TimeSpan NextOpeningAtOrAfter(TimeSpan start, TimeSpan end, TimeSpan absolute)
        {
            // absolute.Days is the whole-day part. For start 09:00 and absolute 1d 10:00 the
            // candidate 1d 09:00 is earlier, so the result becomes 2d 09:00; for absolute 1d 08:00
            // it stays 1d 09:00.
            TimeSpan candidate = TimeSpan.FromDays(absolute.Days) + start;
            if (candidate < absolute)
            {
                candidate += TimeSpan.FromDays(1);
            }
            return candidate;
        }

        /// <summary>
        /// Defer <paramref name="absolute"/> to the window opening while
        /// preserving how far past the closing boundary it was, scaled to the
        /// window's open length when the window is shorter than the closed part
        /// of the day. A time inside <c>[start, end)</c>, or any time when
        /// <c>start == end</c>, is returned unchanged.
        /// </summary>
        public static TimeSpan DeferPreservingOffset(TimeSpan start, TimeSpan end, TimeSpan absolute)
        {
            if (start == end)
            {
                // No window (or zero-length): nothing to defer past.
                return absolute;
            }

            if (Contains(start, end, absolute))
            {
                return absolute;
            }

            // Open length L = (end - start) mod 24h.
            TimeSpan openLength = end - start;
            // A wrapping window gives a negative difference, for example 22:00-06:00 gives -16h,
            // and adding a day makes the open length 8h.
            if (openLength <= TimeSpan.Zero)
            {
                openLength += TimeSpan.FromDays(1);
            }

            // Closed length K = 24h - L.
            TimeSpan closedLength = TimeSpan.FromDays(1) - openLength;

            // Preserved offset past the closing `end` boundary, measured in
            // [0, 24h).
            TimeSpan offset = TimeOfDay(absolute) - end;
            // A time outside the window lies in [end, start), so offset < closedLength and the
            // scaled offset stays below openLength, which keeps the result inside the window.
            // Example for 09:00-17:00 at 0d 20:00: open is 8h, closed is 16h, offset is 3h, scaled
            // to 3h×8/16 = 1.5h, so the result is 1d 09:00 + 1.5h = 1d 10:30.
            if (offset < TimeSpan.Zero)
            {
                offset += TimeSpan.FromDays(1);
            }

            // Scale that offset by the open/closed ratio when the open length is
            // shorter than the closed length; otherwise copy it 1:1. Decimal
            // arithmetic keeps the tick product from overflowing.
            TimeSpan scaled = closedLength <= openLength
                ? offset
                : new TimeSpan((long)((decimal)offset.Ticks * openLength.Ticks / closedLength.Ticks));

            // Land on the next opening at/after `absolute`, advanced by the
            // scaled offset.
            return NextOpeningAtOrAfter(start, end, absolute) + scaled;
        }

        /// <summary>
        /// Moves <paramref name="absolute"/> to a boundary of the window when
        /// <paramref name="original"/> was inside the window but
        /// <paramref name="absolute"/> is not. The boundary is chosen by
        /// <paramref name="direction"/>.
        /// </summary>
        /// <param name="start">Window open time-of-day offset from day 0.</param>
        /// <param name="end">Window close time-of-day offset from day 0.</param>
        /// <param name="original">The original time; clamping only happens when it lies inside the window.</param>
        /// <param name="absolute">The time to clamp.</param>
        /// <param name="direction">&gt;= 0 snaps to one minute before <c>end</c>, at or before <paramref name="absolute"/>; &lt; 0 snaps to <see cref="NextOpeningAtOrAfter"/>(start, end, absolute).</param>
        /// <returns><paramref name="absolute"/> unchanged if the window is open-all, if the original is outside the window, or if <paramref name="absolute"/> is already inside; otherwise the chosen boundary.</returns>
        public static TimeSpan ClampIntoWindow(TimeSpan start, TimeSpan end, TimeSpan original, TimeSpan absolute, int direction)
        {
            if (start == end)
            {
                return absolute;
            }

            // Only clamp when the original was inside the window.
            if (!Contains(start, end, original))
            {
                return absolute;
            }

            // Only clamp when the adjusted time is outside the window.
            if (Contains(start, end, absolute))
            {
                return absolute;
            }

            // Any non-negative direction, including 0, snaps backward to the closing side of the
            // window.
            if (direction >= 0)
            {
                // Snap to one minute before end, so the result stays inside the
                // [start, end) window.
                TimeSpan endMinusStep = end - TimeSpan.FromMinutes(1);
                // An end of 00:00 gives -1min, which wraps to 23:59.
                if (endMinusStep < TimeSpan.Zero)
                {
                    endMinusStep = endMinusStep + TimeSpan.FromDays(1);
                }

                // Example for 09:00-17:00 with direction 1: absolute 1d 18:00 gives 1d 16:59,
                // which is already at or before it. Absolute 2d 08:00 would give 2d 16:59, which
                // lies after it, so the previous day's 1d 16:59 is used.
                TimeSpan eod = TimeSpan.FromDays(absolute.Days) + endMinusStep;
                if (eod > absolute)
                {
                    // That point on this day lies after 'absolute': use the
                    // previous day's.
                    eod -= TimeSpan.FromDays(1);
                }

                return eod;
            }
            else
            {
                // Snap forward to the next opening at-or-after 'absolute'.
                return NextOpeningAtOrAfter(start, end, absolute);
            }
        }
    }
}

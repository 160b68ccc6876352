/*
 * Keeps a schedule timeline's rows labelled relative to the train's progress and a highlighted
 * visit. SetPlaceable stores the placeable and shows the timeline. Update then recomputes every
 * row's display state each frame through UpdateDestinationState. That method walks the row
 * children in order and advances a stop index only on rows that are not intermissions, then picks
 * each row's state from that index.
 */
using System.Linq;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Schedule
{
    /// <summary>
    /// Timeline centred on a highlighted visit instead of the train's dispatching position.
    /// </summary>
    public class VisitTimelineView : TimelineView
    {
        /// <summary>
        /// Assigned only in SetPlaceable; UpdateDestinationState dereferences it, so SetPlaceable
        /// must run before the first Update.
        /// </summary>
        private VisitTimelinePlaceable visitTimelinePlaceable;
        /// <summary>
        /// Always true here, so rows outside the window around the highlighted visit are hidden
        /// instead of shown in full.
        /// </summary>
        private readonly bool showMinimalSchedule = true;

        public override void SetPlaceable(Placeables.IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws if the placeable is of another type, after base.SetPlaceable has
            // already run.
            visitTimelinePlaceable = (VisitTimelinePlaceable)placeable;
            ShowTimeline(visitTimelinePlaceable);
            // This view never shows the shunting command spacer.
            shuntingCommandsQueueSpacer.SetActiveWithCheck(false);
        }

        protected override void Update()
        {
            base.Update();
            UpdateDestinationState();
        }

        /// <summary>
        /// Same state rules as the train timeline, but the three-row window centres on the
        /// highlighted visit.
        /// </summary>
        private void UpdateDestinationState()
        {
            var stops = this.visitTimelinePlaceable.Stops;
            var stopsEnumerator = stops.GetEnumerator();
            var nextVisitIdx = visitTimelinePlaceable.NextVisitIdx;
            var highlightedVisitIdx = visitTimelinePlaceable.HighlightedVisitIdx;
            // True only when the last actual visit exists and has not departed; with no visits the
            // train counts as not in station.
            var trainInStation = visitTimelinePlaceable.Train.ActualVisits.LastOrDefault()?.Departed == false;
            // Starting at -1 makes the first non-intermission row index 0.
            var idx = -1;

            foreach (Transform child in stationVisitsHolder)
            {
                var destination = child.GetComponent<TimelinePart>();
                void SetState()
                {
                    // Rows past the last stop are spare and stay hidden.
                    if (idx >= stops.Count)
                    {
                        destination.State = TimelinePart.DestinationState.Hidden;
                        return;
                    }

                    // The next and previous stop checks come first, so they override the first,
                    // last and window rules. With nextVisitIdx 3 and the train in station, row 2
                    // is Current and row 3 is General.
                    if (idx == nextVisitIdx)
                    {
                        destination.State = trainInStation ? TimelinePart.DestinationState.General : TimelinePart.DestinationState.Next;
                        return;
                    }

                    if (idx == nextVisitIdx - 1)
                    {
                        destination.State = trainInStation ? TimelinePart.DestinationState.Current : TimelinePart.DestinationState.Previous;
                        return;
                    }

                    // The first and last stops stay in full whatever the highlighted window.
                    if (idx == 0)
                    {
                        destination.State = TimelinePart.DestinationState.General;
                        return;
                    }

                    if (idx == stops.Count - 1)
                    {
                        destination.State = TimelinePart.DestinationState.General;
                        return;
                    }

                    if (showMinimalSchedule)
                    {
                        // For highlighted index 5, rows 4 to 6 stay full, and rows 3 and 7 become
                        // omitted markers.
                        if (idx > highlightedVisitIdx - 2 && idx < highlightedVisitIdx + 2)
                        {
                            destination.State = TimelinePart.DestinationState.General;
                            return;
                        }

                        if (idx == highlightedVisitIdx - 2)
                        {
                            destination.State = TimelinePart.DestinationState.Omitted;
                            return;
                        }

                        if (idx == highlightedVisitIdx + 2)
                        {
                            destination.State = TimelinePart.DestinationState.Omitted;
                            return;
                        }
                    }

                    destination.State = showMinimalSchedule ? TimelinePart.DestinationState.Hidden : TimelinePart.DestinationState.General;
                }

                // Intermission rows keep the index of the stop before them.
                if (destination != null && !destination.LayoutIntermission.activeSelf)
                {
                    idx++;
                }

                if (destination == null)
                {
                    continue;
                }

                // Advanced only to stay in step with the rows; its current value is never read.
                stopsEnumerator.MoveNext();
                SetState();
                destination.RefreshByState();
            }

            stopsEnumerator.Dispose();
        }
    }
}

/*
 * Timeline view for one train's schedule. SetPlaceable casts the placeable to a train timeline,
 * shows it and places a bobbing arrow on the panel's anchor side. Each Update recomputes the
 * display state of every stop row from the next visit, the next dispatching visit and whether the
 * train stands in a station. It also hides the shunting spacer once the commands are gone. The
 * arrow's looping tween is built in Awake, paused while disabled and killed on destroy.
 */
using DG.Tweening;
using Game.Controller;
using Game.Placeables.Items;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Schedule
{
    public class TrainTimelineView : TimelineView
    {
        [SerializeField]
        private RectTransform arrowHolder;

        [SerializeField]
        private GameObject arrow;

        /// <summary>
        /// Set by SetPlaceable. Update dereferences it, so SetPlaceable must run before the first
        /// Update.
        /// </summary>
        private TrainTimelinePlaceable trainTimelinePlaceable;

        private float initialArrowPositionY;

        /// <summary>
        /// OnKill nulls this field, so the null-conditional calls do nothing after Kill.
        /// </summary>
        private Sequence arrowTween;

        /// <summary>
        /// Always true, so rows outside the window around the dispatching stop become Omitted or
        /// Hidden.
        /// </summary>
        private readonly bool showMinimalSchedule = true;

        protected override void OnEnable()
        {
            base.OnEnable();
            arrowTween?.Play();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            arrowTween?.Pause();
        }

        private void Awake()
        {
            initialArrowPositionY = arrow.transform.localPosition.y;
            // One cycle lasts 1 second: 0.5 s moving down 8 units from the captured Y, then 0.5 s
            // back. SetLoops(-1) repeats it indefinitely.
            arrowTween = DOTween.Sequence()
                .Join(arrow.transform.DOLocalMoveY(initialArrowPositionY - 8, 0.5f))
                .SetEase(Ease.InOutSine)
                .Append(arrow.transform.DOLocalMoveY(initialArrowPositionY, 0.5f))
                .SetEase(Ease.InOutSine)
                .SetLoops(-1)
                .OnKill(() => arrowTween = null);
        }

        public override void SetPlaceable(Placeables.IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // Throws InvalidCastException for any other placeable type.
            trainTimelinePlaceable = (TrainTimelinePlaceable)placeable;
            ShowTimeline(trainTimelinePlaceable);
            // Only shown here; Update can hide it later but never shows it again.
            shuntingCommandsQueueSpacer.SetActiveWithCheck(trainTimelinePlaceable.ShuntingCommandsPresent);
        }

        protected override void Update()
        {
            base.Update();
            UpdateDestinationState();

            if (shuntingCommandsQueueSpacer.activeSelf && !trainTimelinePlaceable.ShuntingCommandsPresent)
            {
                shuntingCommandsQueueSpacer.SetActiveWithCheck(false);
            }
        }

        protected override IEnumerator ActivateBackgroundDelayed()
        {
            // The arrow holder appears only after the base background activation has finished.
            yield return base.ActivateBackgroundDelayed();
            arrowHolder.gameObject.SetActiveWithCheck(true);
        }

        private void UpdateDestinationState()
        {
            var stops = this.trainTimelinePlaceable.Stops;
            var stopsEnumerator = stops.GetEnumerator();
            var nextVisitIdx = trainTimelinePlaceable.NextVisitIdx;
            var nextVisitForDispatchingIdx = trainTimelinePlaceable.NextVisitForDispatchingIdx;
            // True only when a last actual visit exists and has not departed; with no visits the
            // null comparison gives false.
            var trainInStation = trainTimelinePlaceable.Train.ActualVisits.LastOrDefault()?.Departed == false;
            // idx counts only TimelinePart rows whose LayoutIntermission is inactive. An
            // intermission row therefore reuses the preceding stop's index and gets the same
            // state, and rows without a TimelinePart are skipped.
            var idx = -1;

            foreach (Transform child in stationVisitsHolder)
            {
                var destination = child.GetComponent<TimelinePart>();
                // Checks run in order and the first match wins. Example with 8 stops, next visit
                // 3, next dispatching visit 3 and the train not in a station: idx 0 General, 1
                // Omitted, 2 Previous, 3 Next, 4 General, 5 Omitted, 6 Hidden, 7 General (last
                // stop).
                void SetState()
                {
                    // Rows beyond the stop count are hidden.
                    if (idx >= stops.Count)
                    {
                        destination.State = TimelinePart.DestinationState.Hidden;
                        return;
                    }

                    // While the train stands in a station, the next stop shows as a plain entry
                    // and the one before it as Current.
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
                        // Keeps the three stops around the dispatching index visible; the stops
                        // two away are marked Omitted.
                        if (idx > nextVisitForDispatchingIdx - 2 && idx < nextVisitForDispatchingIdx + 2)
                        {
                            destination.State = TimelinePart.DestinationState.General;
                            return;
                        }

                        if (idx == nextVisitForDispatchingIdx - 2)
                        {
                            destination.State = TimelinePart.DestinationState.Omitted;
                            return;
                        }

                        if (idx == nextVisitForDispatchingIdx + 2)
                        {
                            destination.State = TimelinePart.DestinationState.Omitted;
                            return;
                        }
                    }

                    destination.State = showMinimalSchedule ? TimelinePart.DestinationState.Hidden : TimelinePart.DestinationState.General;
                }

                if (destination != null && !destination.LayoutIntermission.activeSelf)
                {
                    idx++;
                }

                if (destination == null)
                {
                    continue;
                }

                stopsEnumerator.MoveNext();
                SetState();
                destination.RefreshByState();
            }

            stopsEnumerator.Dispose();
        }

        protected override void ShowTimeline(TimelinePlaceable timelinePlaceable)
        {
            base.ShowTimeline(timelinePlaceable);
            SetPanelAnchorPosition();
        }

        /// <summary>
        /// Anchors the arrow at bottom-left, bottom-centre or bottom-right. Left and Right copy the
        /// current vertical offset into the horizontal one, negated on the right, and tilt the
        /// arrow -45 or 45 degrees, e.g. y 20 gives (20,20) or (-20,20). Middle centres the arrow
        /// untilted, and any other position leaves it unchanged.
        /// </summary>
        protected override void SetPanelAnchorPosition()
        {
            base.SetPanelAnchorPosition();
            switch (trainTimelinePlaceable.PanelAnchorPosition)
            {
                default:
                    return;
                case TimelinePlaceable.PanelPosition.Left:
                    arrowHolder.anchorMin = Vector2.zero;
                    arrowHolder.anchorMax = Vector2.zero;
                    arrowHolder.anchoredPosition = new Vector2(arrowHolder.anchoredPosition.y, arrowHolder.anchoredPosition.y);
                    arrowHolder.localRotation = Quaternion.Euler(0, 0, -45);
                    break;
                case TimelinePlaceable.PanelPosition.Middle:
                    arrowHolder.anchorMin = new Vector2(0.5f, 0);
                    arrowHolder.anchorMax = new Vector2(0.5f, 0);
                    arrowHolder.anchoredPosition = new Vector2(0, arrowHolder.anchoredPosition.y);
                    arrowHolder.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case TimelinePlaceable.PanelPosition.Right:
                    arrowHolder.anchorMin = Vector2.right;
                    arrowHolder.anchorMax = Vector2.right;
                    arrowHolder.anchoredPosition = new Vector2(-arrowHolder.anchoredPosition.y, arrowHolder.anchoredPosition.y);
                    arrowHolder.localRotation = Quaternion.Euler(0, 0, 45);
                    break;
            }
        }

        private void OnDestroy()
        {
            // Kill fires OnKill, which clears arrowTween.
            arrowTween?.Kill();
        }
    }
}

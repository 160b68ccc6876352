/*
 * Draws a speed label from an AverageSpeedPlaceable. The label is a bordered card with scheduled
 * speed and time, optional actual speed and time with an up or down arrow, a cumulative marker or
 * order number, and a dotted line to the track point. SetPlaceable sets the line anchor and the
 * cumulative marker. Refresh re-reads every figure and recolours the card, and Update moves the
 * line's loose end to the card each frame. A punch-scale animation plays when the scheduled speed
 * changes.
 */
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.FocusViews.Placeables.OfferedContract
{
    public class AverageSpeedView : MovableBoardPlaceable
    {
        [SerializeField] private GameObject cumulativeIndicator;
        [SerializeField] private StationSignUi stationSign;

        [SerializeField] private GameObject orderNumberHolder;
        [SerializeField] private TextMeshProUGUI orderNumberText;
        [SerializeField] private Image orderNumberBorder;

        [SerializeField] private Image border;

        [SerializeField] private TextMeshProUGUI scheduleSpeed;
        [SerializeField] private TextMeshProUGUI scheduleTime;

        [SerializeField] private TextMeshProUGUI actualSpeed;
        [SerializeField] private TextMeshProUGUI actualTime;
        [SerializeField] private GameObject actualIcon;

        [SerializeField] private GameObject arrowUp;
        [SerializeField] private GameObject arrowDown;

        [SerializeField] private Tooltip tooltip;
        [SerializeField] private Tooltip actualFromTrialRunTooltip;
        [SerializeField] private Tooltip actualFromLastRunTooltip;

        [SerializeField] private DottedLineRenderer dottedLineRenderer;

        private Vector3[] connectorPoints;

        /// <summary>
        /// Built once in Awake with auto-kill off so Restart can replay it; SetLink ties the tween
        /// to this game object's lifetime.
        /// </summary>
        private Tweener platformTextChangeAnimation;

        /// <summary>
        /// Last scheduled speed seen by Refresh, used to detect a change; it starts as null.
        /// </summary>
        private double? scheduleAverageSpeed;

        protected override void Awake()
        {
            base.Awake();

            this.platformTextChangeAnimation = transform
                .DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.3f, 10, 1)
                .SetLink(gameObject)
                .SetAutoKill(false);
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            var avg = (AverageSpeedPlaceable)Placeable;

            // Index 0 is the fixed track point; index 1 is moved to the card by Update.
            connectorPoints = new[] { avg.TrackPoint, Vector3.zero };

            cumulativeIndicator.SetActiveWithCheck(avg.IsCumulative);
            if (avg.IsCumulative)
            {
                stationSign.SetStation(avg.FromStation);
            }
        }

        public override void Refresh()
        {
            var view = (AverageSpeedPlaceable)Placeable;

            if (view == null)
                return;

            // This compares nullable doubles. A change from null to a value, or between two
            // values, restarts the punch; null to null does not.
            if (this.scheduleAverageSpeed != view.ScheduleAverageSpeed)
            {
                this.platformTextChangeAnimation?.Restart();
                this.scheduleAverageSpeed = view.ScheduleAverageSpeed;
            }

            var actualAverageSpeed = view.ScheduleAverageSpeed;
            var unreachableSpeedAlert = view.UnreachableSpeedAlert;

            // schedule
            this.scheduleTime.text = StringUtils.TimeMMSS(view.ScheduleTravelTime);
            // A null scheduled speed turns the border and order number red, draws the line in red
            // scaled by 0.7, and blanks the speed text with a space.
            if (actualAverageSpeed is null)
            {
                this.orderNumberBorder.color = this.border.color = Ctx.Deps.Colors.UiRed;
                this.dottedLineRenderer.SetColor(Ctx.Deps.Colors.UiRed * 0.7f);
                this.scheduleSpeed.text = " ";
            }
            else
            {
                // Otherwise the card turns orange when the schedule is faster than the contract's
                // maximum speed, and uses the destination station colour if not.
                this.orderNumberBorder.color = this.border.color = unreachableSpeedAlert ? Ctx.Deps.Colors.UiOrange : view.Color;
                this.dottedLineRenderer.SetColor(view.Color * 0.7f);
                this.scheduleSpeed.text = StringUtils.Kmph(actualAverageSpeed.Value);
            }

            // actual
            if (view.ShowActual)
            {
                this.actualIcon.gameObject.SetActive(true);
                this.actualSpeed.gameObject.SetActive(true);
                this.actualTime.gameObject.SetActive(true);
                // ActualTimeShorter includes equal times, so an actual run matching the schedule
                // shows the down arrow.
                this.arrowUp.gameObject.SetActive(!view.ActualTimeShorter);
                this.arrowDown.gameObject.SetActive(view.ActualTimeShorter);
                this.actualTime.text = StringUtils.TimeMMSS(view.ActualTravelTime);
                this.actualSpeed.text = StringUtils.Kmph(view.ActualAverageSpeed);
                // Exactly one of the two source tooltips is enabled: the last-run one when another
                // train finished the leg, and the trial-run one otherwise.
                this.actualFromTrialRunTooltip.enabled = !view.ActualFromLastRun;
                this.actualFromLastRunTooltip.enabled = view.ActualFromLastRun;
            }
            else
            {
                this.actualIcon.gameObject.SetActive(false);
                this.actualSpeed.gameObject.SetActive(false);
                this.actualTime.gameObject.SetActive(false);
                this.arrowUp.gameObject.SetActive(false);
                this.arrowDown.gameObject.SetActive(false);
            }

            // Parameters for the localised tooltip: the alert flag, the distance in km, the
            // scheduled minutes truncated (5 min 50 s gives 5), then 0.
            this.tooltip.LocalizationParameters = new object[]
            {
                unreachableSpeedAlert,
                view.Distance / 1000f,
                (int) view.ScheduleTravelTime.TotalMinutes,
                0
            };

            // order number
            this.orderNumberHolder.SetActiveWithCheck(!view.IsCumulative);
            this.orderNumberText.text = view.OrderNumber.ToString();
        }

        private void Update()
        {
            connectorPoints[1] = transform.position;
            dottedLineRenderer.UpdatePositions(connectorPoints);
        }
    }
}

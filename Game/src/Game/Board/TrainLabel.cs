/*
 * Keeps a train's board label in step with the train. UpdateTrainText fills in the reporting
 * number, destination, time and colors and sets blinking. It then calls SetHighlighted, which
 * raises the label, scales it with zoom and fades its background. While highlighted,
 * SetHighlighted also creates or destroys timeline and shunting queue placeables. UpdatePosition
 * places the label at the front or back of the overlay, depending on heading. Update keeps the
 * queue placeable stacked above the timeline when both are shown.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using Game.Shunting;
using Game.Time;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Board
{
    public class TrainLabel : MonoBehaviour
    {
        public TrainLabelPart NormalLabel;
        public GameObject TimelineHolder;
        public ScaleWithZoom ScaleWithZoom;
        public Image Background;
        public bool ShowShortVersion;

        public Color TextNormalColor;

        private Colors colors;

        private ITimeController timeController;

        /// <summary>
        /// Previous highlight state, so fades run only on changes.
        /// </summary>
        private bool wasHighlighted;
        [CanBeNull]
        private Tweener resizeTween;
        [CanBeNull]
        private Sequence highlightSequence;

        [CanBeNull]
        private TrainTimelinePlaceable trainTimelinePlaceable;

        [CanBeNull]
        private TrainShuntingCommandQueuePlaceable trainShuntingCommandQueuePlaceable;

        /// <summary>
        /// Canvas sorting orders for the highlighted and normal states.
        /// </summary>
        private const int sortingOrderHighlighted = 260;
        private const int sortingOrderDefault = 1;

        private void Awake()
        {
            ScaleWithZoom.enabled = true;
            ScaleWithZoom.DisableScaling();
            // Paused, non-auto-killed fade of the background to 0.8 alpha over 0.2 seconds, so it
            // can be played and rewound on every highlight change.
            this.highlightSequence = DOTween.Sequence()
                .Pause()
                .Join(Background.DOFade(1f - 0.2f, 0.2f).SetEase(Ease.OutExpo))
                .SetAutoKill(false)
                .OnKill(() => this.highlightSequence = null);
        }

        private void OnDestroy()
        {
            highlightSequence?.Kill();
        }

        public void OnEnable()
        {
            colors = Ctx.Deps.Colors;
            this.timeController = Ctx.Deps.GameControllers.TimeController;

            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
        }

        private void Update()
        {

            if (this.trainShuntingCommandQueuePlaceable == null)
                return;

            if (trainTimelinePlaceable == null)
            {
                // With no timeline the queue sits at a fixed height. Otherwise it sits at scale.y
                // times 40 plus 20, for example 60 at scale 1.
                this.trainShuntingCommandQueuePlaceable.AnchoredVerticalPosition = 50;
            }
            else
            {
                if (this.trainShuntingCommandQueuePlaceable.GameObject != null)
                    this.trainShuntingCommandQueuePlaceable.AnchoredVerticalPosition = this.trainShuntingCommandQueuePlaceable.GameObject.transform.localScale.y * 40 + 20;
            }

        }

        private void LevelStarted(params object[] args)
        {
            
        }

        private void SetHighlighted(Train.Train train, bool highlighted)
        {
            NormalLabel.SetOrder(highlighted ? sortingOrderHighlighted : sortingOrderDefault);
            if (highlighted)
            {
                // Zoom scaling is on only while highlighted.
                ScaleWithZoom.EnableScaling();
            }
            else
            {
                ScaleWithZoom.DisableScaling();
            }

            if (highlighted && !wasHighlighted)
            {
                highlightSequence?.Play();
            }

            if (!highlighted && wasHighlighted)
            {
                // Rewinding with the restart puts the background back to its starting alpha.
                Background.DORestart(true);
                this.highlightSequence?.Rewind(true);
            }

            if (highlighted)
            {
                // A timeline is shown only for trains with a contract leg whose contract is not
                // rejected.
                if (this.trainTimelinePlaceable == null && train.ContractLeg != null && train.ContractLeg.Contract.Status != Contract.ContractStatus.REJECTED)
                {
                    trainTimelinePlaceable = new TrainTimelinePlaceable(train);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(trainTimelinePlaceable, transform.position + Vector3.up * 25f + Vector3.right * 25f, TimelineHolder);
                }
                if (train.ShuntingQueue.Queue.Count > 0 || train.ShuntingQueue.CurrentlyExecuted != null)
                {
                    if (this.trainShuntingCommandQueuePlaceable == null)
                    {
                        // The flag tells the queue whether it is shown without a timeline.
                        this.trainShuntingCommandQueuePlaceable = new TrainShuntingCommandQueuePlaceable(train, this.trainTimelinePlaceable == null);
                        Ctx.Deps.PlaceableController.PlaceCoroutine(trainShuntingCommandQueuePlaceable, transform.position + Vector3.up * 50f + Vector3.right * 25f, TimelineHolder);
                    }
                }
                else if (train.ShuntingQueue.Queue.Count == 0 && train.ShuntingQueue.CurrentlyExecuted == null && this.trainShuntingCommandQueuePlaceable != null)
                {
                    // The queue is removed as soon as no command is queued or running.
                    trainShuntingCommandQueuePlaceable.Destroy();
                    trainShuntingCommandQueuePlaceable = null;
                }

            }
            else
            {
                // Unhighlighting destroys both placeables; they are rebuilt on the next highlight.
                if (trainTimelinePlaceable != null)
                {
                    this.trainTimelinePlaceable.Destroy();
                    this.trainTimelinePlaceable = null;
                }
                if (trainShuntingCommandQueuePlaceable != null)
                {
                    this.trainShuntingCommandQueuePlaceable.Destroy();
                    this.trainShuntingCommandQueuePlaceable = null;
                }
            }

            wasHighlighted = highlighted;
        }

        /// <summary>
        /// Destroys both placeables, but only when a timeline exists. The next update with the
        /// train highlighted creates them again.
        /// </summary>
        public void ForceTimelineRedraw()
        {
            if (this.trainTimelinePlaceable == null)
                return;

            this.trainTimelinePlaceable.Destroy();
            this.trainTimelinePlaceable = null;
            this.trainShuntingCommandQueuePlaceable?.Destroy();
            this.trainShuntingCommandQueuePlaceable = null;
        }

        public void SetDirection(RailroadDirection trainDirection)
        {
            NormalLabel.SetDirection(trainDirection);
        }

        /// <summary>
        /// With no vehicles the label goes to the local origin.
        /// </summary>
        public void UpdatePosition(TrackOverlay overlay)
        {
            if (overlay.Count == 0)
            {
                UpdatePosition(Vector3.zero);
                return;
            }

            int vehicleIdx = 0;
            if (overlay.Heading.x < 0)
            {
                // Heading west uses the end of the last vehicle; three vehicles read overlay index
                // 5.
                vehicleIdx = overlay.Count - 1;

                Vector3 unexpandedVehicleOverlayPosition = overlay.VehicleOverlayEnd(vehicleIdx);
                UpdatePosition(unexpandedVehicleOverlayPosition);
            }
            else
            {
                overlay.VehicleOverlayEnd(vehicleIdx);
                // After a full build, the first overlay point is the zero vector.
                Vector3 unexpandedVehicleOverlayPosition = overlay.VehicleOverlayStart(0);
                UpdatePosition(unexpandedVehicleOverlayPosition);
            }
        }

        public void UpdatePosition(Vector3 position, bool local = true)
        {
            if (local)
            {
                transform.localPosition = position;
            }
            else
            {
                transform.position = position;
            }
        }

        public void UpdateTrainText(BoardTrain boardTrain)
        {
            // A missing train hides the label and leaves everything else as it was.
            if (boardTrain == null || boardTrain.Train == null)
            {
                NormalLabel.gameObject.SetActive(false);
                return;
            }
            if (boardTrain.Direction.HasValue)
            {
                this.SetDirection(boardTrain.Direction.Value);
            }
            bool alert = false;
            Color color = TextNormalColor;

            if (!ShowShortVersion)
            {
                // A train waiting for its next leg shows that leg's first scheduled visit instead
                // of its next station visit.
                bool landing = boardTrain.Train.WaitingForNextLeg;
                StationVisit visit = landing ? boardTrain.Train.NextLegTrain.FirstScheduled : boardTrain.Train.NextStationVisit();

                string stationText = "";
                var lastVisited = boardTrain.Train.LastVisited;
                // While dwelling at a station not yet departed, the label shows a countdown to
                // departure. The countdown is clamped at zero and drawn as minutes and seconds.
                if (lastVisited != null && !lastVisited.Departed && !landing)
                {
                    TimeSpan remainingTime = lastVisited.To - timeController.CurrentTime;
                    remainingTime = remainingTime > TimeSpan.Zero ? remainingTime : TimeSpan.Zero;
                    stationText = StringUtils.TimeMMSS(remainingTime);
                    // Under the hard threshold the color turns to highlight and alerts; under the
                    // soft threshold it uses the default color.
                    if (remainingTime.TotalMinutes <= TrainMetrics.MinutesToHardAlert)
                    {
                        alert = true;
                        color = colors.HighlightedColor;
                    }
                    else if (remainingTime.TotalMinutes <= TrainMetrics.MinutesToAlert)
                    {
                        color = colors.DefaultColor;
                    }
                    else
                    {
                        color = TextNormalColor;
                    }
                }
                else if (visit != null)
                {
                    // Visits with relative times show no clock time.
                    stationText = visit.RelativeTimes ? "" : StringUtils.TimeHHMM(visit.From);
                    color = TextNormalColor;
                }

                NormalLabel.SetReportingNumber(boardTrain.Train.ReportingNumber);
                NormalLabel.SetStationText(stationText);

                if (visit != null)
                {
                    NormalLabel.SetDestinatinoText(visit.DestinationText());
                    // Waiting trains get a fixed icon glyph; trains without a visit get another
                    // one.
                    NormalLabel.SetIcon(landing ? "\uF1B8" : "");
                }
                else
                {
                    NormalLabel.SetIcon("\uF34C");
                    NormalLabel.SetDestinatinoText("");
                }
            }
            else
            {
                NormalLabel.SetShortVariant(boardTrain.Train.ReportingNumber);
            }

            // When not stopped at a station and with no shunting queued, these stop reasons
            // override any countdown color. Still moving gives the default color; standing still
            // turns the label to the highlight color and alerts.
            if (!boardTrain.Train.StopReasons.Contains(StopReason.Station) && boardTrain.Train.ShuntingQueue.Empty)
            {
                if (boardTrain.Train.StopReasons.Contains(StopReason.Semaphore)
                    || boardTrain.Train.StopReasons.Contains(StopReason.AutoBlock)
                    || boardTrain.Train.StopReasons.Contains(StopReason.IncompleteSchedule)
                    || boardTrain.Train.StopReasons.Contains(StopReason.User)
                    || boardTrain.Train.StopReasons.Contains(StopReason.UnfinishedTrial)
                )
                {
                    if (boardTrain.Train.CurrentSpeed > 0)
                    {
                        color = colors.DefaultColor;
                    }
                    else
                    {
                        color = colors.HighlightedColor;
                        alert = true;
                    }
                }
            }

            // Blinking is set before SetColor because SetColor leaves the direction icon's color
            // alone while it blinks.
            if (alert)
            {
                NormalLabel.EnsureBlinking(colors.HighlightedColor);
            }
            else
            {
                NormalLabel.EnsureNotBlinking();
            }

            NormalLabel.SetColor(color);

            // Hovered and selected trains are both shown highlighted.
            this.SetHighlighted(boardTrain.Train, boardTrain.Train.IsHighlighted || boardTrain.Train.IsSelected);
        }
    }
}

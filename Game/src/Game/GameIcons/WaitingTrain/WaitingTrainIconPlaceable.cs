/*
 * Draws a map icon for a train that is waiting to be spawned. The icon shows a countdown to the
 * train's first scheduled visit, takes its colour from the next station, and sits at that visit's
 * platform track or sink entry, stacking with other icons that share a group id. Hovering
 * highlights the train and shows a timeline icon. Clicking selects the train: for reuse trains it
 * places a reuse confirmation icon, and for other trains it hands the train to the routing
 * controller for spawning. The constructor subscribes to three event-manager events, and Destroy
 * removes those subscriptions. Saved state keeps a train reference and a position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.GameIcons.TrainReuseConfirmationIcon;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Level;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.GameIcons.WaitingTrain
{
    public class WaitingTrainIconPlaceable : GameIconPlaceable, IStackingPlaceable
    {
        [Serializable]
        public class SavedWaitingTrainIconPlaceable : AddressablePlaceable.SavedAddressablePlaceable
        {
            SavedWaitingTrainIconPlaceable() {}

            public SavedWaitingTrainIconPlaceable(WaitingTrainIconPlaceable waitingTrainIconPlaceable)
                : base(waitingTrainIconPlaceable)
            {
                train = new Train.Train.SavedTrainReference(waitingTrainIconPlaceable.Train);

                Position = waitingTrainIconPlaceable.PlacingPosition;
            }

            /// <summary>
            /// Returns null when the train reference does not resolve or the train has no first
            /// scheduled visit, so no icon is rebuilt. The constructor needs that visit.
            /// </summary>
            public override IPlaceable Load()
            {
                Train.Train trainInSchedule = train.Load();

                return trainInSchedule?.FirstScheduled != null ? new WaitingTrainIconPlaceable(uuid, trainInSchedule) : null;
            }

            Train.Train.SavedTrainReference train;
        }

        /// <summary>
        /// Added to every placing position, so icons share the placeable controller's Z depth.
        /// </summary>
        readonly Vector3 basePosition = Vector3.forward * PlaceableController.ZPosition;

        /// <summary>
        /// Cached so the last non-highlighted station colour can be kept while the station sign
        /// shows the highlight colour.
        /// </summary>
        Color background;

        public override bool ShouldBeSaved => GameObject != null;

        /// <summary>
        /// For example, 90 minutes overdue gives "+1h", 5 minutes overdue gives the MMSS form of 5
        /// minutes, and 2 minutes early gives the MMSS form of 2 minutes. Overdue times under an
        /// hour are shown without a sign.
        /// </summary>
        public override string Title
        {
            get
            {
                if (TimeUntilScheduled < TimeSpan.Zero)
                {
                    if (TimeUntilScheduled.Negate() >= TimeSpan.FromHours(1))
                        return "+1h";
                }

                if (TimeUntilScheduled > TimeSpan.Zero)
                    return StringUtils.TimeMMSS(TimeUntilScheduled);

                return StringUtils.TimeMMSS(TimeUntilScheduled.Negate());
            }
        }

        /// <summary>
        /// In rush-hour levels this fills as the time since the train stopped moving approaches
        /// TrainEnterTimeout, capped at 1. For example, 30 s against 120 s gives 0.25. Both
        /// nullable values must be set here. In other levels it fills over the last 60 s before the
        /// scheduled time, so 15 s left gives 0.75. Once that time has passed it drops to 0.
        /// </summary>
        public float TimerPercentage
        {
            get
            {
                if (Train.OnBoard)
                    return 0f;

                if (Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
                {
                    TimeSpan totalTime = Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value;
                    TimeSpan currentTime = Context.Ctx.Deps.GameControllers.TimeController.CurrentTime - Train.NotMovingSince.Value;

                    return Math.Min((float)(currentTime.TotalSeconds / totalTime.TotalSeconds), 1f);
                }

                if (FirstScheduled.From < Context.Ctx.Deps.GameControllers.TimeController.CurrentTime)
                    return 0;

                double max = 60;
                double current = (FirstScheduled.From - Context.Ctx.Deps.GameControllers.TimeController.CurrentTime).TotalSeconds;

                return 1f - (float)Math.Min(current / max, 1f);
            }
        }

        public override Color Background
        {
            get
            {
                var station = Train.NextStationVisitForDispatching()?.Station.StationSign;

                if (station == null)
                {
                    background = Context.Ctx.Deps.Colors.DefaultColor;
                    return background;
                }

                var newColor = station.DefaultColor; // Explicitly changed color as expedited changes the station highlighting.
                // Keeps the previous background when the sign shows the highlight colour, so a
                // highlighted station does not recolour the icon.
                background = newColor == Context.Ctx.Deps.Colors.HighlightedColor ? background : newColor;
                return background;
            }
        }

        public override string Detail => null;

        public override string Tooltip => Train.ReportingNumber;

        public override string BackgroundIcon => "\uF238";

        /// <summary>
        /// The icon is removed once the train is no longer waiting to be spawned.
        /// </summary>
        public override bool HasToBeDestroyed => !Train.IsWaitingToBeSpawned;

        public bool Alert => TimeUntilScheduled.TotalSeconds <= 0;

        /// <summary>
        /// Falls back to the visit captured in the constructor once the train no longer reports a
        /// first scheduled visit.
        /// </summary>
        StationVisit FirstScheduled => Train.FirstScheduled ?? firstScheduled;
        readonly StationVisit firstScheduled;

        readonly Train.Train previousLegTrain;
        readonly Track firstSinkTrack;

        /// <summary>
        /// Null for non-reuse trains. With a previous-leg train, it is false while that train is on
        /// board or occupies a coach yard that is not destroyed. Otherwise it depends on whether
        /// the first station has a coach yard.
        /// </summary>
        public bool? TrainNotFound
        {
            get
            {
                if (!Train.IsReuseType)
                    return null;

                if (previousLegTrain != null)
                {
                    if (previousLegTrain.OnBoard)
                        return false;

                    if (previousLegTrain.OccupiedNodes.OfType<CoachYard>().Any(coachYard => !coachYard.Destroyed))
                        return false;

                    return true;
                }

                if (FirstScheduled.Station.CoachYard != null)
                    return false;

                return true;
            }
        }

        public bool IsCoachYardMissing => Train.IsReuseType && Train.PreviousLegTrain == null && Train.ContractLeg.Origin.Station.CoachYard == null;

        /// <summary>
        /// Null without a previous leg. It is true only when the previous train finished its
        /// schedule and has departed its last visit. A false value blocks the reuse confirmation on
        /// click.
        /// </summary>
        public bool? PreviousLegFinished
        {
            get
            {
                if (previousLegTrain == null)
                    return null;

                return previousLegTrain.FinishedSchedule && previousLegTrain.LastVisited.Departed;
            }
        }

        TimeSpan TimeUntilScheduled => FirstScheduled.From - Context.Ctx.Deps.GameControllers.TimeController.CurrentTime;

        public PlaceableStackingGroup Group { get; set; }

        public bool Visible { get; set; }

        public int OffsetInGroupIndex { get; set; }

        public bool AlwaysExpanded
        {
            get
            {
                if (Train == null)
                    return false;

                return (Context.Ctx.Deps.RoutingController.TrainSelectedToSpawn == Train ||
                        !Context.Ctx.Deps.InterfaceController.GameIconsStacking) &&
                       Context.Ctx.Deps.GameController.CurrentGameMode is not GameController.GameMode.Building and not GameController.GameMode.Buying;
            }
        }

        /// <summary>
        /// Icons on the same placing node stack together. Without a node, the station name is used.
        /// </summary>
        public string GroupId => PlacingNode?.Name ?? FirstScheduled.Station.Name;

        /// <summary>
        /// Vertical stacks use a larger step of 103. Horizontal and diagonal stacks use 80.
        /// </summary>
        public Vector3 OffsetStep =>
            (!IsGroupedDiagonally
                ? !IsGroupedVertically
                    ? OffsetNormal * 80
                    : OffsetNormal * 103
                : OffsetNormal * 80);

        bool IsGroupedDiagonally => OffsetNormal.x != 0 && OffsetNormal.y != 0;
        bool IsGroupedVertically => OffsetNormal.x == 0 && OffsetNormal.y != 0;

        /// <summary>
        /// Direction of the track segment that ends at the sink-entry grid point, rounded to -1, 0
        /// or 1 on each axis. For example, bend points (2,5) and (4,5) with the sink at (4,5) give
        /// (1,0). A diagonal (0.71,0.71) rounds to (1,1). When the sink is the first bend point,
        /// the first minus the second point is used. With no sink endpoint, the default (1,0,0) is
        /// returned.
        /// </summary>
        public Vector3 OffsetNormal
        {
            get
            {
                var normal = new Vector3(1, 0, 0);
                Vector2? gridPoint = null;
                Track track = null;

                if (PlacingNode is Track trackNode)
                {
                    track = trackNode;
                    gridPoint = track.EndPoints.SingleOrDefault(point => point is SinkEntry)?.GridPoint;
                }
                else if (PlacingNode is SinkEntry sinkEntry)
                {
                    track = (Track)sinkEntry.Connections.Find(connection => connection is Track);
                    gridPoint = track.EndPoints.SingleOrDefault(point => point is SinkEntry)?.GridPoint;
                }

                if (!gridPoint.HasValue)
                    return normal;

                int index = track.BendingGridPoints.IndexOf(gridPoint.Value);

                normal = index > 0 ?
                    (track.BendingGridPoints[index] - track.BendingGridPoints[index - 1]).normalized :
                    (track.BendingGridPoints[0] - track.BendingGridPoints[1]).normalized;

                normal.x = Mathf.RoundToInt(normal.x);
                normal.y = Mathf.RoundToInt(normal.y);

                return normal;
            }
        }

        /// <summary>
        /// Whole seconds until the scheduled time, so CompareTo orders earlier or more overdue
        /// trains first.
        /// </summary>
        public long StackSortingOrder => (int)TimeUntilScheduled.TotalSeconds;
        public int SortingOrderByIndexInGroup { get; set; }

        /// <summary>
        /// Hover, selection or an always-expanded icon forces its group open, except in building
        /// and buying modes.
        /// </summary>
        public bool RequiresGroupToBeExpanded => (IsHighlighted || IsSelected || AlwaysExpanded) &&
                                                 Context.Ctx.Deps.GameController.CurrentGameMode is not GameController.GameMode.Building and not GameController.GameMode.Buying;
        public Vector3 OffsetInGroup { get; set; } = Vector3.zero;

        /// <summary>
        /// The subscriptions keep this object referenced until Destroy is called. FirstScheduled is
        /// read before firstScheduled is set, so at this point it comes from the train, which must
        /// have a first scheduled visit.
        /// </summary>
        public WaitingTrainIconPlaceable(string uuid, Train.Train train)
            : base(uuid, "Placeables/Game Icons/Waiting Train Icon.prefab")
        {
            Train = train;

            Context.Ctx.Deps.EventManager.InterfaceConfigurationChanged += OnStackingStateChanged;
            Context.Ctx.Deps.EventManager.InteractionModeChanged += OnStackingStateChanged;
            Context.Ctx.Deps.EventManager.TrainHighlightedStateChanged += OnTrainHighlightedStateChanged;

            previousLegTrain = Train.PreviousLegTrain;

            // Picks the active track with a sink that has the lowest key. When none exists, the
            // default pair yields null.
            firstSinkTrack = FirstScheduled.Station.Tracks.Where(pair => pair.Value.Active && pair.Value.HasSink).OrderBy(pair => pair.Key).FirstOrDefault().Value;
            firstScheduled = FirstScheduled;
        }

        /// <summary>
        /// The timeline stays visible while the icon is either highlighted or selected, and is
        /// hidden only when neither holds.
        /// </summary>
        void OnTrainHighlightedStateChanged(Train.Train train)
        {
            if (train != Train)
                return;

            IsHighlighted = Train.IsHighlighted;

            if (!IsSelected)
                HideTimeline();
        }

        protected override void OnTrainSelectedStateChanged(Train.Train train)
        {
            if (train != Train)
                return;

            IsSelected = Train.IsSelected;

            if (!IsHighlighted)
                HideTimeline();
        }

        /// <summary>
        /// Reuse trains sit 96 units along their platform from its first endpoint. Sink entries are
        /// pushed out along OffsetNormal by 33 on diagonals and 45 otherwise. A track end without a
        /// board node, or a missing node, falls back to the station grid point. With neither a node
        /// nor a grid point, this throws.
        /// </summary>
        public override Vector3 PlacingPosition
        {
            get
            {
                Node node = PlacingNode;

                if (PlacingNode is Track platformTrack)
                {
                    if (Train.IsReuseType)
                        return basePosition + GetPlacingPositionOfPlatform(platformTrack);

                    return basePosition + PlacingNode.BoardNode.Position;
                }

                if (node != null)
                {
                    if (PlacingNode is SinkEntry)
                        return basePosition + PlacingNode.BoardNode.Position + OffsetNormal * (IsGroupedDiagonally ? 33 : 45);

                    if (node is TrackEnd && PlacingNode.BoardNode == null)
                    {
                        if (FirstScheduled.Station.GridPoint.HasValue)
                            return basePosition + GameBoard.ScalePoint(FirstScheduled.Station.GridPoint.Value);
                    }

                    return basePosition + PlacingNode.BoardNode.Position;
                }

                if (FirstScheduled.Station.GridPoint.HasValue)
                    return basePosition + GameBoard.ScalePoint(FirstScheduled.Station.GridPoint.Value);

                throw new InvalidOperationException($"PlacingNode is null & station has no GridPoint for {Train}");
            }
        }

        public override Vector3 CurrentPosition => GameObject.transform.position;

        /// <summary>
        /// The track comes from the first visit's platform number. Otherwise it is the first actual
        /// platform of the previous train in the contract, then the first sink track, then the
        /// station's first track. Reuse trains use the track itself. Other trains use its sink
        /// entry, or its first endpoint when it has none.
        /// </summary>
        public Node PlacingNode
        {
            get
            {
                int? platformNumber = FirstScheduled?.PlatformNumber;

                Track track = platformNumber.HasValue ? FirstScheduled.Station.Tracks[platformNumber.Value] :
                    (previousInContract ??= Train.PreviousInContract)?.ActualVisits.FirstOrDefault()?.Platform as Track ?? this.firstSinkTrack ?? FirstScheduled.Station.Tracks.First().Value;

                if (Train.IsReuseType)
                    return track;

                Point sinkEntry = (track?.EndPoints.FirstOrDefault(point => point is SinkEntry) as SinkEntry) ?? track?.EndPoints.First();

                return sinkEntry as Node;
            }
        }

        /// <summary>
        /// Heading along the single track connected to the sink entry, starting from that entry.
        /// </summary>
        public RailroadDirection GetSinkOppositeDirection()
        {
            if (PlacingNode is not SinkEntry sinkEntry)
                return RailroadDirection.West; // Should never happen, only intended for use with hover icons

            var track = sinkEntry.Connections.OfType<Track>().Single();

            return track.HeadingFrom(sinkEntry);
        }

        Vector3 GetPlacingPositionOfPlatform(Track track)
        {
            return track.GetWorldPositionEnRoute(track.EndPoints[0].GridPoint, 96f);
        }

        /// <summary>
        /// Interface or interaction-mode changes can alter AlwaysExpanded, so the group rechecks
        /// whether it should be open.
        /// </summary>
        void OnStackingStateChanged() => Group?.CheckExpansion();

        TrainTimelinePlaceable trainTimelinePlaceable;

        /// <summary>
        /// Opens the group so this icon is reachable, and shows the timeline.
        /// </summary>
        public override void OnPointerEnter()
        {
            base.OnPointerEnter();

            Train.IsHighlighted = true;

            Group.Expand();
            ShowTimeline();
        }

        /// <summary>
        /// The group collapse is delayed, and the timeline stays while the train is selected.
        /// </summary>
        public override void OnPointerExit()
        {
            base.OnPointerExit();

            Train.IsHighlighted = false;

            Group.CheckExpansionWithDelay();

            if (!IsSelected)
                HideTimeline();
        }

        /// <summary>
        /// Clicks do nothing in construction mode.
        /// </summary>
        public override void OnPointerClick()
        {
            if (Context.Ctx.Deps.ConstructionController.InConstructionMode)
                return;

            base.OnPointerClick();

            Train.IsSelected = true;

            Group.Expand();
            Context.Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(Train));

            if (Train.IsReuseType)
            {
                // An existing confirmation is not duplicated; only the path to it is redrawn.
                if (trainReuseConfirmationPlaceable?.GameObject != null)
                {
                    ShowAnimationTowardsReuseIcon();
                    return;
                }

                // No confirmation is created while the previous leg is unfinished or the train
                // cannot be found.
                if (PreviousLegFinished == false)
                    return;

                if (TrainNotFound == true)
                    return;

                trainReuseConfirmationPlaceable = new TrainReuseConfirmationPlaceable(Train);
                Context.Ctx.Deps.PlaceableController.PlaceCoroutine(trainReuseConfirmationPlaceable);

                ShowAnimationTowardsReuseIcon();
            }
            else
            {
                Context.Ctx.Deps.RoutingController.TrainSelectedForSpawn(Train);
            }
        }

        /// <summary>
        /// Draws a white path from this icon to the reuse confirmation icon.
        /// </summary>
        void ShowAnimationTowardsReuseIcon()
        {
            if (trainReuseConfirmationPlaceable == null)
                return;

            var positions = new List<Vector3> { PlacingPosition, trainReuseConfirmationPlaceable.PlacingPosition };
            Context.Ctx.Deps.GameBoard.CreatePathDecoration(positions, Color.white);
        }

        public int CompareTo(IStackingPlaceable other) => StackSortingOrder.CompareTo(other.StackSortingOrder);

        /// <summary>
        /// Only one timeline exists at a time. It is placed 80 units above the icon through a
        /// coroutine run on the game controller.
        /// </summary>
        void ShowTimeline()
        {
            if (trainTimelinePlaceable != null)
                return;

            trainTimelinePlaceable = new TrainTimelinePlaceable(Train);

            Context.Ctx.Deps.GameController.StartCoroutine(
                Context.Ctx.Deps.PlaceableController.PlaceTask(
                    trainTimelinePlaceable,
                    CurrentPosition + Vector3.up * 80, GameObject
                ).AsIEnumerator()
            );
        }

        void HideTimeline()
        {
            trainTimelinePlaceable?.Destroy();
            trainTimelinePlaceable = null;
        }

        /// <summary>
        /// Unsubscribes the handlers added in the constructor, clears the train highlight and
        /// removes any reuse confirmation before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            Context.Ctx.Deps.EventManager.InterfaceConfigurationChanged -= OnStackingStateChanged;
            Context.Ctx.Deps.EventManager.InteractionModeChanged -= OnStackingStateChanged;
            Context.Ctx.Deps.EventManager.TrainHighlightedStateChanged -= OnTrainHighlightedStateChanged;
            Train.IsHighlighted = false;

            trainReuseConfirmationPlaceable?.Destroy();

            base.Destroy();
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedWaitingTrainIconPlaceable(this);
        }

        public readonly Train.Train Train;

        TrainReuseConfirmationPlaceable trainReuseConfirmationPlaceable = null;

        /// <summary>
        /// Lazily filled by PlacingNode.
        /// </summary>
        Train.Train previousInContract;
    }
}

/*
 * Shows the stops of a train, contract leg or passenger travel in a scrollable HUD list. Each
 * Display method picks a StopsModel for what is shown. RecreateStops then binds that model's
 * entries to TrainStop rows under trainStopsHolder, reusing existing rows and taking pooled ones
 * for the rest, and the method reorders the intermission, finish icons and instance sections
 * within their parents. On every UI update, OnUiUpdate moves the row highlight through the model,
 * HighlightStops updates the leg highlight and icons, and the rows are rebuilt when the model asks
 * for it. While the view is enabled, schedule, contract and locale events rebuild or refresh the
 * bound rows. The leg-highlight setters switch on the model type and throw for any model they
 * don't handle, so a Display method has to run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Text;
using DG.Tweening;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using Game.TransportDemand;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Schedule
{
    /// <summary>
    /// View that owns the current StopsModel and the TrainStop rows bound to it; the train, leg and
    /// hover flags below decide how rows, leg highlight and icons are drawn on each UI update.
    /// </summary>
    public class TrainStops : Controller.AbstractUiView
    {
        /// <summary>
        /// Source of extra rows: RecreateStops takes pooled instances of it when the model has more
        /// entries than there are existing TrainStop children.
        /// </summary>
        [SerializeField] private TrainStop trainStopPrefab = null;
        /// <summary>
        /// Parent of the stop rows; ScrollToHighlighted maps a model entry index straight to a
        /// child index here, so entries and children must stay in the same order.
        /// </summary>
        [SerializeField] private RectTransform trainStopsHolder = null;
        [SerializeField] private FinishToIcon startInCoachYardIcon = null;
        [SerializeField] private CustomCheckbox dispatchReversedCheckbox = null;
        [SerializeField] private FinishToIcon finishToSinkIcon = null;
        [SerializeField] private FinishToIcon finishToCoachYardIcon = null;
        /// <summary>
        /// Shows the pause before the next leg; it is configurable only when DisplayEditorContract
        /// shows it, and it is highlighted while the train waits for its next leg.
        /// </summary>
        [SerializeField] private Intermission intermission = null;
        [SerializeField] private RectTransform intermissionRect = null;
        /// <summary>
        /// Background behind a whole leg; HighlightStops places it as first sibling and shrinks it
        /// by the intermission width when an intermission is shown.
        /// </summary>
        [SerializeField] private RectTransform legHighlight = null;
        /// <summary>
        /// Leg selection area; the contract Display methods enable it only when the contract has
        /// more than one leg, and DisplayTrain and DisplayTravel hide it.
        /// </summary>
        [SerializeField] private GameObject legSelectionArea = null;
        /// <summary>
        /// Kept as first sibling, so when it is assigned, ScrollToHighlighted adds one to the entry
        /// index before picking a child of trainStopsHolder.
        /// </summary>
        [SerializeField] [Tooltip("Optional, assign to handle child order for extra buttons")] private GameObject previousInstanceSection = null;
        [SerializeField] [Tooltip("Optional, assign to handle child order for extra buttons")] private GameObject nextInstanceSection = null;

        /// <summary>
        /// Raised by ContractLegClicked; every Display method resets it to null, so a caller sets
        /// it after displaying, and while it is null the hover handlers do nothing.
        /// </summary>
        public System.Action OnLegClicked = null;

        /// <summary>
        /// Set by pointer enter and exit over the leg; HighlightStops ORs it with the model's
        /// WholeHighlighted to decide whether the leg highlight is visible.
        /// </summary>
        private bool legHighlightedByHover = false;
        /// <summary>
        /// Taken from the parents in Awake and used only to scroll the highlighted row into view.
        /// </summary>
        private ScrollRect scrollRect = null;
        /// <summary>
        /// Source of the rows: their entries, whether the whole leg is highlighted, the
        /// intermission after the leg (null hides it), and whether OnUiUpdate must rebuild the
        /// rows; UpdateHighlight moves the Highlighted flag between entries.
        /// </summary>
        public interface StopsModel
        {
            bool WholeHighlighted { get; set; }
            IEnumerable<TrainStop.IStopModel> StationVisits { get; }
            TimeSpan? Intermission { get; }
            bool StopsAtEveryStation { get; }
            bool RecreateOnUpdate { get; }
            void UpdateHighlight();
        }

        /// <summary>
        /// Rows for a running train, built once from its scheduled visits; the highlighted row
        /// follows the train's progress.
        /// </summary>
        private class TrainStopsModel : StopsModel
        {
            public readonly Train.Train train;
            private readonly List<TrainStop.StationVisitStopModel> stopModels;
            /// <summary>
            /// The visit whose row is currently flagged; compared with the new target so flags
            /// change only when the target moves.
            /// </summary>
            public StationVisit Highlighted { get; private set; }
            public bool WholeHighlighted { get; set; }
            public IEnumerable<TrainStop.IStopModel> StationVisits => stopModels;
            /// <summary>
            /// The intermission is shown only between legs, so it is null when the train has no
            /// contract leg or is on the contract's last leg.
            /// </summary>
            public TimeSpan? Intermission =>
                (train.ContractLeg == null
                 || train.ContractLeg == train.ContractLeg.Contract.Legs.Last())
                    ? null
                    : train.ContractLeg.Intermission;
            public bool StopsAtEveryStation => false;
            public bool RecreateOnUpdate => false;

            public TrainStopsModel(Train.Train train)
            {
                this.train = train;
                stopModels = new List<TrainStop.StationVisitStopModel>();
                // Pairs each scheduled visit with the actual visit at the same index when both
                // name the same station; e.g. scheduled [A,B,C] and actual [A,D] give A with its
                // actual visit, B and C scheduled only.
                for (int scheduleIndex = 0; scheduleIndex < train.ScheduledVisits.Count; ++scheduleIndex)
                {
                    if (train.ActualVisits.Count > scheduleIndex
                        && train.ActualVisits[scheduleIndex].Station
                        == train.ScheduledVisits[scheduleIndex].Station)
                    {
                        stopModels.Add(new TrainStop.StationVisitStopModel(train.ScheduledVisits[scheduleIndex],
                            train.ActualVisits[scheduleIndex]));
                    }
                    else
                    {
                        stopModels.Add(new TrainStop.StationVisitStopModel(train.ScheduledVisits[scheduleIndex]));
                    }
                }
            }

            /// <summary>
            /// Moves the highlight to the visit picked by ToHighlight, clearing the previous row
            /// first; when the train waits for its next leg, or has finished and departed its last
            /// visit, all row highlights are cleared.
            /// </summary>
            public void UpdateHighlight()
            {
                // Clearing only happens when something is highlighted, so the flags of every row
                // are not reset on each update once they are already clear.
                if (Highlighted != null
                    && (train.WaitingForNextLeg //Train waits for the Controller to assign new route to it
                        || (train.FinishedSchedule //Or the train finished the route, and is populated to form new one
                            && (train.LastVisited?.Departed ?? false))))
                {
                    stopModels.ForEach(stopModel => stopModel.Highlighted = false);
                    Highlighted = null;
                    return;
                }

                StationVisit toHighlight = ToHighlight();
                // No change in target means no flag changes, which keeps this per-frame call
                // cheap.
                if (Highlighted == toHighlight)
                {
                    return;
                }

                // The previous row is found by Equals on its visit; if no row matches, nothing is
                // unflagged and the new target is still applied.
                if (Highlighted != null && stopModels.Count != 0)
                {
                    TrainStop.StationVisitStopModel previousStopModel =
                        stopModels.FirstOrDefault(stopModel => stopModel.StationVisit.Equals(Highlighted));
                    if (ObjectUtils.NotNull(previousStopModel))
                    {
                        previousStopModel.Highlighted = false;
                    }
                }

                if (toHighlight != null)
                {
                    TrainStop.StationVisitStopModel toHighlightedModelStopModel = stopModels.FirstOrDefault(
                        visitViewable =>
                            visitViewable.StationVisit.Equals(toHighlight));
                    if (ObjectUtils.NotNull(toHighlightedModelStopModel))
                    {
                        toHighlightedModelStopModel.Highlighted = true;
                    }
                }

                Highlighted = toHighlight;
            }

            /// <summary>
            /// While the train is still at its last visited station, the target comes from
            /// LastStationBySchedule; once it has departed, from NextStationVisit.
            /// </summary>
            private StationVisit ToHighlight()
            {
                StationVisit last = train.LastVisited;
                if (last != null && !last.Departed)
                {
                    return train.LastStationBySchedule();
                }

                return train.NextStationVisit();
            }
        }

        /// <summary>
        /// Rows built from the train's actual visits; for trial contracts, the contracted stops the
        /// train has not reached yet are added after them. The rows are rebuilt on every read of
        /// StationVisits.
        /// </summary>
        private class PrototypeStopsModel : StopsModel
        {
            public readonly Train.Train train;
            /// <summary>
            /// Count of actual visits when the rows were last built; RecreateOnUpdate compares it
            /// with the current count.
            /// </summary>
            private int realStopCount;
            /// <summary>
            /// Departed state of the last visit when last checked; null until RecreateOnUpdate
            /// records it.
            /// </summary>
            private bool? lastDeparted = null;
            /// <summary>
            /// The row flagged now, as opposed to toHighlight, which is the target chosen while the
            /// rows were built and applied by UpdateHighlight.
            /// </summary>
            private TrainStop.IStopModel Highlighted;
            private TrainStop.IStopModel toHighlight;
            public bool WholeHighlighted { get; set; }
            public IEnumerable<TrainStop.IStopModel> StationVisits
            {
                get
                {
                    // Each read makes new row models, so the target found below belongs to this
                    // set of rows and is applied on the next UpdateHighlight.
                    List<TrainStop.IStopModel> prototypeStations =
                        new List<TrainStop.IStopModel>(train.ActualVisits
                            .Select(visit => new TrainStop.StationVisitStopModel(visit)).ToList());

                    // Starts a new target search; SetHighlight keeps only the first candidate
                    // after this reset.
                    ResetHighlight();
                    // While the train stands at its last actual visit, that row is the first
                    // candidate, so later contracted stops cannot take the highlight.
                    if (train.ActualVisits.Count > 0 && !train.LastVisited.Departed)
                    {
                        SetHighlight(prototypeStations.Last());
                    }

                    ContractLeg leg = train.ContractLeg;
                    Contract.Contract contract = leg?.Contract;
                    // Without a trial contract only the visited stations are listed.
                    if (contract == null || contract.Status != ContractStatus.TRIAL)
                    {
                        return prototypeStations;
                    }

                    //Not scheduled stations are added after passed ones - stops agent doesn't allow to add a station visit between past ones.
                    List<Station> prototypeRoute = train.ActualVisits.Select(visit => visit.Station).ToList();
                    List<ContractedStationVisit> scheduledStops =
                        new List<ContractedStationVisit> { leg.Origin, leg.MandatoryStop, leg.Destination };

                    // Index in the actual route of the last contracted stop matched so far; each
                    // search starts after it, so matches must come in route order.
                    int allScheduledIndex = -1;
                    // Loops over a copy because matched stops are removed from scheduledStops in
                    // the loop.
                    foreach (ContractedStationVisit ms in scheduledStops.ToList())
                    {
                        if (ms == null)
                            continue;
                        // Once the last actual visit is matched, no later stop can match, so the
                        // search ends. E.g. route [X,O,Y,M] with stops O,M,D: O matches at 1, M at
                        // 3, then the search ends and only D stays unmatched.
                        if (allScheduledIndex == prototypeRoute.Count - 1)
                            break;

                        int foundOnPrototypeIndex = prototypeRoute.IndexOf(ms.Station, allScheduledIndex + 1);
                        // The first unmatched stop ends the search, so it and every stop after it
                        // are listed as not yet reached, even if a later one was passed.
                        if (foundOnPrototypeIndex == -1)
                        {
                            break;
                        }

                        scheduledStops.Remove(ms);
                        allScheduledIndex = foundOnPrototypeIndex;
                    }

                    // Unmatched contracted stops are added in order; the first added is the
                    // highlight candidate unless a stopped-at visit was already picked.
                    bool anyAdded = false;
                    foreach (ContractedStationVisit ms in scheduledStops)
                    {
                        if (ms == null) continue;
                        prototypeStations.Add(new TrainStop.ContractedStationVisitStopModel(ms));
                        if (!anyAdded)
                        {
                            SetHighlight(prototypeStations.Last());
                            anyAdded = true;
                        }
                    }
                    
                    // Urban contracts get a multiple-station entry before the last row, only when
                    // some contracted stop was added; e.g. [A,B,D] becomes [A,B,multi,D].
                    if(contract.TrainType == TrainType.URBAN && prototypeStations.OfType<TrainStop.ContractedStationVisitStopModel>().Any())
                        prototypeStations.Insert(prototypeStations.Count - 1, 
                            new TrainStop.ContractedMultipleStationVisitStopModel(leg));
                    return prototypeStations;
                }
            }

            /// <summary>
            /// Null on the contract's last leg, so the intermission is shown only between legs.
            /// </summary>
            public TimeSpan? Intermission =>
                train.ContractLeg == train.ContractLeg.Contract.Legs.Last()
                    ? null
                    : train.ContractLeg.Intermission;

            /// <summary>
            /// False when the train has no leg or the leg has no contract.
            /// </summary>
            public bool StopsAtEveryStation
                => train.ContractLeg?.Contract?.StopsAtEveryStation == true;

            /// <summary>
            /// True when the number of actual visits or the departed state of the last visit
            /// changed since the previous check, and the snapshot is updated; e.g. count still 3
            /// with the last visit newly departed returns true once, then false.
            /// </summary>
            public bool RecreateOnUpdate
            {
                get
                {
                    if (realStopCount == train.ActualVisits.Count)
                    {
                        // No visits and nothing recorded yet means there is nothing new to show.
                        if (train.ActualVisits.Count == 0 && !lastDeparted.HasValue)
                        {
                            return false;
                        }

                        if (train.ActualVisits.Count > 0 && lastDeparted == train.LastVisited.Departed)
                        {
                            return false;
                        }
                        lastDeparted = train.ActualVisits.Count > 0 && train.LastVisited.Departed;
                    }

                    realStopCount = train.ActualVisits.Count;
                    return true;
                }
            }

            /// <summary>
            /// The count snapshot starts at the current value, so the first check reports a change
            /// only if the count moves or a departed state is recorded.
            /// </summary>
            public PrototypeStopsModel(Train.Train train)
            {
                this.train = train;
                realStopCount = train.ActualVisits.Count;
            }

            /// <summary>
            /// Applies the target chosen while the rows were built; a whole-leg highlight drops it
            /// so no single row is flagged with the leg.
            /// </summary>
            public void UpdateHighlight()
            {
                if (WholeHighlighted)
                {
                    toHighlight = null;
                }

                if (Highlighted == toHighlight)
                {
                    return;
                }

                // Clears the old row before flagging the new one, so at most one row of this model
                // is flagged at a time.
                if (Highlighted != null)
                {
                    Highlighted.Highlighted = false;
                }

                if (toHighlight != null)
                {
                    toHighlight.Highlighted = true;
                }

                Highlighted = toHighlight;
            }

            private void ResetHighlight()
            {
                toHighlight = null;
            }

            /// <summary>
            /// The first candidate after ResetHighlight wins; later calls do nothing until the next
            /// reset.
            /// </summary>
            private void SetHighlight(TrainStop.IStopModel toHighlight)
            {
                if (this.toHighlight == null)
                {
                    this.toHighlight = toHighlight;
                }
            }
        }

        /// <summary>
        /// Fixed rows from a contract leg: Origin, MandatoryStop, a multiple-station entry for
        /// urban contracts, then Destination, skipping null stops; e.g. an urban leg with no
        /// mandatory stop gives [Origin, multi, Destination]. Rows never get highlighted.
        /// </summary>
        public class ContractedStopsModel : StopsModel
        {
            public readonly Contract.ContractLeg contractLeg;
            private readonly List<TrainStop.IStopModel> stopModels;
            public bool WholeHighlighted { get; set; }
            public IEnumerable<TrainStop.IStopModel> StationVisits => stopModels;

            public TimeSpan? Intermission =>
                contractLeg == contractLeg.Contract.Legs.Last()
                    ? null
                    : contractLeg.Intermission;

            public bool StopsAtEveryStation => contractLeg.Contract.StopsAtEveryStation;

            public bool RecreateOnUpdate => false;

            public ContractedStopsModel(Contract.ContractLeg contractLeg)
            {
                this.contractLeg = contractLeg;
                stopModels = new List<TrainStop.IStopModel>();
                if (contractLeg.Origin != null)
                    stopModels.Add(new TrainStop.ContractedStationVisitStopModel(contractLeg.Origin));
                if (contractLeg.MandatoryStop != null)
                    stopModels.Add(new TrainStop.ContractedStationVisitStopModel(contractLeg.MandatoryStop));
                if(contractLeg.Contract.TrainType == TrainType.URBAN)
                    stopModels.Add(new TrainStop.ContractedMultipleStationVisitStopModel(contractLeg));
                if (contractLeg.Destination != null)
                    stopModels.Add(new TrainStop.ContractedStationVisitStopModel(contractLeg.Destination));
            }

            /// <summary>
            /// Contracted rows carry no progress, so there is no row to highlight.
            /// </summary>
            public void UpdateHighlight()
            {
            }
        }

        /// <summary>
        /// One row per visit of the leg's schedule, in schedule order, with no highlight tracking.
        /// </summary>
        private class ContractLegScheduleStopsModel : StopsModel
        {
            private readonly Contract.ContractLeg contractLeg;
            private readonly List<TrainStop.IStopModel> stopModels;
            public bool WholeHighlighted { get; set; }
            public IEnumerable<TrainStop.IStopModel> StationVisits => stopModels;

            public TimeSpan? Intermission =>
                contractLeg == contractLeg.Contract.Legs.Last()
                    ? null
                    : contractLeg.Intermission;

            public bool StopsAtEveryStation => contractLeg.Contract.StopsAtEveryStation;

            public bool RecreateOnUpdate => false;

            public ContractLegScheduleStopsModel(Contract.ContractLeg contractLeg)
            {
                this.contractLeg = contractLeg;
                stopModels = new List<TrainStop.IStopModel>();
                foreach (StationVisit visit in this.contractLeg.Schedule)
                {
                    stopModels.Add(new TrainStop.StationVisitStopModel(visit));
                }
            }

            public void UpdateHighlight()
            {
            }
        }

        /// <summary>
        /// Rows for the waypoints of a leg's schedule, each able to call back to add or remove a
        /// waypoint at its visit.
        /// </summary>
        public class ContractLegWaypointsModel : StopsModel
        {
            public readonly Contract.ContractLeg contractLeg;
            private readonly List<TrainStop.IStopModel> stopModels;
            public bool WholeHighlighted { get; set; }
            public IEnumerable<TrainStop.IStopModel> StationVisits => stopModels;

            public TimeSpan? Intermission =>
                contractLeg == contractLeg.Contract.Legs.Last()
                    ? null
                    : contractLeg.Intermission;

            public bool StopsAtEveryStation => contractLeg.Contract.StopsAtEveryStation;

            public bool RecreateOnUpdate => false;

            /// <summary>
            /// Null callbacks stay null in the rows, so rows made without them are given no add or
            /// remove action.
            /// </summary>
            public ContractLegWaypointsModel(Contract.ContractLeg contractLeg,
                System.Action<StationVisit> addWaypointCallback = null,
                System.Action<StationVisit> removeWaypointCallback = null)
            {
                this.contractLeg = contractLeg;
                stopModels = new List<TrainStop.IStopModel>();

                foreach (StationVisit visit in contractLeg.Schedule)
                {
                    // Keeps visits with no routing role and those marked Intermediate or Waypoint,
                    // and skips every other role.
                    if (visit.RoutingRole.HasValue
                        && visit.RoutingRole is not (StationVisit.ERoutingRole.Intermediate or StationVisit.ERoutingRole.Waypoint))
                        continue;

                    // Each row gets callbacks that pass its own visit, so the handler knows where
                    // to add or remove.
                    stopModels.Add(new TrainStop.ContractWaypointStopModel(visit,
                        addWaypointCallback == null ? null : () => addWaypointCallback(visit),
                        removeWaypointCallback == null ? null : () => removeWaypointCallback(visit)));
                }

                // The urban entry is put just before the last waypoint, or first when no waypoint
                // was listed.
                if (contractLeg.Contract.TrainType == TrainType.URBAN)
                    stopModels.Insert(Math.Max(0, stopModels.Count - 1), new TrainStop.ContractedMultipleStationVisitStopModel(contractLeg));

                // No insertion is offered after the last row; e.g. [W1,W2] on an urban leg becomes
                // [W1,multi,W2] and only W2 loses CanInsertAfter. When only the urban entry is
                // listed, no waypoint row is changed.
                if (stopModels.LastOrDefault() is TrainStop.ContractWaypointStopModel lastWaypoint)
                    lastWaypoint.CanInsertAfter = false;
            }

            public void UpdateHighlight()
            {
            }
        }

        /// <summary>
        /// Editable rows for one leg in the contract editor; add and remove actions are passed to
        /// each row as callbacks.
        /// </summary>
        public class ContractLegEditorModel : StopsModel
        {
            public readonly Contract.ContractLeg contractLeg;
            private readonly List<TrainStop.IStopModel> stopModels;
            public bool WholeHighlighted { get; set; }
            public IEnumerable<TrainStop.IStopModel> StationVisits => stopModels;

            public TimeSpan? Intermission =>
                contractLeg == contractLeg.Contract.Legs.Last()
                    ? null
                    : contractLeg.Intermission;

            public bool StopsAtEveryStation => contractLeg.Contract.StopsAtEveryStation;

            public bool RecreateOnUpdate => false;

            /// <summary>
            /// requiredFirstStation applies only to the first stop of the contract's first leg.
            /// </summary>
            public ContractLegEditorModel(Contract.ContractLeg contractLeg,
                System.Action<int, StationVisit> addStopCallback,
                System.Action<StationVisit> removeStopCallback,
                Station requiredFirstStation = null)
            {
                this.contractLeg = contractLeg;
                stopModels = new List<TrainStop.IStopModel>();

                // The leg's position is found once here and captured by every add callback.
                int legIndex = contractLeg.Contract.Legs.IndexOf(contractLeg);
                // An empty schedule still gets one row, so a first stop can be added; its callback
                // passes a null visit.
                if (contractLeg.Schedule.Count == 0)
                {
                    stopModels.Add(new TrainStop.ContractEditorFirstStopModel(() => addStopCallback(legIndex, null)));
                }

                for (int stopIndex=0; stopIndex < contractLeg.Schedule.Count; ++stopIndex)
                {
                    StationVisit visit = contractLeg.Schedule[stopIndex];
                    // Intermediate visits are left out, so only stops the player placed can be
                    // edited.
                    if (visit.RoutingRole == StationVisit.ERoutingRole.Intermediate)
                        continue;

                    TrainStop.ContractEditorStopModel model;
                    if (stopIndex == 0 && legIndex == 0)
                    {
                        model = new TrainStop.ContractEditorStopModel(visit,
                            () => addStopCallback(legIndex, visit),
                            () => removeStopCallback(visit), requiredFirstStation);
                    }
                    else
                    {
                        model = new TrainStop.ContractEditorStopModel(visit,
                            () => addStopCallback(legIndex, visit),
                            () => removeStopCallback(visit), null);
                    }

                    stopModels.Add(model);
                }
            }

            public void UpdateHighlight()
            {
            }

            /// <summary>
            /// Called by OnIntermissionTimeChanged; the contract applies the new time to this leg.
            /// </summary>
            public void SetIntermissionTime(TimeSpan newIntermission)
            {
                contractLeg.Contract.SetIntermissionTime(newIntermission, contractLeg);
            }
        }

        /// <summary>
        /// Rows for a passenger's journey: per itinerary section, the boarding visit, the train
        /// taken and the alighting visit; e.g. two sections give six rows. No travel or no
        /// itinerary gives no rows.
        /// </summary>
        public class TravelStopsModel : StopsModel
        {
            private readonly List<TrainStop.IStopModel> stopModels;
            private readonly Travel travel;
            public StationVisit Highlighted { get; private set; }
            public bool WholeHighlighted { get; set; }
            public IEnumerable<TrainStop.IStopModel> StationVisits => stopModels;
            public TimeSpan? Intermission => null;
            public bool StopsAtEveryStation => true;
            public bool RecreateOnUpdate => false;

            public TravelStopsModel(Travel travel)
            {
                this.travel = travel;
                stopModels = new List<TrainStop.IStopModel>();
                if (travel == null)
                    return;
                if (travel.Itinerary == null)
                    return;
                int sectionsCount = travel.Itinerary.Sections.Count;
                for (int i = 0; i < sectionsCount; i++)
                {
                    var section = travel.Itinerary.Sections[i];
                    stopModels.Add(new TrainStop.StationVisitStopModel(section.EmbarkAt));
                    stopModels.Add(new TrainStop.TrainTransferStopModel(section.Train));
                    stopModels.Add(new TrainStop.StationVisitStopModel(section.DisembarkAt));
                }
            }

            /// <summary>
            /// Moves the highlight to the visit picked by ToHighlight; only station rows take part,
            /// train rows are never flagged.
            /// </summary>
            public void UpdateHighlight()
            {
                StationVisit toHighlight = ToHighlight();
                if (Highlighted == toHighlight)
                {
                    return;
                }

                // The previous row is found by Equals on its visit and unflagged if it is still
                // listed.
                if (Highlighted != null && stopModels.Count != 0)
                {
                    var previousStopModel = stopModels.FirstOrDefault(stopModel =>
                            stopModel is TrainStop.StationVisitStopModel viewable &&
                            viewable.StationVisit.Equals(Highlighted));
                    if (ObjectUtils.NotNull(previousStopModel))
                        previousStopModel.Highlighted = false;
                }

                if (toHighlight != null)
                {
                    // The cast is safe because the predicate matches only station rows, and
                    // FirstOrDefault gives null when none matches.
                    var toHighlightedModelStopModel = (TrainStop.StationVisitStopModel)stopModels.FirstOrDefault(
                        visitViewable =>
                            visitViewable is TrainStop.StationVisitStopModel viewable &&
                            viewable.StationVisit.Equals(toHighlight));
                    if (ObjectUtils.NotNull(toHighlightedModelStopModel))
                    {
                        toHighlightedModelStopModel.Highlighted = true;
                    }
                }

                Highlighted = toHighlight;
            }

            /// <summary>
            /// Nothing is highlighted without a current section or once the travel is fulfilled. On
            /// a train, the current section's alighting visit is picked; at a platform, its
            /// boarding visit.
            /// </summary>
            private StationVisit ToHighlight()
            {
                if (travel == null)
                    return null;
                if (travel.CurrentSection.HasValue == false)
                    return null;
                if (travel.Status == TransportDemandStatus.Fulfilled)
                    return null;

                if (travel.CurrentTrain != null)
                {
                    var item = stopModels.FirstOrDefault(model =>
                    {
                        if(model is TrainStop.StationVisitStopModel q)
                            return q.StationVisit == travel.CurrentSection!.Value.DisembarkAt;
                        return false;
                    });
                    var model = (item as TrainStop.StationVisitStopModel);
                    return model.StationVisit;
                }

                if (travel.CurrentPlatform != null)
                {
                    var item = stopModels.FirstOrDefault(model =>
                    {
                        if(model is TrainStop.StationVisitStopModel q)
                            return q.StationVisit == travel.CurrentSection!.Value.EmbarkAt;
                        return false;
                    });
                    var model = (item as TrainStop.StationVisitStopModel);
                    return model.StationVisit;
                }

                return null;
            }
        }

        /// <summary>
        /// Null until a Display method runs; every handler below checks or switches on it.
        /// </summary>
        private StopsModel stopsModel = null;
        /// <summary>
        /// Rows bound by the last RecreateStops, in model order; cleared and refilled there and
        /// used for text refresh and destination highlight.
        /// </summary>
        private readonly List<TrainStop> stopsList = new List<TrainStop>();
        /// <summary>
        /// Set by DisplayTrain and cleared by DisplayTravel; drives the start and finish icons and
        /// the intermission highlight.
        /// </summary>
        private Train.Train train;
        /// <summary>
        /// Set by the leg-highlight setters; while true, OnUiUpdate clears every row's highlight
        /// instead of letting the model choose one.
        /// </summary>
        private bool legHighlighted = false;

        protected override void Awake()
        {
            base.Awake();
            scrollRect = GetComponentInParent<ScrollRect>();
        }

        /// <summary>
        /// Subscriptions are paired with those in OnDisable, so a hidden view does not rebuild its
        /// rows.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Deps.EventManager.LocalizationChanged += UpdateManualLocalizedTexts;
            Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
            Deps.EventManager.ContractModified += OnContractModified;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.LocalizationChanged -= UpdateManualLocalizedTexts;
            Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
            Deps.EventManager.ContractModified -= OnContractModified;
        }

        /// <summary>
        /// Order matters: the model's highlight is set before HighlightStops draws it, and a
        /// rebuild comes last, so a prototype model's new target is applied on the next update.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (legHighlighted)
            {
                foreach (var visit in stopsModel.StationVisits)
                {
                    visit.Highlighted = false;
                }
            }
            else
            {
                stopsModel?.UpdateHighlight();
            }
            HighlightStops();
            if (stopsModel?.RecreateOnUpdate ?? false)
            {
                RecreateStops();
            }
        }

        /// <summary>
        /// Shows a running train's schedule; rows are built before siblings are reordered, so the
        /// intermission, finish icons and next section end up after them in their parents.
        /// </summary>
        public void DisplayTrain(Train.Train train)
        {
            this.train = train;
            // Leg clicks are reset here; a caller that wants them sets OnLegClicked again after
            // this call.
            OnLegClicked = null; //Should not redirect clicks to leg leave
            legSelectionArea.SetActiveWithCheck(false);
            stopsModel = new TrainStopsModel(train);
            RecreateStops();

            // A read-only intermission is shown only when the train's leg is not the contract's
            // last one.
            if (stopsModel.Intermission.HasValue)
            {
                intermission.Configurable = false;
                intermission.SetIntermissionTime(stopsModel.Intermission.Value);
                intermissionRect.gameObject.SetActive(true);
                intermissionRect.SetAsLastSibling();
            }
            else
            {
                intermissionRect.gameObject.SetActive(false);
            }

            legHighlight.gameObject.SetActiveWithCheck(false);
            legHighlighted = false;
            
            // Moved after the intermission, in this order, so both finish icons come last,
            // followed only by the next-instance section.
            finishToSinkIcon.transform.SetAsLastSibling();
            finishToCoachYardIcon.transform.SetAsLastSibling();
            if (previousInstanceSection != null)
            {
                previousInstanceSection.transform.SetAsFirstSibling();
            }
            if (nextInstanceSection != null)
            {
                nextInstanceSection.transform.SetAsLastSibling();
            }

            // The coroutine starts only while the view is active and shown, since an inactive
            // object cannot run it.
            if (gameObject.activeInHierarchy && IsShown())
            {
                StartCoroutine(ScrollToHighlighted());
            }
        }

        /// <summary>
        /// Shows a leg's contracted stops with a read-only intermission; the leg selection area
        /// appears for contracts with several legs.
        /// </summary>
        public void DisplayContractLeg(ContractLeg contractLeg)
        {
            OnLegClicked = null; //Should not redirect clicks to leg leave
            var contractedStopsModel = new ContractedStopsModel(contractLeg);
            stopsModel = contractedStopsModel;
            RecreateStops();
            finishToSinkIcon.transform.SetAsLastSibling();
            finishToCoachYardIcon.transform.SetAsLastSibling();
            if (contractedStopsModel.Intermission.HasValue)
            {
                intermission.Configurable = false;
                intermission.SetIntermissionTime(stopsModel.Intermission.Value);
                intermissionRect.gameObject.SetActive(true);
                intermissionRect.SetAsLastSibling();
            }
            else
            {
                intermissionRect.gameObject.SetActive(false);
            }

            if (previousInstanceSection != null)
            {
                previousInstanceSection.transform.SetAsFirstSibling();
            }
            if (nextInstanceSection != null)
            {
                nextInstanceSection.transform.SetAsLastSibling();
            }

            legHighlight.gameObject.SetActiveWithCheck(false);
            legHighlighted = false;
            
            legSelectionArea.SetActiveWithCheck(contractLeg.Contract.Legs.Count > 1);
        }
        
        /// <summary>
        /// Same layout as DisplayContractLeg, but the rows come from the leg's full schedule.
        /// </summary>
        public void DisplayContractLegSchedule(ContractLeg contractLeg)
        {
            OnLegClicked = null; //Should not redirect clicks to leg leave
            var contractLegScheduleStopsModel = new ContractLegScheduleStopsModel(contractLeg);
            stopsModel = contractLegScheduleStopsModel;
            RecreateStops();
            finishToSinkIcon.transform.SetAsLastSibling();
            finishToCoachYardIcon.transform.SetAsLastSibling();
            if (contractLegScheduleStopsModel.Intermission.HasValue)
            {
                intermission.Configurable = false;
                intermission.SetIntermissionTime(stopsModel.Intermission.Value);
                intermissionRect.gameObject.SetActive(true);
                intermissionRect.SetAsLastSibling();
            }
            else
            {
                intermissionRect.gameObject.SetActive(false);
            }

            if (previousInstanceSection != null)
            {
                previousInstanceSection.transform.SetAsFirstSibling();
            }
            if (nextInstanceSection != null)
            {
                nextInstanceSection.transform.SetAsLastSibling();
            }

            legHighlight.gameObject.SetActiveWithCheck(false);
            legHighlighted = false;
            
            legSelectionArea.SetActiveWithCheck(contractLeg.Contract.Legs.Count > 1);
        }

        /// <summary>
        /// Shows the leg's waypoints with the given add and remove actions and a read-only
        /// intermission.
        /// </summary>
        public void DisplayContractWaypoints(ContractLeg contractLeg, System.Action<StationVisit> addWaypoint,
            System.Action<StationVisit> removeWaypoint)
        {
            OnLegClicked = null; //Should not redirect clicks to leg leave
            var contractedStopsModel =
                new ContractLegWaypointsModel(contractLeg,
                    addWaypoint, removeWaypoint);
            stopsModel = contractedStopsModel;
            RecreateStops();
            finishToSinkIcon.transform.SetAsLastSibling();
            finishToCoachYardIcon.transform.SetAsLastSibling();
            if (contractedStopsModel.Intermission.HasValue)
            {
                intermission.Configurable = false;
                intermission.SetIntermissionTime(stopsModel.Intermission.Value);
                intermissionRect.gameObject.SetActive(true);
                intermissionRect.SetAsLastSibling();
            }
            else
            {
                intermissionRect.gameObject.SetActive(false);
            }

            if (previousInstanceSection != null)
            {
                previousInstanceSection.transform.SetAsFirstSibling();
            }
            if (nextInstanceSection != null)
            {
                nextInstanceSection.transform.SetAsLastSibling();
            }

            legHighlight.gameObject.SetActiveWithCheck(false);
            legHighlighted = false;
            
            legSelectionArea.SetActiveWithCheck(contractLeg.Contract.Legs.Count > 1);
        }

        /// <summary>
        /// Shows the leg in the editor; unlike the other views, its intermission can be changed,
        /// which reaches OnIntermissionTimeChanged.
        /// </summary>
        public void DisplayEditorContract(ContractLeg contractLeg,
            System.Action<int, StationVisit> addStop,
            System.Action<StationVisit> removeStop,
            Station requiredFirstStation)
        {
            OnLegClicked = null; //Should not redirect clicks to leg leave
            var contractedStopsModel =
                new ContractLegEditorModel(contractLeg, addStop, removeStop, requiredFirstStation);
            stopsModel = contractedStopsModel;
            RecreateStops();
            finishToSinkIcon.transform.SetAsLastSibling();
            finishToCoachYardIcon.transform.SetAsLastSibling();
            if (contractedStopsModel.Intermission.HasValue)
            {
                intermission.Configurable = true;
                intermission.SetIntermissionTime(stopsModel.Intermission.Value);
                intermissionRect.gameObject.SetActive(true);
                intermissionRect.SetAsLastSibling();
            }
            else
            {
                intermissionRect.gameObject.SetActive(false);
            }

            if (previousInstanceSection != null)
            {
                previousInstanceSection.transform.SetAsFirstSibling();
            }
            if (nextInstanceSection != null)
            {
                nextInstanceSection.transform.SetAsLastSibling();
            }

            legHighlight.gameObject.SetActiveWithCheck(false);
            legHighlighted = false;
            
            legSelectionArea.SetActiveWithCheck(contractLeg.Contract.Legs.Count > 1);
        }

        /// <summary>
        /// Shows a passenger's travel; clearing train hides the train icons, and travels have no
        /// intermission or leg selection.
        /// </summary>
        public void DisplayTravel(Travel travel)
        {
            OnLegClicked = null; //Should not redirect clicks to leg leave
            train = null;
            var contractedStopsModel = new TravelStopsModel(travel);
            stopsModel = contractedStopsModel;
            RecreateStops();
            intermissionRect.gameObject.SetActive(false);

            legHighlight.gameObject.SetActiveWithCheck(false);
            legHighlighted = false;

            legSelectionArea.SetActiveWithCheck(false);
            
            if (gameObject.activeInHierarchy && IsShown())
            {
                StartCoroutine(ScrollToHighlighted());
            }
        }
        
        /// <summary>
        /// The coach-yard start icon shows only for reuse-type trains whose first scheduled station
        /// has a coach yard. The dispatch-reversed box shows outside the editor, for trains not yet
        /// initialized whose leg's DispatchReversed has a value.
        /// </summary>
        private void UpdateStartInIcons()
        {
            bool activeStartInCoachYardIcon = train?.IsReuseType == true
                                              && train.FirstScheduled.Station.CoachYard != null;
            startInCoachYardIcon.gameObject.SetActiveWithCheck(activeStartInCoachYardIcon);
            dispatchReversedCheckbox.gameObject.SetActiveWithCheck((Ctx.Deps.CurrentMode != GameMode.Editor)
                                                                   && train?.Initialized == false
                                                                   && train?.ContractLeg?.DispatchReversed
                                                                               is not null);
            // The box is synced to the leg's value only while it is visible.
            if (dispatchReversedCheckbox.gameObject.activeSelf)
            {
                dispatchReversedCheckbox.SetIsOnWithoutNotify(train?.ContractLeg.DispatchReversed == true);
            }
        }

        /// <summary>
        /// Flips the leg's nullable flag; null stays null, so only legs that have a value toggle,
        /// e.g. true becomes false.
        /// </summary>
        public void DispatchReversedClicked()
        {
            train.ContractLeg.DispatchReversed = train.ContractLeg.DispatchReversed is null ? null : !train.ContractLeg.DispatchReversed;
        }

        /// <summary>
        /// With no next leg scheduled, keep-type trains show the coach-yard finish icon and others
        /// the sink icon. The shown one is highlighted once the train has finished and left its
        /// last visit, unless it is disposed.
        /// </summary>
        private void UpdateFinishToIcons()
        {
            bool nextLegScheduled = train?.ContractLeg?.Next != null;
            bool isKeepType = train?.IsKeepType == true;
            var activeFinishToSinkIcon = train is { } && !isKeepType && !nextLegScheduled;
            var activeFinishToCoachYard = train is { } && isKeepType && !nextLegScheduled;
            finishToSinkIcon.gameObject.SetActiveWithCheck(activeFinishToSinkIcon);
            finishToCoachYardIcon.gameObject.SetActiveWithCheck(activeFinishToCoachYard);
            bool disposed = train?.Disposed == true;
            var returnedToCoachYard = train?.FinishedSchedule == true && train.LastVisited?.Departed == true;
            finishToSinkIcon.UpdateHighlighter(!disposed && returnedToCoachYard && activeFinishToSinkIcon);
            finishToCoachYardIcon.UpdateHighlighter(!disposed && returnedToCoachYard && activeFinishToCoachYard);
        }

        /// <summary>
        /// Locale changes refresh the times and destinations of the bound rows in place.
        /// </summary>
        private void UpdateManualLocalizedTexts(Locale locale)
        {
            foreach (TrainStop stop in stopsList)
            {
                stop.UpdateDisplayedTime();
                stop.UpdateDisplayedDestination();
            }
        }

        /// <summary>
        /// For the displayed train, a new model is built and the whole-leg flag is carried over;
        /// for the contracted view of the train's current leg, the rows are rebound; otherwise only
        /// times are refreshed.
        /// </summary>
        private void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> a, TimeSpan? __)
        {
            if (stopsModel == null)
                return;
            if (stopsModel is TrainStopsModel trainStopsModel && trainStopsModel.train == train)
            {
                stopsModel = new TrainStopsModel(train) { WholeHighlighted = trainStopsModel.WholeHighlighted };
                RecreateStops();
            }
            else if (stopsModel is ContractedStopsModel contractedStopsModel
                     && contractedStopsModel.contractLeg == train?.ContractLeg)
            {
                RecreateStops();
            }
            else
            {
                foreach (TrainStop stop in stopsList)
                {
                    stop.UpdateDisplayedTime();
                }
            }
        }

        /// <summary>
        /// Only an editor view of a leg whose contract matches by Uuid rebinds its rows.
        /// </summary>
        private void OnContractModified(Contract.Contract contract)
        {
            if (stopsModel == null)
                return;
            if (stopsModel is ContractLegEditorModel { contractLeg: var leg }
                && leg.Contract.Uuid == contract.Uuid)
            {
                RecreateStops();
            }
        }

        /// <summary>
        /// Binds model entries to existing TrainStop children in order and adds pooled rows for the
        /// rest; e.g. 3 children and 5 entries give 3 reused and 2 pooled rows, while 5 children
        /// and 3 entries hide 2.
        /// </summary>
        private void RecreateStops()
        {
            // With no model or no entries, the bound rows are left as they are.
            if (stopsModel?.StationVisits == null) return;
            stopsList.Clear();

            using IEnumerator<TrainStop.IStopModel> visitEnumerator =
                stopsModel.StationVisits.GetEnumerator();

            foreach (Transform child in trainStopsHolder)
            {
                TrainStop stop = child.GetComponent<TrainStop>();
                // Children without a TrainStop are skipped and use up no entry.
                if (stop == null)
                    continue;

                // A null entry is used up and hides its child instead of binding it.
                if (visitEnumerator.MoveNext() && visitEnumerator.Current != null)
                {
                    stop.gameObject.SetActiveWithCheck(true);
                    stop.SetTrainStop(visitEnumerator.Current);
                    stopsList.Add(stop);
                }
                else
                {
                    stop.gameObject.SetActiveWithCheck(false);
                }
            }

            while (visitEnumerator.MoveNext())
            {
                var stop = trainStopPrefab.GetPooledInstance<TrainStop>(trainStopsHolder);
                stop.SetTrainStop(visitEnumerator.Current);
                stopsList.Add(stop);
            }
        }

        /// <summary>
        /// Sets the whole-leg flag when the view shows the given leg. Any non-null leg sets
        /// legHighlighted, so OnUiUpdate clears single-row highlights; null clears it. Travel and
        /// schedule views are not handled.
        /// </summary>
        public void SetHighlightedContractLeg(ContractLeg legToHighlight)
        {
            switch (stopsModel)
            {
                case ContractedStopsModel contractedStopsModel:
                    contractedStopsModel.WholeHighlighted = contractedStopsModel.contractLeg == legToHighlight;
                    break;
                case TrainStopsModel trainStopsModel:
                    trainStopsModel.WholeHighlighted = trainStopsModel.train.ContractLeg == legToHighlight;
                    break;
                case PrototypeStopsModel prototypeStopsModel:
                    prototypeStopsModel.WholeHighlighted = prototypeStopsModel.train.ContractLeg == legToHighlight;
                    break;
                case ContractLegWaypointsModel contractWaypointsModel:
                    contractWaypointsModel.WholeHighlighted = contractWaypointsModel.contractLeg == legToHighlight;
                    break;
                case ContractLegEditorModel contractEditorModel:
                    contractEditorModel.WholeHighlighted = contractEditorModel.contractLeg == legToHighlight;
                    break;
                default: throw new NotImplementedException("stopsModel to highlight leg not implemented");
            }

            legHighlighted = legToHighlight != null;
        }

        /// <summary>
        /// Clears the whole-leg flag; if this view shows the given leg, the model keeps
        /// highlighting its current row, otherwise every row highlight is cleared.
        /// </summary>
        public void SetSingleStopOnMultilegHighlighted(ContractLeg legInWhichToHighlight)
        {
            stopsModel.WholeHighlighted = false;
            bool highlightOrigin = false;
            switch (stopsModel)
            {
                case ContractedStopsModel contractedStopsModel:
                    highlightOrigin = contractedStopsModel.contractLeg == legInWhichToHighlight;
                    break;
                case TrainStopsModel trainStopsModel:
                    highlightOrigin = trainStopsModel.train.ContractLeg == legInWhichToHighlight;
                    break;
                case PrototypeStopsModel prototypeStopsModel:
                    highlightOrigin = prototypeStopsModel.train.ContractLeg == legInWhichToHighlight;
                    break;
                case ContractLegWaypointsModel contractWaypointsModel:
                    highlightOrigin = contractWaypointsModel.contractLeg == legInWhichToHighlight;
                    break;
                case ContractLegEditorModel contractEditorModel:
                    highlightOrigin = contractEditorModel.contractLeg == legInWhichToHighlight;
                    break;
                default: throw new NotImplementedException("stopsModel to highlight stop not implemented");
            }

            legHighlighted = !highlightOrigin;
        }

        /// <summary>
        /// Refreshes each row's destination highlight, the leg highlight and the start, finish and
        /// intermission icons.
        /// </summary>
        private void HighlightStops()
        {
            foreach (TrainStop stop in stopsList)
            {
                stop.HighlightDestination();
            }

            if (stopsModel != null)
            {
                if (stopsModel.WholeHighlighted || legHighlightedByHover)
                {
                    // Position and size are set only when the highlight turns on, so a later
                    // change in intermission width is not picked up while it stays on.
                    if (!legHighlight.gameObject.activeSelf)
                    {
                        legHighlight.gameObject.SetActive(true);
                        legHighlight.SetAsFirstSibling();
                        if (previousInstanceSection != null)
                        {
                            previousInstanceSection.transform.SetAsFirstSibling();
                        }
                        // Keeps the highlight off the intermission: e.g. a width of 80 gives
                        // anchoredPosition (-40,0) and sizeDelta (-80,0).
                        if (stopsModel.Intermission.HasValue)
                        {
                            legHighlight.anchoredPosition =
                                new(-intermissionRect.rect.width / 2, 0);
                            legHighlight.sizeDelta = new(-intermissionRect.rect.width, 0);
                        }
                        else
                        {
                            legHighlight.anchoredPosition = Vector2.zero;
                            legHighlight.sizeDelta = Vector2.zero;
                        }
                    }
                }
                else if (!stopsModel.WholeHighlighted && !legHighlightedByHover
                                                      && legHighlight.gameObject.activeSelf)
                {
                    legHighlight.gameObject.SetActiveWithCheck(false);
                }
            }

            UpdateStartInIcons();
            intermission.UpdateHighlighter(train?.WaitingForNextLeg == true);
            UpdateFinishToIcons();
        }

        // HACK: ScrollToIem is delayed by a frame because otherwise if TrainStops are open during game load, they may be calculated wrongly
        private IEnumerator ScrollToHighlighted()
        {
            yield return null;
            // The highlight is refreshed after the frame wait, so the scroll target matches the
            // rows as they are then.
            stopsModel.UpdateHighlight();
            RectTransform highlighted = null;
            // Scroll target in order of priority: highlighted train row, intermission, sink icon,
            // coach-yard icon, then highlighted travel row.
            if (stopsModel is TrainStopsModel { Highlighted: not null } trainStopsModel)
            {
                TrainStop.IStopModel stationVisit = trainStopsModel.StationVisits.First(visit => visit.Highlighted);
                // The entry index equals the child index because RecreateStops binds children in
                // model order; the next line adds one for the previous-instance section.
                var index = trainStopsModel.StationVisits.ToList().IndexOf(stationVisit);
                if (previousInstanceSection != null)
                {
                    index++;
                }
                highlighted = (RectTransform)trainStopsHolder.GetChild(index);
            }
            else if (intermission.Highlighted)
            {
                highlighted = intermissionRect;
            }
            else if (finishToSinkIcon.Highlighted)
            {
                highlighted = finishToSinkIcon.GetComponent<RectTransform>();
            }
            else if (finishToCoachYardIcon.Highlighted)
            {
                highlighted = finishToCoachYardIcon.GetComponent<RectTransform>();
            }
            else if (stopsModel is TravelStopsModel { Highlighted: not null } travelStopsModel)
            {
                TrainStop.IStopModel stationVisit = travelStopsModel.StationVisits.First(visit => visit.Highlighted);
                var index = travelStopsModel.StationVisits.ToList().IndexOf(stationVisit);
                if (previousInstanceSection != null)
                {
                    index++;
                }
                highlighted = (RectTransform)trainStopsHolder.GetChild(index);
            }

            if (highlighted != null)
            {
                scrollRect.ScrollToItem(scrollRect.content, highlighted);
            }
        }

        public void ContractLegClicked()
        {
            // Forwards the click to the handler set by the caller, if any.
            OnLegClicked?.Invoke();
        }

        /// <summary>
        /// Hover highlights the leg only when clicks on it lead somewhere.
        /// </summary>
        public void PointerEnteredContractLeg()
        {
            if (OnLegClicked == null)
                return;

            legHighlightedByHover = true;
        }

        public void PointerExitedContractLeg()
        {
            if (OnLegClicked == null)
                return;

            legHighlightedByHover = false;
        }

        /// <param name="newValue">String representation of intermission time.</param>
        public void OnIntermissionTimeChanged(string newValue)
        {
            // Only the editor model can change the intermission; in any other view the change is
            // logged and ignored.
            if (stopsModel is not ContractLegEditorModel model)
            {
                Debug.LogWarning("Intermission value changed outside of editor stops model");
                return;
            }

            // The text is read as whole minutes, e.g. "15" gives 15 minutes; int.Parse throws on
            // text that is not an integer.
            model.SetIntermissionTime(TimeSpan.FromMinutes(int.Parse(newValue)));
        }
    }
}

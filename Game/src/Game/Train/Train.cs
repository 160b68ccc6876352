/*
 * Keeps one train's schedule, vehicles, position on the railroad graph and stop state, and moves
 * it along the track each frame. Position is held as Head, HeadPosition and HeadsTowards;
 * RecalculateOccupiedNodes rebuilds the list of occupied nodes from these and tells nodes when the
 * train enters or leaves them. Move drives each frame in a fixed order: optional reversal,
 * lookahead scan for stop reasons, target speed, acceleration or braking, stop events, then
 * MoveThroughNodes. ScheduledVisits and ActualVisits are compared by ComputeNextVisits, which must
 * run after either list changes so that NextStationVisits and FinishedSchedule stay current. A
 * train counts as OnBoard only after one of the Init methods has set Initialized and until it is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Game.Board;
using Game.Hud;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Contract;
using Game.Context;
using Game.GameIcons.TrainReuseConfirmationIcon;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Schedule;
using Game.Shunting;
using Game.Shunting.GoToPlatform;
using Game.Shunting.Reverse;
using Game.Time;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Train {
    /// <summary>
    /// Unity's serialization callbacks are used because the StopReasons set is not serialized; it
    /// is copied into the StopReasonsSerialized list before saving and rebuilt from that list after
    /// loading.
    /// </summary>
    public class Train : ISerializationCallbackReceiver, IFocusViewModel {
        /// <summary>
        /// Acceleration and deceleration limits are shared by StepLength, BrakingDistance and Move.
        /// For example, at 1.61 m/s² a train at 20 m/s needs about 12.4 s to stop.
        /// </summary>
        public const float MaxAcceleration = 1f; // m/s^s
        public const float MaxDeceleration = 1.61f; // m/s^2

        public bool AutomationDisabled = false;
        public bool IsPrototype = false;
        public bool IsWaitingToBeSpawned = false;
        /// <summary>
        /// Stored in metres per second. MaxSpeedKmph converts it with the factor 3.6, and InitTrain
        /// and ComputeTargetSpeed both cap speed at this value.
        /// </summary>
        public float MaxSpeed; // m/s

        /// <summary>
        /// Starts as the same list object as scheduledVisits. The routing-editor methods mutate the
        /// private list and then point this field back at it in ScheduledVisitsUpdated.
        /// </summary>
        public List<StationVisit> ScheduledVisits;
        /// <summary>
        /// Target of every routing-editor edit. Because it is readonly, any list later assigned to
        /// the public field is not affected by those edits.
        /// </summary>
        private readonly List<StationVisit> scheduledVisits;

        /// <summary>
        /// Scratch segments reused by NodesAhead, so each call recalculates this one instance
        /// instead of building a new one.
        /// </summary>
        private readonly Segments adHocSegments = new Segments();

        /// <summary>
        /// Nodes under the train with the head first: Head reads index 0 and Tail reads the last
        /// entry. It is changed only through RecalculateOccupiedNodes, ReverseNow and
        /// ClearOccupiedNodes.
        /// </summary>
        private readonly Segments occupiedSegments = new Segments();
        /// <summary>
        /// Nodes ahead of the head within braking distance plus the safety margin. It is
        /// recalculated in Move and again after a reversal in TryReverseNow.
        /// </summary>
        private readonly Segments segmentsInLookahead = new Segments();

        /// <summary>
        /// Reasons that Move recomputes on every frame from the nodes ahead: each one is kept only
        /// if this frame's scan produced it again. Reasons not in this array, such as User,
        /// Reversing or Station, stay set until code removes them explicitly.
        /// </summary>
        private readonly StopReason[] temporalStopReasons = new[] {
            StopReason.TrackEnd, StopReason.Semaphore, StopReason.AutoBlock,
            StopReason.IncompleteSchedule, StopReason.UnfinishedTrial, StopReason.DestinationCoachYard
        };

        /// <summary>
        /// Per-frame scratch sets used by Move. They are cleared and refilled instead of being
        /// allocated anew.
        /// </summary>
        private readonly HashSet<StopReason> newStopReasons = new HashSet<StopReason>();

        private List<Node> nodesToMoveThrough = new List<Node>();

        private HashSet<StopReason> oldStopReasons = new HashSet<StopReason>();

        /// <summary>
        /// Rounds for display. For example, 27.78 m/s × 3.6 = 100.0 gives 100, and setting 120
        /// stores 33.33 m/s.
        /// </summary>
        public int MaxSpeedKmph {
            get => (int)Math.Round(MaxSpeed * 3.6f);
            set => MaxSpeed = value / 3.6f;
        }

        public ShuntingQueue ShuntingQueue = new ShuntingQueue();

        /// <summary>
        /// a list of visits that took place. This list is expected to only grow, everything else is POD
        /// </summary>
        private List<StationVisit> actualVisits;

        /// <summary>
        /// The setter recomputes NextStationVisits. Adding to the returned list does not, which is
        /// why AddVisit calls ComputeNextVisits itself.
        /// </summary>
        public List<StationVisit> ActualVisits {
            get => actualVisits;
            set {
                actualVisits = value;
                ComputeNextVisits();
            }
        }

        /// <summary>
        /// The scheduled visits not yet matched by actual visits, in schedule order, as filled in
        /// by ComputeNextVisits.
        /// </summary>
        public List<StationVisit> NextStationVisits { get; private set; }

        private bool isHighlighted;

        /// <summary>
        /// True when this train's own flag is set. It is also true when the most recently
        /// highlighted train is still highlighted and has the same contract and the same ordinal,
        /// so highlighting one leg's train lights up the matching trains on the contract's other
        /// legs.
        /// </summary>
        public bool IsHighlighted {
            get =>
                isHighlighted ||
                ContractLeg != null &&
                lastHighlighted?.isHighlighted == true &&
                lastHighlighted.ContractLeg?.Contract == ContractLeg.Contract &&
                lastHighlighted.OrdinalInContract == OrdinalInContract;
            // Records this train as the static lastHighlighted, so the getter of every train
            // compares against it. It then redraws the board sprite and raises the highlight
            // event.
            set {
                if (Equals(null)) return;

                isHighlighted = value;
                lastHighlighted = this;
                if (BoardTrain != null) {
                    BoardTrain.ForceRedraw();
                    BoardTrain.Refresh();
                }

                Ctx.Deps.EventManager.TriggerTrainHighlighted(this);
            }
        }

        /// <summary>
        /// Shared by all Train instances; only the highlight setter writes it.
        /// </summary>
        private static Train lastHighlighted;

        private bool isSelected;

        /// <summary>
        /// The state changes only when the SelectionController accepts the request, and the event
        /// fires only in that case. Setting the current value again does nothing. Selection redraws
        /// with ForceRedraw(true), deselection with the default.
        /// </summary>
        public bool IsSelected {
            get => isSelected;
            set {
                if (value == isSelected) {
                    return;
                }

                if (value) {
                    if (Ctx.Deps.SelectionController.SelectTrain(this)) {
                        // only mark as selected if we were able to do so
                        isSelected = true;
                        Ctx.Deps.EventManager.TriggerTrainSelected(this);
                        if (BoardTrain == null)
                            return;
                        BoardTrain.ForceRedraw(true);
                        BoardTrain.Refresh();
                    }
                } else {
                    if (Ctx.Deps.SelectionController.DeselectTrain()) {
                        // only mark as selected if we were able to do so
                        isSelected = false;
                        Ctx.Deps.EventManager.TriggerTrainSelected(this);
                        if (BoardTrain == null)
                            return;
                        BoardTrain.ForceRedraw();
                        BoardTrain.Refresh();
                    }
                }
            }
        }

        public bool AdHoc = false;

        /// <summary>
        /// When set, CanExitBoard lets this train leave only after the referenced train is no
        /// longer on board.
        /// </summary>
        public Train DetachmentOf = null;

        public BoardTrain BoardTrain;
        public ContractLeg ContractLeg;

        private Train previousLegTrain;

        /// <summary>
        /// Cached with ??=, so a found train stays cached even if ContractLeg changes later, while
        /// a null result is looked up again on the next read. SingleOrDefault throws if the
        /// previous leg holds more than one train with this ordinal.
        /// </summary>
        public Train PreviousLegTrain =>
            previousLegTrain ??= ContractLeg?.Previous != null
                ? Ctx.Deps.TrainRepository.GetTrainsByContractLeg(ContractLeg.Previous)
                    .SingleOrDefault(t => t.OrdinalInContract == OrdinalInContract)
                : null;

        private Train nextLegTrain;

        public Train NextLegTrain =>
            nextLegTrain ??= ContractLeg?.Next != null
                ? Ctx.Deps.TrainRepository.GetTrainsByContractLeg(ContractLeg.Next)
                    .SingleOrDefault(t => t.OrdinalInContract == OrdinalInContract)
                : null;

        /// <summary>
        /// Looks for the train on the same leg whose ordinal is one lower and which has at least
        /// one actual visit. It is null for prototypes and for trains without a leg, and it is not
        /// cached.
        /// </summary>
        public Train PreviousInContract => ContractLeg == null || IsPrototype
            ? null
            : Ctx.Deps.TrainRepository.GetTrainsByContractLeg(ContractLeg)
                .SingleOrDefault(t =>
                    t.ActualVisits.Count > 0
                    && t.OrdinalInContract == OrdinalInContract - 1);

        public bool WaitsInCoachYard => CoachYardToDispatchFrom != null;

        /// <summary>
        /// Only reuse trains wait in a coach yard. On a first leg, or with no leg, that is the
        /// coach yard of the first scheduled station. On later legs it is the coach yard that the
        /// previous leg's train occupies as its only node; otherwise the result is null.
        /// </summary>
        public CoachYard CoachYardToDispatchFrom {
            get {
                if (!IsReuseType) {
                    return null;
                }

                if (ContractLeg == null || ContractLeg.Previous == null) {
                    return FirstScheduled.Station.CoachYard;
                }

                var previousTrain = PreviousLegTrain;
                if (previousTrain == null || previousTrain.OccupiedNodes.Count != 1) {
                    return null;
                }

                return previousTrain.OccupiedNodes[0] as CoachYard;
            }
        }

        /// <summary>
        /// CurrentSpeed is in m/s and is changed only in steps bounded by MaxAcceleration and
        /// MaxDeceleration per TimeDelta, except where code sets it directly (spawn speed,
        /// collision stop, toggling shunting).
        /// </summary>
        public float CurrentSpeed; // meters per second
        public int CurrentStopIndex;
        public string Destination;

        /// <summary>
        /// HeadPosition and HeadsTowards together with Head fix where the train is.
        /// RecalculateOccupiedNodes turns them into an offset of head.Length − HeadPosition.
        /// </summary>
        public float HeadPosition; // from start of Head Track toward End, in meters
        public Point HeadsTowards;

        [NonSerialized][IgnoreDataMember]
        public float LastMessageTime;

        public int? OrdinalInContract;
        public string Origin;
        public TimeSpan? RemovalTime;
        public string ReportingNumber;
        public bool StableAtTerminus;

        /// <summary>
        /// StopReasons is rebuilt from StopReasonsSerialized in OnAfterDeserialize.
        /// ComputeTargetSpeed returns zero while the set contains any reason.
        /// </summary>
        [NonSerialized][IgnoreDataMember]
        public HashSet<StopReason> StopReasons;

        public List<StopReason> StopReasonsSerialized;

        private Game.Contract.TrainType trainType;

        public string Uuid;

        public List<Vehicle> Vehicles;

        [Obsolete("Moved to Contract")]
        public int? WaveOccurrenceFactor;

        [Obsolete("Moved to Contract")]
        public List<bool> WaveOnsetPhasePresence;

        /// <summary>
        /// The semaphore at which the last Semaphore stop was reported. Move compares it to
        /// StoppingAt to pass sameSignal to the event. It is cleared when the train leaves that
        /// semaphore or reverses.
        /// </summary>
        private Railroad.Semaphore previousStoppingAt; // Used to track target change that requires trigger
        /// <summary>
        /// Taken from Ctx in the constructor only when Ctx.Deps is available. StepLength falls back
        /// to returning CurrentSpeed while it is null, and InitTrain, InitAsNextLegTrain and
        /// ActualStopsDurations read it directly.
        /// </summary>
        private ITimeController timeController;

        public string gameVersion;

        public int CurrentSpeedKmph {
            get => (int)Math.Round(CurrentSpeed * 3.6f);
            set => CurrentSpeed = value / 3.6f;
        }

        public TimeSpan? NotMovingSince { get; set; }
        public bool Disposed { get; set; } = false;

        /// <summary>
        /// The front vehicle in the direction of travel decides this: without a control post the
        /// locomotive pushes from the rear. Vehicles must not be empty, because First throws on an
        /// empty list.
        /// </summary>
        public bool LocoPushing => !Vehicles.First().HasControlPost;

        /// <summary>
        /// Shunting while the queue holds any command or one is being executed; regular otherwise.
        /// </summary>
        public OperationMode OperationMode => ShuntingQueue.Queue.Count == 0 && ShuntingQueue.CurrentlyExecuted == null ? OperationMode.Regular : OperationMode.Shunting;
        
        public StationVisit FirstScheduled => ScheduledVisits.FirstOrDefault();

        public StationVisit LastScheduled => ScheduledVisits.LastOrDefault();

        public StationVisit FirstVisited => ActualVisits.FirstOrDefault();

        public StationVisit LastVisited => ActualVisits.LastOrDefault();

        /// <summary>
        /// The preparation starts before the first scheduled arrival: 10 s before it for a non-stop
        /// visit at a border station, one minute before it otherwise. For example, an arrival at
        /// 08:30 gives 08:29.
        /// </summary>
        public TimeSpan PrepareTime =>
            FirstScheduled.From.Subtract(
                FirstScheduled.NonStop && FirstScheduled.Station.BorderStation
                    ? TimeSpan.FromSeconds(10)
                    : TimeSpan.FromMinutes(1)
            );

        /// <summary>
        /// Reads the contract's type unless the train is AdHoc or has no leg. ContractRejected
        /// copies the contract's type into the field before it drops the leg.
        /// </summary>
        public Game.Contract.TrainType TrainType {
            get => !AdHoc && ContractLeg != null ? ContractLeg.Contract.TrainType : trainType;
            set => trainType = value;
        }

        /// <summary>
        /// With a contract leg, the leg decides. Without one, a train whose first scheduled station
        /// is not a border station is a reuse train. With no schedule, FirstScheduled is null, the
        /// first branch is taken and the result is false.
        /// </summary>
        public bool IsReuseType =>
            ContractLeg != null || FirstScheduled?.Station.BorderStation != false
                ? ContractLeg?.IsReuseType ?? false
                : true;

        /// <summary>
        /// Without a leg, a train whose last scheduled station is not a border station is a keep
        /// train; otherwise the leg decides, and false when there is no leg.
        /// </summary>
        public bool IsKeepType =>
            ContractLeg == null && LastScheduled?.Station?.BorderStation == false
                ? true
                : ContractLeg?.IsKeepType ?? false;

        /// <summary>
        /// Traced case by case: reuse and keep gives REUSE_KEEP; reuse without keep gives
        /// REUSE_EXIT; no reuse with keep gives ARRIVE_DISAPPEAR for freight and ARRIVE_KEEP
        /// otherwise; neither gives ARRIVE_EXIT.
        /// </summary>
        public ReuseMode ReuseMode =>
            IsReuseType
                ? IsKeepType
                    ? ReuseMode.REUSE_KEEP
                    : IsKeepType ? ReuseMode.ARRIVE_EXIT : ReuseMode.REUSE_EXIT
                : IsKeepType && TrainType == Game.Contract.TrainType.FREIGHT
                    ? ReuseMode.ARRIVE_DISAPPEAR
                    : IsKeepType
                        ? ReuseMode.ARRIVE_KEEP
                        : !IsKeepType ? ReuseMode.ARRIVE_EXIT : ReuseMode.ARRIVE_EXIT;

        public bool Initialized { get; private set; }

        public List<Node> OccupiedNodes => OccupiedSegments.Nodes;

        public ReadonlySegments OccupiedSegments => occupiedSegments;

        // Note: ReadonlySegments is not explicitly readonly. Watch here for Shunting

        public ReadonlySegments SegmentsInLookahead => segmentsInLookahead;

        /// <summary>
        /// Only for old saves migration in ContractLeg.LoadTrains
        /// </summary>
        [Obsolete("Only for old saves migration in ContractLeg.LoadTrains")]
        public bool VehiclesInOriginalOrder { get; set; } = false;

        /// <summary>
        /// Every vehicle counts as one PieceLength, so eight vehicles give 8 × PieceLength metres.
        /// </summary>
        public float Length => Vehicles.Count * TrainMetrics.PieceLength;

        public float TargetSpeed { get; set; }

        public bool AllVisitsOnTime { get; set; }

        /// <summary>
        /// Uses the same 0.01 m/s threshold that Move uses to treat the train as standing still.
        /// </summary>
        private bool SpeedAllowsReversing => CurrentSpeed < 0.01;
        public bool ReverseOnceStopped { get; set; }

        public bool StopAndReverse { get; set; }

        public bool NoBrakingPenalization { get; set; }

        // Service locos (MaintenanceDepot, ServiceRouteController) and incidents (Game/Maintenance).
        public bool IsServiceLoco { get; set; }
        public bool MaintenanceMode { get; set; }
        public bool GoForward { get; set; }
        public bool ExitViaSink { get; set; }
        public SinkEntry ParkedAtSink { get; set; }
        public Maintenance.Routes.ServiceRouteRun ActiveRouteRun { get; set; }
        public bool UnderTow { get; set; }
        public bool IsBrokenDown => StopReasons.Contains(StopReason.BrokenDown);
        public TimeSpan? IncidentReleaseAt { get; set; }
        /// <summary>
        /// Total delay the incidents have caused this train.
        /// </summary>
        public TimeSpan IncidentDelay { get; set; }
        public bool HadBreakdown { get; set; }
        /// <summary>
        /// A train (not itself a service loco) that carries a coupled service-unit locomotive.
        /// </summary>
        public bool HasEmbeddedServiceUnit => !IsServiceLoco && Vehicles.OfType<Locomotive>().Any(loco => loco.IsServiceUnit);
        /// <summary>
        /// A free node takes any train; a node in shunting (e.g. the span of a broken-down train)
        /// takes only a service loco, which comes onto it to couple.
        /// </summary>
        public bool CanBeAcceptedOntoAllocation(Node.State allocationState) =>
            allocationState == Node.State.Free || (IsServiceLoco && allocationState == Node.State.Shunting);
        public TimeSpan EntryDelay { get; set; }
        public TimeSpan Delay { get; set; }

        /// <summary>
        /// Clears both kinds of pending reversal and the Reversing reason that ReverseAsap(true)
        /// adds.
        /// </summary>
        public void ClearReverseOrders() {
            ReverseOnceStopped = false;
            StopAndReverse = false;
            StopReasons.Remove(StopReason.Reversing);
        }

        /// <summary>
        /// A route is requested only once an unallocated signal stands ahead of the head.
        /// </summary>
        public bool NeedsRouteAhead() => OnBoard && ActingSignalAhead != null;

        /// <summary>
        /// The first occupied node is cast with as, so Head is also null when that node is not a
        /// Connection.
        /// </summary>
        public Connection Head =>
            OnBoard && OccupiedNodes.Count != 0
                ? OccupiedNodes[0] as Connection
                : null;

        public Connection Tail =>
            OnBoard && OccupiedNodes.Count != 0
                ? OccupiedNodes.LastOrDefault() as Connection
                : null;

        /// <summary>
        /// Returns the end of the first occupied connection that lies opposite HeadsTowards, which
        /// is the end the head is moving away from.
        /// </summary>
        public Point BacksFrom {
            get {
                if (!OnBoard) {
                    return null;
                }

                foreach (var occupiedNode in OccupiedNodes) {
                    if (occupiedNode is Connection track) {
                        return track.OppositePoint(HeadsTowards);
                    }
                }

                return null;
            }
        }

        public Point ExitedPoint { get; private set; }
        public Railroad.Semaphore StoppingAt { get; set; }

        public Connection EnteredConnection { get; private set; }

        public Connection ExitedConnection { get; private set; }
        public AutoBlock ExitedAutoBlockEntranceSegment { get; set; }

        [Obsolete("Use BoardTrain.Direction instead")]
        public RailroadDirection? Direction {
            get {
                if (!OnBoard) return null;
                foreach (var occupiedNode in OccupiedNodes) {
                    if (occupiedNode is Connection track) {
                        return track.HeadingFrom(BacksFrom);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Given current speed, target speed, and acceleration, how far can the train go this frame
        /// </summary>
        public float StepLength {
            // Integrates motion over one TimeDelta: constant acceleration until TargetSpeed is
            // reached, then constant speed. For example, dt 0.5 s, speed 10 and target 12 m/s give
            // timeToTarget 0.5, so 5 + 0.125 + 0 = 5.125 m. Speed 1 and target 0 with dt 1 give
            // timeToTarget 0.621, so 0.621 − 0.311 = 0.31 m. Without a time controller the speed
            // itself is returned.
            get {
                if (timeController == null) {
                    return CurrentSpeed;
                }

                var dt = timeController.TimeDelta;
                if (TargetSpeed == CurrentSpeed) {
                    return CurrentSpeed * dt;
                }

                var acceleration = TargetSpeed > CurrentSpeed ? MaxAcceleration : -MaxDeceleration;
                var timeToTarget = Math.Min((TargetSpeed - CurrentSpeed) / acceleration, dt); // Time to whichever check point is earlier
                var posWhenStartAcceleration = timeToTarget * CurrentSpeed;
                var deltaPosOnAcceleration = acceleration * timeToTarget * timeToTarget / 2;
                var posWhenReachTargetSpeed = (dt - timeToTarget) * TargetSpeed;
                return posWhenStartAcceleration + deltaPosOnAcceleration + posWhenReachTargetSpeed;
            }
        }

        public bool OnBoard => Initialized && !Disposed;

        /// <summary>
        /// The braking distance to zero, starting from the speed one more frame of acceleration
        /// could reach, as BrakingDistance computes it.
        /// </summary>
        public float NecessaryLookahead => BrakingDistance(CurrentSpeed, 0);

        /// <summary>
        /// True for a scheduled train stabled at its terminus once it has departed from the
        /// terminus visit and its leg has no next leg, which is the case that automation sends to a
        /// coach yard.
        /// </summary>
        public bool GoingToCoachYard =>
            !AdHoc &&
            StableAtTerminus &&
            ActualVisits.Count > 0 && LastVisited.Terminus && LastVisited.Departed &&
            ContractLeg.Next == null;

        /// <summary>
        /// True once this train has finished and left its last visit while the next leg's train
        /// exists but is neither on board nor finished.
        /// </summary>
        public bool WaitingForNextLeg =>
            FinishedSchedule &&
            LastVisited != null && LastVisited.Departed &&
            ContractLeg?.Next != null &&
            NextLegTrain is { OnBoard: false, FinishedSchedule: false };

        /// <summary>
        /// This train must still drive to the next leg's first station: TransferredForNextLeg is
        /// false and that station differs from the last one visited. NextStationVisitForAutomation
        /// then targets it.
        /// </summary>
        public bool TransferringForNextLeg =>
            WaitingForNextLeg &&
            !TransferredForNextLeg &&
            ActualVisits.Last().Station != ContractLeg.Next.Schedule.First().Station;

        public bool TransferredForNextLeg { get; set; }

        public bool GoingToSink => Head != null && Head is Sink;

        public bool HeadIsVisible => !GoingToSink && Head != null && !Head.Discontinuity;

        public bool TrainIsVisible => HeadIsVisible || OccupiedNodes.Count != 1;

        /// <summary>
        /// A train not on board also counts as in the sink, as does one whose only occupied node is
        /// a Sink.
        /// </summary>
        public bool InSink => !OnBoard || OccupiedNodes.Count == 1 && OccupiedNodes.First() is Sink;

        /// <summary>
        /// Also true when the schedule is empty, because NextStationVisit then returns null.
        /// </summary>
        public bool FinishedSchedule => NextStationVisit() == null;
        /// <summary>
        /// An unfinished urban prototype may exit except while its contract is in trial. A detached
        /// train waits until the train it came from has left the board. Any other train may exit
        /// when it is a prototype or has finished its schedule.
        /// </summary>
        public bool CanExitBoard {
            get {
                if (TrainType == Game.Contract.TrainType.URBAN && IsPrototype && !FinishedSchedule) {
                    return !(ContractLeg.Contract.Status == ContractStatus.TRIAL);
                }

                return DetachmentOf != null
                    ? !DetachmentOf.OnBoard
                    : IsPrototype || FinishedSchedule;
            }
        }

        /// <summary>
        /// Needs an open last visit whose departure time has strictly passed, or which is non-stop,
        /// and a locomotive at one end of the consist.
        /// </summary>
        public bool CanDepart =>
            LastVisited?.Departed == false &&
            (LastVisited.To.CompareTo(Ctx.Deps.GameControllers.TimeController.CurrentTime) < 0 || LastVisited.NonStop) &&
            (Vehicles.First() is Locomotive || Vehicles.Last() is Locomotive);

        public TimeSpan EnteredTime { get; set; }

        public float DistanceTravelled { get; private set; } = 0;

        private UnityEngine.Localization.Tables.TableReference UiTableReference =>
            Ctx.Deps.GameControllers.LocalizationController.UiTableReference;

        /// <summary>
        /// Walks the path from the head point by point. Switches on the path are passed, and the
        /// first semaphore that faces the current track and is not allocated is returned. With a
        /// reversal pending, the first such semaphore instead moves the walk to the other end of
        /// the current track, so the search continues in the direction the train will take after
        /// reversing. Running off the path returns null.
        /// </summary>
        public Semaphore ActingSignalAhead {
            get {
                Semaphore candidate = null;

                var point = HeadsTowards;
                var reverse = ReverseOnceStopped;
                var skipPoint = false;
                var track = Head;
                while (true) {
                    switch (point) {
                        case Switch sw when sw.Connected.Contains(track):
                            break;
                        case Semaphore s when s.AllocationState != Node.State.Allocated && s.ActingFrom == track:
                            // skip point we just came from after direction reversal
                            if (reverse) {
                                reverse = false;
                                skipPoint = true;
                            } else {
                                return s;
                            }

                            break;
                    }

                    // skipPoint moves only the point, to the far end of the same track; the normal
                    // branch advances both the track and the point along the path.
                    if (skipPoint) {
                        skipPoint = false;
                        point = track?.OppositePoint(point); // skip point
                    } else {
                        track = point.GetNextInPath(track);
                        point = track?.OppositePoint(point);
                    }

                    if (track == null || point == null) {
                        break;
                    }
                }

                return candidate;
            }
        }

        /// <summary>
        /// visits must not be null. It is stored as both schedule lists, and it has to be in place
        /// before ActualVisits is assigned below, because that setter calls ComputeNextVisits,
        /// which reads ScheduledVisits.
        /// </summary>
        public Train(
            string uuid, string reportingNumber, float maxSpeed,
            List<StationVisit> visits, List<Vehicle> vehicles, bool isPrototype,
            ContractLeg contractLeg,
            float distanceTravelled = 0,
            bool initialized = false
        ) {
            if (visits == null) {
                throw new ArgumentNullException(nameof(visits));
            }

            // A missing uuid is replaced by a new GUID string, as CreateCopy relies on.
            if (uuid == null) {
                uuid = Guid.NewGuid().ToString();
            }

            this.Uuid = uuid;
            this.ReportingNumber = reportingNumber;
            this.MaxSpeed = maxSpeed;
            this.scheduledVisits = visits;
            this.ScheduledVisits = visits;
            this.Vehicles = vehicles;
            this.IsPrototype = isPrototype;
            this.ContractLeg = contractLeg;
            this.DistanceTravelled = distanceTravelled;
            this.Initialized = initialized;

            this.StopReasons = new HashSet<StopReason>();
            this.ActualVisits = new List<StationVisit>();

            // During construction outside a running game Ctx.Deps can be absent; timeController
            // then stays null until something else sets it.
            if (Ctx.Deps?.GameControllers != null) {
                this.timeController = Ctx.Deps.GameControllers.TimeController;
            }

            gameVersion = Application.version;
        }

        /// <summary>
        /// Copies the set into the serialized list so the reasons survive a save.
        /// </summary>
        public void OnBeforeSerialize() {
            StopReasonsSerialized = new List<StopReason>(StopReasons.ToList());
        }

        public void OnAfterDeserialize() {
            StopReasons = new HashSet<StopReason>(StopReasonsSerialized);
        }

        /// <summary>
        /// Update track list from the head and towards
        /// </summary>
        public void RecalculateOccupiedNodes(Connection head, bool afterLoad = false) {
            // A null head leaves the occupied nodes unchanged.
            if (head == null) {
                return;
            }

            // A train parked in a coach yard without a direction is laid out from offset 0 toward
            // the yard entry, and the call is treated as after-load, so nodes get no enter
            // callbacks.
            if (HeadsTowards == null && head is CoachYard coachYard) {
                RecalculateOccupiedNodes(coachYard, 0, Length, coachYard.Entry, null, true);
                return;
            }

            // For example, a 100 m head with HeadPosition 70 gives an offset of 30, and the walk
            // extends Length metres toward the point opposite HeadsTowards.
            var offset = head.Length - HeadPosition;
            var towards = head.OppositePoint(HeadsTowards);
            RecalculateOccupiedNodes(head, offset, Length, towards, null, afterLoad);
        }

        /// <summary>
        /// Rebuilds the segments, then compares them with the previous set. Newly covered nodes
        /// register the train, released nodes drop it, and the Exited/Entered properties describe
        /// only this call's changes. With afterLoad set, registration happens without the
        /// AfterTrainEntered and AfterTrainExited callbacks.
        /// </summary>
        public void RecalculateOccupiedNodes(
            Connection from, float offset, float distance, Point towards, Connection first,
            bool afterLoad = false
        ) {
            occupiedSegments.Recalculate(from, offset, distance, towards, first);
            occupiedSegments.UpdateDiff();

            // After loading, a train that sits alone in a coach yard is neither registered on nor
            // removed from any node.
            if (afterLoad && occupiedSegments.Nodes.Count == 1 && occupiedSegments.Nodes.OfType<CoachYard>().Count() == 1) {
                return;
            }

            foreach (var node in occupiedSegments.AddedNodes) {
                node.AddTrain(this);
                if (!afterLoad) {
                    node.AfterTrainEntered(this);
                }
            }

            // Reset on every call so callers see only this step's exits; they stay null when no
            // node was released.
            ExitedAutoBlockEntranceSegment = null;
            ExitedPoint = null;
            EnteredConnection = null;
            ExitedConnection = null;

            foreach (var node in occupiedSegments.RemovedNodes) {
                node.RemoveTrain(this);
                if (!afterLoad) {
                    node.AfterTrainExited(this);
                }
                // The Semaphore case must stay before the Point case; otherwise semaphores would
                // match Point and previousStoppingAt would never be cleared on leaving one.
                switch (node) {
                    case Semaphore semaphore:
                        ExitedPoint = semaphore;
                        if (previousStoppingAt == semaphore) {
                            previousStoppingAt = null;
                        }
                        break;
                    case Point point:
                        ExitedPoint = point;
                        break;
                    case Connection connection:
                        ExitedConnection = connection;
                        break;
                }

                // Set only inside the loop, so EnteredConnection is updated only on calls that
                // released at least one node.
                EnteredConnection = Tail;
            }
        }

        /// <summary>
        /// For a 200 m track and an 80 m train this returns 140, leaving 60 m free at each end; a
        /// train longer than the track puts its head at the track end.
        /// </summary>
        private float CenteredStopHeadPosition(Connection track) {
            var trackLength = track.Length;
            if (Length > trackLength) {
                return trackLength; // We are longer than track, start at the end
            }
            return (trackLength + Length) / 2; // Train will be inside the track, stop at the center
        }

        /// <summary>
        /// Three spawn cases. Next to a sink, the train starts inside the sink heading to its
        /// entry. From a coach yard, it starts at the yard's end heading to the entry. Otherwise it
        /// is centred on the connection. Each case fixes HeadsTowards, HeadPosition and a safety
        /// margin for the spawn speed, and all three then lay out the occupied nodes the same way.
        /// </summary>
        public void InitTrain(Connection connection) {
            Connection entrance;
            float safetyMargin;
            var sinkEntry = connection.EndPoints.OfType<SinkEntry>().SingleOrDefault();
            if (ObjectUtils.NotNull(sinkEntry)) {
                entrance = sinkEntry.Sink;
                HeadsTowards = sinkEntry;
                HeadPosition = entrance.Length;
                safetyMargin = CenteredStopHeadPosition(connection);
            } else if (connection is CoachYard coachYard) {
                var entry = connection.EndPoints.OfType<CoachYardEntry>().SingleOrDefault();
                entrance = coachYard;
                HeadsTowards = entry;

                HeadPosition = entrance.Length;
                // Choose whatever track to graze when we go to Sink
                // What is minimum speed allows you to go to the Sink but would also prevent you 
                // from getting into conflict with a signle train inside CoachYard if exist

                if (entry.Connections.SingleOrDefault(c => c != coachYard) is not {} track) return;
                safetyMargin = track.Length;
            }
            else {
                // Picks the end point from which the connection heads opposite to East. A
                // connection with no end points at all leaves HeadsTowards null.
                entrance = connection;
                var initialDirection = RailroadDirection.East;
                if (connection.EndPoints[0] == null && connection.EndPoints[1] == null)  {
                    HeadsTowards = null;
                }
                else {
                    HeadsTowards = connection.EndPoints.First(point => {
                        return connection.HeadingFrom(point) == initialDirection.Opposite();
                    });
                }
                HeadPosition = CenteredStopHeadPosition(connection);
                safetyMargin = TrainMetrics.SafetyMargin;
            }
            // The entrance supplies a spawn speed for the given margin, which is then capped at
            // MaxSpeed.
            CurrentSpeed = entrance.TrainSpawnSpeed(this, safetyMargin);
            CurrentSpeed = Math.Min(CurrentSpeed, MaxSpeed);
            // Initialize path on the way out to the Sink
            var offset = entrance.Length - HeadPosition;
            RecalculateOccupiedNodes(entrance, offset, Length, entrance.OppositePoint(HeadsTowards), null);
            BoardTrain?.Refresh();

            // A repeated call only repositions the train; EnteredTime and AllVisitsOnTime are set
            // on the first initialization only.
            if (Initialized) return;
            AllVisitsOnTime = true;
            EnteredTime = timeController.CurrentTime;
            Initialized = true;
        }

        /// <summary>
        /// Hands motion state from the previous leg's train to this one and takes over its board
        /// sprite. Without a spawn connection, only the state is copied and the train is neither
        /// placed nor marked Initialized.
        /// </summary>
        public void InitAsNextLegTrain(Connection spawnConnection, Train previousLegTrain, BoardTrain oldBoardTrain) {
            var noSpawnConnection = spawnConnection == null;

            HeadPosition = previousLegTrain.HeadPosition;
            HeadsTowards = previousLegTrain.HeadsTowards;
            CurrentSpeedKmph = previousLegTrain.CurrentSpeedKmph;
            // This assigns the same HashSet instance, so from here on both trains see every change
            // to the stop reasons, including the User reason that Start removes just below.
            StopReasons = previousLegTrain.StopReasons;
            StoppingAt = previousLegTrain.StoppingAt;
            StopAndReverse = previousLegTrain.StopAndReverse;
            ReverseOnceStopped = previousLegTrain.ReverseOnceStopped;
            AllVisitsOnTime = true;
            EnteredTime = timeController.CurrentTime;

            Start();

            if (noSpawnConnection) return;

            // When the two trains differ in whether the locomotive pushes, the vehicle order is
            // flipped so that LocoPushing matches the previous leg.
            if (LocoPushing != previousLegTrain.LocoPushing) {
                ReverseVehicles();
            }

            // Live Train reference replaced in BoardTrain
            BoardTrain = oldBoardTrain;
            BoardTrain.Train = this;

            var offset = spawnConnection.Length - HeadPosition;

            // Initialized has to be set before the recalculation, because Tail, which is used
            // there, returns null until the train is OnBoard.
            Initialized = true;
            RecalculateOccupiedNodes(spawnConnection, offset, Length, spawnConnection.OppositePoint(HeadsTowards), null);
            BoardTrain.ForceRedraw();
            BoardTrain.Refresh();
        }

        public void InitPreexistingTrain() {
            Initialized = true;

            BoardTrain?.Refresh();
        }

        public bool SameStationSameVisit(Station station) =>
            LastVisited != null && Equals(station, LastVisited.Station) && !LastVisited.Exited;

        /// <summary>
        /// Adds one frame of acceleration to the starting speed, then takes the difference of
        /// v²/2a. For speed1 20 m/s with dt 0.02 s this gives 20.02²/3.22 ≈ 124.5 m down to 0, or
        /// about 93.4 m down to 10 m/s; it returns 0 when speed2 is already at or above that speed.
        /// </summary>
        private static float BrakingDistance(float speed1, float speed2) {
            var meanSpeed = speed1 + Ctx.Deps.GameControllers.TimeController.TimeDelta * MaxAcceleration;

            if (speed2 >= meanSpeed) {
                return 0;
            }

            var d1 = (meanSpeed * meanSpeed / MaxDeceleration) / 2;
            var d2 = (speed2 * speed2 / MaxDeceleration) / 2;
            var diff = d1 - d2;
            return diff;
        }

        /// <summary>
        /// List of nodes that the head will traverse in the specified distance
        /// </summary>
        public List<Node> NodesAhead(float distance) {
            // Measured from the head in the direction of HeadsTowards. The returned list belongs
            // to adHocSegments.
            adHocSegments.Recalculate(Head, HeadPosition, distance, HeadsTowards);
            return adHocSegments.Nodes;
        }

        private void RecalculateSegmentsInLookahead() {
            // Covers the braking distance plus a safety margin, so any node that could force a
            // stop is in view before braking must begin.
            segmentsInLookahead.Recalculate(Head, HeadPosition, NecessaryLookahead + TrainMetrics.SafetyMargin, HeadsTowards);
        }

        /// <summary>
        /// Matches the schedule against actual visits in order: each scheduled visit must match a
        /// later occurrence of its station than the previous match, and the first miss ends
        /// matching. For example, scheduled A,B,C,A with actual A,B leaves C,A, while actual A,C
        /// leaves B,C,A because B is never found after A.
        /// </summary>
        private void ComputeNextVisits() {
            var computeNextVisitsTemp = new List<StationVisit>(ScheduledVisits);
            if (ScheduledVisits.Count == 0) {
                NextStationVisits = computeNextVisitsTemp;
                return;
            }

            var visitedStations =
                ActualVisits.Select(visit => visit.Station).ToList();
            var lastVisitedVisitIndex = -1;
            // Matched visits are removed from a copy, so the scheduled list itself is never
            // modified here.
            foreach (var visit in ScheduledVisits) {
                if (lastVisitedVisitIndex + 1 > visitedStations.Count - 1) break; // no more visited stations for checking
                var index = visitedStations.IndexOf(visit.Station, lastVisitedVisitIndex + 1);
                if (index == -1) {
                    break;
                }

                computeNextVisitsTemp.Remove(visit);
                lastVisitedVisitIndex = index;
            }

            NextStationVisits = computeNextVisitsTemp;
        }

        [CanBeNull]
        public StationVisit NextStationVisit() {
            return NextStationVisits?.FirstOrDefault();
        }

        [CanBeNull]
        public StationVisit NextStationVisitForDispatching() {
            if (
                ScheduledVisits.Count == 0 ||
                NextStationVisits.Count == 0)
                return null;
            if (NextStationVisits[0] != ScheduledVisits[0]) return NextStationVisits[0];
            if (IsReuseType) return NextStationVisits[0];
            return NextStationVisits.Count == 1 ? null : NextStationVisits[1];
        }

        public StationVisit NextStationVisitForAutomation() =>
            TransferringForNextLeg ? ContractLeg.Next.Schedule.First() : NextStationVisit();

        /// <summary>
        /// Counts how often the current station appears in the actual visits and returns that same
        /// occurrence among the scheduled visits to it. For example, actual A,B,A against scheduled
        /// A,B,A,C gives the second A; with too few scheduled occurrences the result is null.
        /// </summary>
        public StationVisit LastStationBySchedule() {
            if (ActualVisits.Count == 0) {
                return null;
            }

            var currentVisit = LastVisited;
            var lastVisitedIndex = ActualVisits.Count(visit => visit.Station.Equals(currentVisit.Station));
            var lastStation = ScheduledVisits
                .Where(visit => visit.Station.Equals(currentVisit.Station))
                .Skip(lastVisitedIndex - 1);
            return lastStation.FirstOrDefault();
        }

        /// <summary>
        /// Visits provided station
        /// </summary>
        public void AddVisit(StationVisit stationVisit) {
            // The visit is recorded and NextStationVisits recomputed before the board is told
            // about the stop, so handlers see the updated schedule progress.
            ActualVisits.Add(stationVisit);
            ComputeNextVisits();
            CurrentStopIndex++;
            BoardTrain?.TrainStoppedAtStation(stationVisit);
        }

        /// <summary>
        /// Move towards Head, modify position
        /// </summary>
        public void Move(float? stepLength = null) {
            // The step comes from the current and target speeds left by the previous frame, and it
            // is capped at the safety margin so one frame never moves further than the lookahead
            // margin.
            if (!stepLength.HasValue) {
                stepLength = StepLength;
            }

            if (stepLength > TrainMetrics.SafetyMargin) {
                stepLength = TrainMetrics.SafetyMargin;
            }

            if (!OnBoard) {
                return;
            }

            // A pending reversal runs before the lookahead is rebuilt, so the scan below already
            // looks in the new direction.
            var hasReversedNow = TryReverseNow();

            RecalculateSegmentsInLookahead();
            var nodesAhead = SegmentsInLookahead.Nodes;
            Node lastSeenNode = null;
            newStopReasons.Clear();
            StoppingAt = null;
            // Walks the upcoming visits in parallel with the station nodes ahead, so each
            // successive station stop is checked against the next visit instead of the same one.
            var nextStationVisitIndex = 0;
            float prevSpeed;
            foreach (var node in nodesAhead) {
                var stopReason = node.ShallTrainStopHere(this, lastSeenNode);
                // nextVisit is null only when no scheduled visit remains; the Station case sets
                // NoStop in that situation before nextVisit is dereferenced.
                var hasUnvisitedScheduledVisit = nextStationVisitIndex < NextStationVisits.Count;
                var nextVisit = hasUnvisitedScheduledVisit ? NextStationVisits[nextStationVisitIndex] : null;
                // Only the Semaphore, IncompleteSchedule and Station answers are adjusted here;
                // every other reason is recorded as the node returned it.
                switch (stopReason) {
                    case StopReason.Semaphore: {
                        if (node is Semaphore semaphore) {
                            StoppingAt = semaphore;
                        }

                        break;
                    }
                    case StopReason.IncompleteSchedule: {
                        // if there still are some visits in the schedule that are not in actualVisits, then we know that
                        // NextVisit would have been dequeued if we just updated ActualVisits with the new stop event
                        // so we can ignore the "can be dropped at" optimization limitation
                        if (NextStationVisits.Count < 2) {
                            var nextStation = NextStationVisit()?.Station;
                            // if any (matching too) of nodesAhead (including currentNode) contains a track belonging to
                            // that station, we don't have to stop here - this essentially inlines ShallStopInStation
                            // and non-incomplete train will peck just after dropping the last scheduled stop onto its path.
                            if (nodesAhead.OfType<Track>().Any(track => Equals(track.Platform?.Station, nextStation))) {
                                stopReason = StopReason.NoStop;
                            }
                        }

                        break;
                    }
                    case StopReason.Station: {
                        // Skip unscheduled Stop Train has no more upcoming visits
                        if (!hasUnvisitedScheduledVisit) {
                            stopReason = StopReason.NoStop;
                            break;
                        }

                        // Skip same station if stopped at the Station running exit
                        if (node == ActualVisits.LastOrDefault()?.Platform &&
                            (ActualVisits.LastOrDefault()?.Departed ?? false) &&
                            ActualVisits.LastOrDefault()?.Exited == false) {
                            stopReason = StopReason.NoStop;
                            break;
                        }

                        // A platform of some other station than the next visit's is passed without
                        // stopping.
                        if (node is IPlatformConnection nodePlatform && nodePlatform.Platform != null &&
                            nodePlatform.Platform.Station != nextVisit.Station) {
                            stopReason = StopReason.NoStop;
                            break;
                        }

                        // Don't stop at platforms not assigned
                        if (node is IPlatformConnection platformConnection && platformConnection.Platform != null && ShuntingQueue.CurrentlyExecuted is GoToPlatformShuntingCommand &&
                            nextVisit.Platform != null && platformConnection != nextVisit.Platform) {
                            stopReason = StopReason.NoStop;
                            break;
                        }

                        // Both branches use up one visit. A non-stop visit is passed through,
                        // while a regular one keeps the Station reason so the train brakes for it.
                        if (nextVisit.NonStop) {
                            nextStationVisitIndex += 1;
                            stopReason = StopReason.NoStop;
                        }
                        else {
                            nextStationVisitIndex += 1;
                        }

                        break;
                    }
                }

                if (stopReason != StopReason.NoStop) {
                    newStopReasons.Add(stopReason);
                }

                lastSeenNode = node;
            }

            // During shunting other than a go-to-platform command, the Station reason is dropped
            // whenever there is no open visit, whether none has been recorded or the last one has
            // departed.
            if (OperationMode == OperationMode.Shunting && ShuntingQueue.CurrentlyExecuted is not GoToPlatformShuntingCommand) {
                // Unscheduled Stop or if the Station has been exited
                if (ActualVisits.LastOrDefault()?.Departed ?? true) {
                    StopReasons.Remove(StopReason.Station);
                    newStopReasons.Remove(StopReason.Station);
                }
            }

            // The set as it stood before this frame, used to detect changes and passed to the
            // change event.
            oldStopReasons.Clear();
            foreach (var reason in StopReasons) {
                oldStopReasons.Add(reason);
            }

            // Each temporal reason mirrors this frame's scan and is then removed from the scratch
            // set, so the loop below adds only the non-temporal reasons.
            foreach (var stopReason in temporalStopReasons) {
                if (newStopReasons.Contains(stopReason))
                    StopReasons.Add(stopReason);
                else
                    StopReasons.Remove(stopReason);
                newStopReasons.Remove(stopReason);
            }

            foreach (var rs in  newStopReasons) {
                StopReasons.Add(rs);
            }

            // A train ahead on a shunting track: NONE clears the Train reason, BRAKING sets it,
            // and COLISION also zeroes the speed at once.
            var stopMode = ShallStopBesideTrain();
            switch (stopMode) {
                case Shunting.Shunting.StopMode.NONE:
                    StopReasons.Remove(StopReason.Train);
                    break;
                case Shunting.Shunting.StopMode.BRAKING:
                    StopReasons.Add(StopReason.Train);
                    break;
                case Shunting.Shunting.StopMode.COLISION:
                    StopReasons.Add(StopReason.Train);
                    CurrentSpeed = 0.0f;
                    break;
            }

            // The flag ends true exactly when both sets hold the same reasons (same count and
            // every old reason still present), so the event below fires only when the set actually
            // changed.
            var hasWarningStoppedStateChanged = false;
            if (oldStopReasons.Count == StopReasons.Count) {
                hasWarningStoppedStateChanged = true;
                foreach (var olc in oldStopReasons) {
                    if (!StopReasons.Contains(olc)) {
                        hasWarningStoppedStateChanged = false;
                        break;
                    }
                }
            }

            if (!hasWarningStoppedStateChanged) {
                // sameSignal compares against the semaphore remembered from the previous report
                // before that memory is updated.
                var sameSignal = StoppingAt == previousStoppingAt;
                if (StopReasons.Contains(StopReason.Semaphore)) {
                    previousStoppingAt = StoppingAt;
                }
                Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(this, oldStopReasons, sameSignal);
            }

            // ComputeTargetSpeed runs only after the stop reasons are final, since any reason
            // forces a target of zero. Speed then moves toward it by at most TimeDelta ×
            // MaxAcceleration up or TimeDelta × MaxDeceleration down, for example 0.02 or 0.032
            // m/s with dt 0.02 s.
            TargetSpeed = ComputeTargetSpeed();
            prevSpeed = CurrentSpeed;
            if (CurrentSpeed < TargetSpeed) {
                CurrentSpeed = Math.Min(CurrentSpeed + Ctx.Deps.GameControllers.TimeController.TimeDelta * MaxAcceleration,
                    TargetSpeed);
            }

            if (CurrentSpeed > TargetSpeed) {
                CurrentSpeed = Math.Max(
                    CurrentSpeed - Ctx.Deps.GameControllers.TimeController.TimeDelta * MaxDeceleration, TargetSpeed);
            }

            var isShuntingQueueEmpty = false;

            // isShuntingQueueEmpty is true only in the frame in which a command finishes and no
            // other is queued; it gates the contact automation at the end.
            if (ShuntingQueue.CurrentlyExecuted?.ExecutionFinished(this) ?? false) {
                ShuntingQueue.ClearCurrentlyExecuted();
                isShuntingQueueEmpty = ShuntingQueue.Empty;
            }
            // Stop handling runs in the frame the train comes to rest, or when it has just
            // reversed while standing; it does not run on every frame at rest.
            if (Mathf.Abs(CurrentSpeed) < 0.01) {
                // Handlers of the stopped-at-signal event may dispose this train, so the method
                // returns right away in that case.
                if (hasReversedNow || prevSpeed > 0.01) {
                    if (StopReasons.Contains(StopReason.Semaphore) &&
                        !StopReasons.Contains(StopReason.Station)) {
                        Ctx.Deps.EventManager.TriggerTrainStoppedAtSignal(this,
                            SemaphoresAhead(nodesAhead).First(node => node.AllocationState != Node.State.Allocated), prevSpeed > 0.01);
                        if (Disposed) {
                            return;
                        }
                    }
                    if (StopReasons.Contains(StopReason.Station)) {
                        // The Station reason is dropped and the change announced when no visit is
                        // open and not every occupied platform connection is an assigned platform
                        // of the next station.
                        if ((ActualVisits.LastOrDefault()?.Departed ?? true) &&
                            !OccupiedNodes.OfType<IPlatformConnection>().All(p => p.IsAssignedAsPlatform && p.Platform.Station == NextStationVisit()?.Station)) {
                            var previousReasons = StopReasons.ToHashSet();
                            StopReasons.Remove(StopReason.Station);
                            Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(this, previousReasons,
                                true);
                        }
                    }
                    // AfterTrainStopped is called only after a stop from motion, not after a
                    // reversal at rest.
                    if (prevSpeed > 0.01) {
                        OccupiedNodes.First().AfterTrainStopped(this);
                    }

                    Ctx.Deps.EventManager.TriggerTrainStopped(this, OccupiedNodes.First());
                }
            }

            // Keeps the first moment the train came to rest and resets to null once it moves.
            NotMovingSince = Mathf.Abs(CurrentSpeed) < 0.01
                ? NotMovingSince ?? Ctx.Deps.GameControllers.TimeController.CurrentTime
                : null;

            // Movement uses the step computed at the start of Move, so the speed change made this
            // frame takes effect in the distance of the next frame.
            MoveThroughNodes(stepLength.Value);

            DistanceTravelled += stepLength.Value;

            foreach (var node in OccupiedNodes) {
                if (node is Connection track) {
                    track.AfterTrainMoved(this, stepLength.Value);
                }
            }

            // Only run contact automation after shunting has finished and train has stopped
            // This was introduced for dark streets logic,
            // to ensure lights would be turned off even if the shunting happened right on the sensor
            if (isShuntingQueueEmpty) {
                // Only sensors that list the semaphore the train is stopping at are asked, in
                // ExecutionOrder, and the first one that returns true ends the loop.
                var stoppingAt = StoppingAt;
                if (stoppingAt != null) {
                    foreach (var sensor in Ctx.Deps.NodeRepository.GetNodes().OfType<IContactAutomationHandler>()
                        .Where(sensor =>
                            sensor is AutoSignalSensor autoSignalSensor &&
                            autoSignalSensor.Semaphores?.Contains(stoppingAt) == true)
                        .OrderBy(sensor => sensor.ExecutionOrder)) {
                        if (sensor.TriggerContactAutomation(this)) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the reversal happened
        /// </summary>
        public bool TryReverseNow() {
            // Needs a pending order and a speed under 0.01 m/s; otherwise nothing changes and the
            // result is false.
            if (!ReverseOnceStopped && !StopAndReverse) {
                return false;
            }

            if (!SpeedAllowsReversing) {
                return false;
            }
            ReverseOnceStopped = false;
            StopAndReverse = false;
            ReverseNow();

            // A running reverse command is marked as done without motion so it can detect its own
            // completion.
            if (ShuntingQueue.CurrentlyExecuted is ReverseShuntingCommand reverseShuntingCommand) {
                reverseShuntingCommand.MotionlesslyReversed = true;
            }

            StopReasons.Remove(StopReason.Reversing);
            RecalculateSegmentsInLookahead();
            // After reversing, the first unallocated semaphore in the new direction becomes
            // StoppingAt. An allocated one, or none, leaves StoppingAt as it was.
            var semaphoresAhead = SegmentsInLookahead.Nodes.OfType<Semaphore>();
            var firstSemaphore = semaphoresAhead.FirstOrDefault();
            if (firstSemaphore == null || firstSemaphore.AllocationState == Node.State.Allocated) {
                return true;
            }
            StoppingAt = firstSemaphore;

            return true;
        }

        /// <summary>
        /// Advances the head by one step along the nodes ahead and then rebuilds the occupied nodes
        /// from the new head.
        /// </summary>
        public void MoveThroughNodes(float stepLength) {
            var head = Head; // = connection in front of us
            Switch switchOnPath = null;
            nodesToMoveThrough = NodesAhead(stepLength);
            if (nodesToMoveThrough.Count == 0) {
                return;
            }

            var lastNode = nodesToMoveThrough.Last();
            var next = lastNode as Connection;
            var tunnelPortal = lastNode as TunnelPortal;
            var tracksOnStep = 0;

            foreach (var node in nodesToMoveThrough) {
                if (node is Track) {
                    tracksOnStep++;
                }

                if (node is Switch sw) {
                    switchOnPath = sw;
                }
            }

            // A step that crosses more than two tracks is dropped for this frame and the train
            // does not move.
            if (tracksOnStep > 2) {
                Debug.Log("Frame step too long - skipped");
                return;
            }

            // Staying within the head only increases HeadPosition; otherwise the last switch
            // crossed handles the run-through.
            if (nodesToMoveThrough.Count == 1) {
                // no changes, still within head
                HeadPosition += stepLength;
            } else {
                switchOnPath?.HandleRunThrough(this);
                // The surplus carries onto the new head. For example, a 100 m head at 95 m with an
                // 8 m step leaves the head 3 m into the next connection.
                HeadPosition = stepLength - (head.Length - HeadPosition);
                head = next;
                if (next != null) {
                    // The new direction is the end of the new connection away from the point just
                    // crossed, which is the second to last node of the step.
                    HeadsTowards = next.GetNextInPath((Point) nodesToMoveThrough[nodesToMoveThrough.Count - 2]);
                } else if (tunnelPortal != null) {
                    HeadsTowards = tunnelPortal;
                } else {
                    // If the step ends on neither a connection nor a tunnel portal, the game ends
                    // with a derailment crash.
                    Ctx.Deps.GameController.TrainCrashGameOver(GameController.ECrashType.Derailment, ReportingNumber);
                    return;
                }
            }

            RecalculateOccupiedNodes(head);
        }

        /// <summary>
        /// Result in km/h from metres and minutes, with stop time left out. For example, 30 000 m
        /// over 50 minutes with 10 minutes of stops gives 30 / (40/60) = 45 km/h. After the
        /// schedule is finished, the end time is the last visit's departure.
        /// </summary>
        public double GetAverageSpeed() {
            var traveledFor =
                (FinishedSchedule ? LastVisited.To : timeController.CurrentTime) -
                EnteredTime;
            return DistanceTravelled / 1000f / ((traveledFor.TotalMinutes - ActualStopsDurations()) / 60);
        }

        /// <summary>
        /// When the running minutes (schedule length minus stop minutes) are fewer than the
        /// prototype's visit count, the contract's expected speed is used; otherwise routing
        /// distance per hour, for example 50 km over 50 running minutes gives 60 km/h. Negative,
        /// infinite or too high results fall back to the top entry of Connection.Speeds.
        /// </summary>
        public double GetAverageSpeedBySchedule() {
            double averageSpeed;
            if (ScheduleDuration().TotalMinutes - ScheduledStopsDurations() <
                ContractLeg.Prototype.scheduledVisits.Count()) {
                averageSpeed = ContractLeg.Contract.GetExpectedAverageSpeed();
            } else {
                averageSpeed = ContractLeg.RoutingResult.Distance /
                               ((ScheduleDuration().TotalMinutes - ScheduledStopsDurations()) / 60);
            }

            var maxSpeedKPMHInt = Connection.Speeds.Last();
            if (averageSpeed < 0) {
                return maxSpeedKPMHInt;
            } else if (double.IsPositiveInfinity(averageSpeed)) {
                return maxSpeedKPMHInt;
            } else if (double.IsNegativeInfinity(averageSpeed)) {
                return maxSpeedKPMHInt;
            } else if (averageSpeed > maxSpeedKPMHInt) {
                return maxSpeedKPMHInt;
            }

            return averageSpeed;
        }

        public TimeSpan ScheduleDuration() => LastScheduled.To - FirstScheduled.From;

        /// <summary>
        /// Duration of stops of the visits actually happened until now
        /// </summary>
        private double ActualStopsDurations() => ActualVisits.Sum(stop => {
            if (stop.NonStop) {
                return 0;
            }

            if (stop.Departed) {
                return (stop.To - stop.From).TotalMinutes;
            }

            return timeController.CurrentTime > stop.From ? (timeController.CurrentTime - stop.From).TotalMinutes : 0;
        });

        /// <summary>
        /// Duration of stops of the visits in schedule
        /// </summary>
        public double ScheduledStopsDurations() => ScheduledVisits.Sum(stop => (stop.To - stop.From).TotalMinutes);

        /// <summary>
        /// Determined by looking at Nodes after the head
        /// </summary>
        private float ComputeTargetSpeed() {
            // Without a locomotive, or with any stop reason set, the target is zero.
            var hasLocomotive = false;
            float minSpeed;
            foreach (var vehicle in Vehicles)
                if (vehicle is Locomotive) {
                    hasLocomotive = true;
                    break;
                }

            if (!hasLocomotive) {
                return 0;
            }

            if (StopReasons.Count > 0) {
                return 0;
            }

            minSpeed = MaxSpeed;

            void MinSpeedOrLesser(float nodeSpeed) {
                minSpeed = Math.Min(minSpeed, nodeSpeed);
            }

            // The limit is the lowest of MaxSpeed, every occupied node's limit, the lowest entry
            // of Connection.Speeds in m/s when the locomotive pushes, and the shunting limit in
            // shunting mode.
            foreach (var node in OccupiedNodes) {
                MinSpeedOrLesser(node.MaxSpeed);
            }

            if (LocoPushing) {
                MinSpeedOrLesser(Connection.Speeds.First() / 3.6f);
            }

            if (OperationMode == OperationMode.Shunting) {
                MinSpeedOrLesser(Shunting.Shunting.MaxSpeed);
            }

            var dy = 0f;
            // dy is the distance from the head to the start of node i. A lower limit ahead applies
            // only once braking to it needs more than that distance. For example, a 10 m/s limit
            // 200 m ahead of a train at 20 m/s is ignored, since braking needs about 93 m, and it
            // applies from about 93 m on.
            for (var i = 0; i < SegmentsInLookahead.Count; i++) {
                var currentMaxSpeed = SegmentsInLookahead.Nodes[i].MaxSpeed;
                if (SegmentsInLookahead.Nodes[i] is Connection { AllocationState: Node.State.Shunting }) {
                    currentMaxSpeed = Math.Min(currentMaxSpeed, Shunting.Shunting.MaxSpeed);
                }

                // Connections allocated for shunting are capped at the shunting speed before this
                // check.
                if (BrakingDistance(CurrentSpeed, currentMaxSpeed) > dy) {
                    MinSpeedOrLesser(currentMaxSpeed);
                }

                dy += SegmentsInLookahead.Length(i);
            }

            return minSpeed;
        }

        private Shunting.Shunting.StopMode ShallStopBesideTrain() {
            if (!(Head is Track)) {
                return Shunting.Shunting.StopMode.NONE;
            }

            // Only a head track in shunting state that has a Shunting object can make the train
            // stop beside another.
            if (Head.AllocationState != Node.State.Shunting || (Head as Track).Shunting == null) {
                return Shunting.Shunting.StopMode.NONE;
            }

            return (Head as Track).Shunting.ShallStopBesideTrain(this);
        }

        private bool ShallStopInStation(List<Node> nodesAhead) {
            foreach (var node in nodesAhead) {
                if (node.ShallTrainStopHere(this, null) == StopReason.Station)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// With stopToReverse the Reversing reason makes ComputeTargetSpeed brake to zero;
        /// otherwise the reversal waits until the speed drops below the threshold on its own.
        /// </summary>
        public void ReverseAsap(bool stopToReverse = false) {
            if (stopToReverse) {
                StopReasons.Add(StopReason.Reversing);
                StopAndReverse = true;
            } else {
                ReverseOnceStopped = true;
            }
        }

        /// <summary>
        /// Does nothing when the value is unchanged or CanReverse refuses. While game time is
        /// stopped the reversal is attempted at once.
        /// </summary>
        public void ToggleReverse(bool state) {
            if (state == ReverseOnceStopped) return;
            if (!CanReverse()) return;

            ReverseOnceStopped = state;
            BoardTrain?.RedrawVehicles();

            // if executed in construction mode, just reverse immediately
            if (!Ctx.Deps.GameControllers.TimeController.IsTimeRunning()) {
                TryReverseNow();
            }
        }

        /// <summary>
        /// The first node is skipped because it has no predecessor; every other node counts when it
        /// is an unallocated semaphore facing the node before it.
        /// </summary>
        private static IEnumerable<Semaphore> SemaphoresAhead(List<Node> nodesAhead) =>
            nodesAhead
                .Where((node, i) => {
                    if (i == 0) {
                        return false;
                    }

                    return node is Semaphore semaphore &&
                           semaphore.ActingFrom == nodesAhead[i - 1] &&
                           semaphore.AllocationState != Node.State.Allocated;
                })
                .OfType<Semaphore>();

        /// <summary>
        /// Reverse occupiedNodes and position, but do not modify head
        /// </summary>
        private void ReverseNow() {
            // HeadPosition is converted so it measures the old rear end. On a single node, a 100 m
            // track with a 40 m train at 70 m gives 40 + 100 − 70 = 70. Across nodes, a 60 m train
            // with 20 m in the middle and the head 15 m in gives 60 − 20 − 15 = 25 on the old
            // tail.
            var oldHead = Head;
            var oldTowards = HeadsTowards;
            if (OccupiedNodes.Count == 1) {
                HeadPosition = Length + Head.Length - HeadPosition;
            } else {
                var lengthSum = OccupiedNodes
                    .Where((node, i) => i != 0 && i != OccupiedNodes.Count - 1)
                    .Sum(track => track.Length);
                HeadPosition = Length - lengthSum - HeadPosition;
            }

            ReverseVehicles();
            BoardTrain?.AnimateReverse();
            occupiedSegments.Reverse();
            // Update HeadsTowards after position change
            if (OccupiedNodes.Count > 0) {
                var newHead = OccupiedNodes.OfType<Connection>().First();
                if (OccupiedSegments.Count == 1)
                {
                    HeadsTowards = newHead.OppositePoint(HeadsTowards);
                }
                else
                {
                    var pointToFrom = OccupiedNodes.OfType<Point>().First();
                    HeadsTowards = newHead.OppositePoint(pointToFrom);
                }
                BoardTrain?.Refresh();
            }

            // HOTFIX: Tracking for signal towards change
            previousStoppingAt = null;

            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.TrainDirectionChanged, this, oldHead, oldTowards);
        }

        public void ReverseVehicles() {
            Vehicles.Reverse();
        }

        [DebugMethod]
        public void ReverseDebug() {
            ReverseNow();
        }

        /// <summary>
        /// A train that is not on board can be set to reverse only when it is not disposed and is a
        /// reuse train; on board, only the auto-block rule applies.
        /// </summary>
        public bool CanReverse() {
            if (!OnBoard) {
                return !Disposed && IsReuseType;
            }

            return CanReverseInAutoBlock();
        }

        /// <summary>
        /// A train alone in an auto block, or outside one, may reverse. In an allocated block none
        /// may. Otherwise only the train at the lowest key while heading start to end, or the train
        /// at the highest key while heading end to start, may.
        /// </summary>
        private bool CanReverseInAutoBlock() {
            if (!(Head is AutoBlock autoBlock)) {
                return true;
            }

            if (autoBlock.Trains.Count <= 1) {
                return true;
            }

            if (autoBlock.AllocationState == Node.State.Allocated) {
                // Can't (spawn and) reverse inside allocated AutoBlock - might be locked from both directions by 
                // someone else
                return false;
            }

            var firstTrain = autoBlock.TrainInBlock.OrderBy(p => p.Key).Where(p => p.Value != null).First().Value;
            if (firstTrain == this) {
                return autoBlock.TrainDirection(firstTrain) == Connection.Direction.StartToEnd;
            }

            var secondTrain = autoBlock.TrainInBlock.OrderBy(p => -p.Key).Where(p => p.Value != null).First().Value;
            return secondTrain == this && autoBlock.TrainDirection(secondTrain) == Connection.Direction.EndToStart;
        }

        /// <summary>
        /// Requires a standing train of at least two vehicles on a single connection other than an
        /// auto block, with a locomotive at one end of the consist.
        /// </summary>
        public bool CanDetachLocomotive() {
            if (!OnBoard) {
                return false;
            }
            if (CurrentSpeed > 0) {
                return false;
            }
            if (Vehicles.Count < 2) {
                return false;
            }
            if (Head != Tail) {
                return false;
            }
            if (Head is AutoBlock) {
                return false;
            }
            if (Vehicles.First() is Locomotive) {
                return true;
            }
            if (Vehicles.Last() is Locomotive) {
                return true;
            }
            return false;
        }

        public bool CanToggleShunting() {
            if (!OnBoard) return false;

            return true;
        }

        public void ToggleShunting() {
            if (!CanToggleShunting()) {
                return;
            }

            // Entering shunting while a station visit is still open shows a dialog instead, whose
            // confirm button removes that visit from the actual visits.
            if (OperationMode == OperationMode.Regular) {
                if (ActualVisits.Count > 0 && !LastVisited.Departed) {
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(UiTableReference, "shunting_ongoing_stop_title")
                        .WithText(UiTableReference, "shunting_ongoing_stop_text")
                        .WithButton(UiTableReference, "shunting_ongoing_stop_okay", () => {
                            ActualVisits.Remove(LastVisited);
                        })
                        .WithButton(UiTableReference, "modal_button_cancel")
                        .Show();
                    return;
                }
            } else {
                // Leaving shunting while held at a signal with a station stop in the lookahead
                // orders a reversal and sets the speed to 0.1 m/s.
                if (StopReasons.Contains(StopReason.Semaphore) && ShallStopInStation(SegmentsInLookahead.Nodes)) {
                    ReverseAsap();
                    CurrentSpeed = 0.1f;
                }
            }

            BoardTrain.ForceRedraw();
        }

        /// <summary>
        /// Reschedule the whole train visits times, keeping current stop duration. Used for shifts and routing editor.
        /// Emits TrainScheduleChanged event
        /// </summary>
        public void ChangeArrivalTimes(TimeSpan newTime) {
            if (ScheduledVisits.Count == 0) {
                return;
            }

            // Every visit is shifted by the same offset with its stop length kept, and one event
            // fires per visit. For example, moving a first arrival from 08:00 to 08:15 turns a
            // visit at 08:30–08:32 into 08:45–08:47.
            var offset = newTime.Subtract(FirstScheduled.From);
            var oldTerminus = ScheduledVisits.LastOrDefault()?.To;
            foreach (var visit in ScheduledVisits) {
                var currentDuration = visit.StopDuration;
                visit.From = visit.From.Add(offset);
                visit.To = visit.From.Add(currentDuration);
                Ctx.Deps.EventManager.TriggerTrainScheduleChanged(this, new[] { visit }, oldTerminus);
            }
        }

        public override string ToString() {
            return "Train#" + ReportingNumber + ":" + Uuid;
        }

        /// <summary>
        /// Find n-th (1-based) visit to given station.
        /// E.g. at yard station, train might arrive twice
        /// </summary>
        /// <returns>1-based ordinal number</returns>
        public int SameStationVisitOrdinalNumber(StationVisit stationVisit) {
            // Returns -1 for a visit that was never made. For actual visits A,B,A, the second A
            // returns 1 + 1 = 2.
            if (!ActualVisits.Contains(stationVisit)) {
                return -1;
            }

            return 1 + ActualVisits.TakeWhile(visit => !visit.Equals(stationVisit))
                       .Count(visit => visit.Station == stationVisit.Station);
        }

        public void ClearOccupiedNodes() {
            occupiedSegments.Clear();
        }

        #region Methods used in routing editor

        /// <summary>
        /// Adds visit to the end of schedule
        /// </summary>
        public void AddScheduledVisit(StationVisit stationVisit) {
            scheduledVisits.Add(stationVisit);
            ScheduledVisitsUpdated();
        }

        /// <summary>
        /// Moves a stationVisit up or down in the schedule
        /// </summary>
        public void ChangeScheduledVisitsOrder(StationVisit stationVisitToMove, bool hasToMoveUp) {
            // Moves the visit by one place; a list of one entry, or a visit already at the
            // relevant end, is left as it is.
            if (scheduledVisits.Count <= 1) return;

            var indexToMove = scheduledVisits.IndexOf(stationVisitToMove);
            if (hasToMoveUp) {
                if (indexToMove == 0) return;
                scheduledVisits.Remove(stationVisitToMove);
                scheduledVisits.Insert(indexToMove - 1, stationVisitToMove);
            }
            else {
                if (indexToMove == scheduledVisits.Count - 1) return;
                scheduledVisits.Remove(stationVisitToMove);
                scheduledVisits.Insert(indexToMove + 1, stationVisitToMove);
            }
            ScheduledVisitsUpdated();
        }

        /// <summary>
        /// Removes stationVisit from visits
        /// </summary>
        /// <param name="stationVisit"></param>
        public void RemoveScheduledVisit(StationVisit stationVisit) {
            scheduledVisits.Remove(stationVisit);
            ScheduledVisitsUpdated();
        }

        /// <summary>
        /// Replaces stationVisit by newVisit
        /// </summary>
        public void ReplaceScheduledVisit(StationVisit stationVisit, StationVisit newVisit) {
            // Changes only the private list and recomputes NextStationVisits directly, without
            // reassigning the public ScheduledVisits field.
            var index = scheduledVisits.IndexOf(stationVisit);
            if (index == -1) return;
            scheduledVisits[index] = newVisit;
            ComputeNextVisits();
        }

        /// <summary>
        /// Builds a schedule from a run, rounding times up to whole minutes. Non-stop visits get
        /// only an arrival time; others get arrival, departure and the terminus flag.
        /// </summary>
        public void CreateScheduleFromRun(List<StationVisit> prototypeActualVisits) {
            scheduledVisits.Clear();
            foreach (var visit in prototypeActualVisits) {
                if (visit.NonStop) {
                    scheduledVisits.Add(new StationVisit(
                        TimeController.CeilToNextMinute(visit.From, TimeSpan.Zero),
                        visit.Station,
                        visit.Platform));
                }
                else {
                    scheduledVisits.Add(new StationVisit(
                        TimeController.CeilToNextMinute(visit.From, TimeSpan.Zero),
                        TimeController.CeilToNextMinute(visit.To, TimeSpan.Zero),
                        visit.Station,
                        visit.Platform,
                        visit.Terminus));
                }
                ScheduledVisitsUpdated();
            }
        }

        private void ScheduledVisitsUpdated() {
            ScheduledVisits = scheduledVisits;
            ComputeNextVisits();
        }

        public int ScheduledVisitOrdinal(StationVisit stationVisit) {
            return scheduledVisits.IndexOf(stationVisit);
        }

        /// <summary>
        /// Waiting For the Train reused after rejecting contract, 
        /// mark as AdHoc to get extra prize and continue playing
        /// </summary>
        public void ContractRejected() {
            // The train type is copied from the contract before ContractLeg is cleared, because
            // the leg is the only source for it; stop reasons, shunting queue and schedule are
            // emptied so the train runs unscheduled.
            AdHoc = true;
            trainType = ContractLeg.Contract.TrainType;
            scheduledVisits.Clear();
            ScheduledVisitsUpdated();
            StopReasons.Clear();
            IsWaitingToBeSpawned = false;
            ShuntingQueue.Clear();

            ContractLeg = null;
            if (BoardTrain != null) {
                BoardTrain?.ForceRedraw();
                BoardTrain?.Refresh();
                BoardTrain?.RedrawVehicles();
            }
        }

        #endregion

        public bool IsAttentionNeeded() {
            if (!OnBoard) {
                return true;
            }

            if (StopReasons.Count == 0) {
                return false;
            }

            if (GoingToCoachYard) {
                // Automation will take care of sending it to Coach Yard
                return false;
            }

            // Only the first reason that the set yields decides the result, even when several
            // reasons are set. A train that is not on board always needs attention.
            switch (StopReasons.First()) {
                case StopReason.Semaphore:
                    // Dark Streets don't count
                    if (StoppingAt == null || StoppingAt.AutoRouteQueue.Count == 0) {
                        return true;
                    }

                    break;
                case StopReason.AutoBlock:
                    return true;
                case StopReason.Station:
                    var lastVisit = LastVisited;
                    if (lastVisit == null || FinishedSchedule) {
                        return false;
                    }

                    // A station stop needs attention only while the visit is open, departure is
                    // due within MinutesToHardAlert (zero or negative when already late), and the
                    // path ahead is not yet allocated.
                    var minutesTillExpectedDeparture = (lastVisit.To - Ctx.Deps.GameControllers.TimeController.CurrentTime).TotalMinutes;

                    // Will display station stop only when ready to depart but not in danger
                    if (!lastVisit.Departed // Not stopped
                        && minutesTillExpectedDeparture <= TrainMetrics.MinutesToHardAlert // Actually might be 0 or negative number,
                        && HeadsTowards.AllocationState != Node.State.Allocated
                    ) {
                        return true;
                    }

                    return false;
                case StopReason.Train:
                    return true;
                case StopReason.IncompleteSchedule:
                    return true;
                case StopReason.UnfinishedTrial:
                    return true;
                case StopReason.DestinationCoachYard:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The copy gets a new uuid, visit times shifted by offset and rounded up to whole minutes,
        /// and vehicles deep-copied from the contract composition or this train's own. It is not a
        /// prototype and starts with zero distance.
        /// </summary>
        public Train CreateCopy(string reportingNumber, TimeSpan offset) {
            return new Train(
                uuid: null,
                reportingNumber: reportingNumber,
                maxSpeed: MaxSpeed,
                visits: ScheduledVisits.Select(visit => new StationVisit(
                    TimeController.CeilToNextMinute(visit.From, offset),
                    TimeController.CeilToNextMinute(visit.To, offset),
                    visit.Station,
                    visit.Platform,
                    visit.Terminus
                ){
                    RelativeTimes = visit.RelativeTimes
                }).ToList(),
                vehicles: Vehicle.DeepCopy(ContractLeg?.Contract.TrainComposition ?? Vehicles),
                isPrototype: false,
                contractLeg: ContractLeg,
                distanceTravelled: 0
            ) {
                Destination = Destination,
                Origin = Origin,
                StableAtTerminus = StableAtTerminus
            };
        }

        public void OnPrimaryAction() {
            if (Ctx.Deps.ConstructionController.InConstructionMode) {
                return;
            }

            // A pending reuse confirmation for the train whose previous leg is this one takes the
            // click; otherwise the train's bottom bar opens.
            if (Ctx.Deps.PlaceableController
                .GetPlaceablesOfType<TrainReuseConfirmationPlaceable>()
                .SingleOrDefault(placeable => placeable.Train.PreviousLegTrain == this) is { } reuseConfirmation) {
                reuseConfirmation.OnPointerClick();
                return;
            }
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(this));
        }

        /// <summary>
        /// Stops the train on user request
        /// </summary>
        public void Stop() {
            // The change event fires only when User was not already set; Start below mirrors this
            // and fires only when User was actually removed.
            HashSet<StopReason> oldReasons = StopReasons.ToHashSet();
            if (!StopReasons.Add(StopReason.User)) {
                return;
            }
            Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(this, oldReasons, true);
        }

        /// <summary>
        /// Releases the user requested stop
        /// </summary>
        public void Start() {
            HashSet<StopReason> oldReasons = StopReasons.ToHashSet();
            if (!StopReasons.Remove(StopReason.User)) {
                return;
            }

            Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(this, oldReasons, true);
        }

        /// <summary>
        /// Should be used when you want to serialize Train on its own <br/>
        /// Doesn't store the train itself so when loaded,
        /// the train will be taken from repository, if it exists 
        /// </summary>
        [Serializable]
        public class SavedTrainReference {
            /// <summary>
            /// Only the uuid is stored; a reference built from null keeps it null, so
            /// IsNullReference is true and Load returns null.
            /// </summary>
            private readonly string uuid;

            private SavedTrainReference() { }

            public SavedTrainReference(Train train) {
                if (train == null) {
                     return;
                }

                uuid = train.Uuid;
            }

            /// <summary>
            /// Returns whatever the repository holds under this uuid when called, not the train the
            /// reference was built from.
            /// </summary>
            public Train Load() {
                if (uuid == null) {
                    return null;
                }

                return Ctx.Deps.TrainRepository.GetTrainByUuid(uuid);
            }

            public bool IsNullReference => uuid == null;
        }
    }
}

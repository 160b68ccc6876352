/*
 * Models a coach yard: a rail node beside a station that holds trains per train type, decides
 * whether trains stop in it or are removed from it, and releases stabled trains automatically
 * ahead of their first scheduled departure. Arriving trains are appended to per-type lists, and a
 * departing train's head takes one entry back out. IsTrainToDispatch checks each candidate against
 * the outlet, the per-type settings and a time window. FillInspectedCoachYards builds the lookups
 * of yards able to dispatch. SavedCoachYardState stores the dispatch settings and the station
 * link, and restores them on load, filling in missing train types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Game
{
    public class CoachYard : Connection, IConnectionBoundToStation, IConfigTransferable, IMovable, ISpotConnection, IFocusViewModel
    {
        /// <summary>
        /// The track-end point is always the entry point plus this offset when built through
        /// CoachYardEndPoints, so the yard's two end points differ by this fixed vector.
        /// </summary>
        private static readonly Vector2 trackEndGridPointOffset = new Vector2(20000f, 20000f);

        /// <summary>
        /// Lower bound enforced by SavedCoachYardState.Load: any loaded advance shorter than this
        /// is raised to it.
        /// </summary>
        public static readonly TimeSpan MinimalAdvance = TimeSpan.FromMinutes(1);

        
        public const int MaxDistFromStation = 7;
        
        public override float Length => 1200f;
        
        public Vector2 TrackEndGridPoint => EndPointGridPoints[1];

        public Vector2 SpotGridPoint => Entry.GridPoint;

        public override bool Discontinuity => true;

        public int MaxDistanceFromStation => MaxDistFromStation;

        public BoardCoachYard BoardCoachYard => (BoardCoachYard) BoardNode;

        private Station station;

        /// <summary>
        /// The setter links both ways by assigning this yard to a non-null station's CoachYard
        /// before storing it. Setting null, or replacing the station, leaves the previous station's
        /// CoachYard untouched; Load clears that reference itself.
        /// </summary>
        public Station Station
        {
            get => station;
            set
            {
                if (value != null)
                {
                    value.CoachYard = this;
                }

                station = value;
            }
        }
        
        /// <summary>
        /// Single throws unless the entry has exactly one Track among its connections, so this is
        /// only valid once the yard is wired to one track.
        /// </summary>
        public Track Outlet
        {
            get
            {
                return Entry.Connections.OfType<Track>().Single();
            }
        }

        public CoachYardEntry entry;
        
        /// <summary>
        /// Cached after the first lookup. FindEntry yields null when no end point is a
        /// CoachYardEntry, and SingleOrDefault throws if there are several. Destroy resets the
        /// cache so the entry is searched again.
        /// </summary>
        public CoachYardEntry Entry
        {
            get
            {
                if (entry == null)
                {
                    entry = FindEntry();
                }
                
                return entry;
            }
        }
        
        private CoachYardEntry FindEntry()
        {
            return EndPoints.OfType<CoachYardEntry>().SingleOrDefault();
        }

        /// <summary>
        /// Set only by SavedCoachYardState.Load, and only when the save carried per-type train
        /// counts.
        /// </summary>
        public bool TrainsRestoredFromCounts { get; set; }
        
        /// <summary>
        /// The constructor gives every TrainType value an empty list, so indexing by a train's type
        /// does not throw for yards built here. Load adds URBAN and REG lists when they are
        /// missing.
        /// </summary>
        public Dictionary<TrainType, List<Train.Train>> StabledTrains = new();

        /// <summary>
        /// Also true when the dictionary itself is empty, because All over no pairs is true.
        /// </summary>
        public bool Empty => StabledTrains.All(pair => pair.Value.Count == 0);

        /// <summary>
        /// All four types start disabled. PasteConfig and Load replace the whole dictionary rather
        /// than editing entries.
        /// </summary>
        public Dictionary<TrainType, bool> AutoDispatchingEnabled = new()
        {
            { TrainType.COMMUTER, false },
            { TrainType.URBAN, false },
            { TrainType.IC, false },
            { TrainType.REG, false },
        };

        public Dictionary<TrainType, TimeSpan> AutoDispatchingAdvance = new()
        {
            { TrainType.COMMUTER, TimeSpan.FromMinutes(5) },
            { TrainType.URBAN, TimeSpan.FromMinutes(5) },
            { TrainType.IC, TimeSpan.FromMinutes(5) },
            { TrainType.REG, TimeSpan.FromMinutes(5) }
        };
        
        public override string GetNamePrefix()
        {
            return "Coach Yard";
        }

        public override BoardConnection BoardConnection => BoardCoachYard;

        private CoachYard(Vector2[] endPointGridPoints) : base(endPointGridPoints)
        {
            foreach (TrainType trainType in Enum.GetValues(typeof(TrainType)))
            {
                StabledTrains[trainType] = new List<Train.Train>();
            }
        }

        public CoachYard(Vector2 entryGridPoint, BoardCoachYard boardCoachYard) : this(CoachYardEndPoints(entryGridPoint))
        {
            BoardNode = boardCoachYard;
            MaxSpeedIdx = Speeds.Count - 1;
        }

        /// <summary>
        /// Balanced without a station or when the station's stabling is balanced. It is critical
        /// when COMMUTER or IC has a negative stabling balance and the yard holds at most one train
        /// of that type. For example, Stabling[COMMUTER] = -2 with one commuter stabled gives
        /// CRITICALLY_IMBALANCED. Any other imbalance, including URBAN or REG shortfalls, is
        /// IMBALANCED.
        /// </summary>
        public Balance Balance {
            get
            {
                if (Station == null)
                {
                    return Balance.BALANCED;
                }
                if (Station.ContractBalances.IsStablingBalanced)
                {
                    return Balance.BALANCED;
                }
                
                if (Station.ContractBalances.Stabling[TrainType.COMMUTER] < 0 && StabledTrains[TrainType.COMMUTER].Count <= 1)
                {
                    return Balance.CRITICALLY_IMBALANCED;
                }
                if (Station.ContractBalances.Stabling[TrainType.IC] < 0 && StabledTrains[TrainType.IC].Count <= 1)
                {
                    return Balance.CRITICALLY_IMBALANCED;
                }
				return Balance.IMBALANCED;
            }
        }
        
        public Vector3 Position => BoardNode.Position;
        
        /// <summary>
        /// A train is stabled unless it is an URBAN train on a REJECTED contract. A train without a
        /// contract leg compares null to URBAN, so it is stabled. Trains is cleared whether or not
        /// the train was stabled. The board refresh is skipped when no game controllers exist.
        /// </summary>
        public void WholeTrainArrived(Train.Train train)
        {
            if (train.ContractLeg?.Contract.TrainType != TrainType.URBAN ||
                                               train.ContractLeg?.Contract.Status != ContractStatus.REJECTED)
            {
                StabledTrains[train.TrainType].Add(train);
            }
            Trains.Clear();
            
            if (Ctx.Deps.GameControllers == null)
            {
                return;
            }
            
            BoardCoachYard.Refresh();   
        }
        
        /// <summary>
        /// Returns before touching any state when no game controllers exist. Otherwise it chooses
        /// which stabled train the departure consumes. For REG, that is the previous-leg train if
        /// stabled, then the train itself, otherwise nothing. For other types, it is the train
        /// itself if stabled, else the first stabled train of its type, which is null when the list
        /// is empty.
        /// </summary>
        public void TrainHeadDeparted(Train.Train train)
        {
            if (Ctx.Deps.GameControllers == null)
            {
                return;
            }
            Train.Train trainToRemove = train.TrainType switch
            {
                TrainType.REG when StabledTrains[train.TrainType].Contains(train.PreviousLegTrain) => train
                    .PreviousLegTrain,
                TrainType.REG when StabledTrains[train.TrainType].Contains(train) => train,
                TrainType.REG => null,
                _ => StabledTrains[train.TrainType].Contains(train)? train:StabledTrains[train.TrainType].FirstOrDefault()
            };

            if (trainToRemove == null)
            {
                return;
            }
            Trains.Clear();
            
            StabledTrains[train.TrainType].Remove(trainToRemove);
            // A different stabled train was consumed in place of the departing one, so its
            // occupied nodes are released.
            if (trainToRemove != train)
            {
                trainToRemove.ClearOccupiedNodes();
            }
            
            BoardCoachYard.Refresh();
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedCoachYardState(this);
        }
        
        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }
        
        [Serializable]
        public class SavedRailNetworkData : SavedRailNetworkData<CoachYard>
        {
            private SavedRailNetworkData() { }

            public SavedRailNetworkData(CoachYard coachYard) : base(coachYard) { }

            /// <summary>
            /// Goes through the private constructor with the saved end points, so BoardNode and
            /// MaxSpeedIdx are not set here, unlike the public constructor.
            /// </summary>
            public override Node Create()
            {
                return new CoachYard(endPointGridPoints);
            }
        }

        /// <summary>
        /// The base decision takes precedence, and a train whose tail is already inside the yard
        /// passes through. Exit-capable trains pass, except URBAN, and REG before
        /// RegCoachYardStabling is researched, which stop at the track end. Other trains stop at
        /// the track end if they are a detachment; otherwise prototypes report UnfinishedTrial and
        /// the rest IncompleteSchedule.
        /// </summary>
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            StopReason baseResult = base.ShallTrainStopHere(train, previousNode);
            if (baseResult != StopReason.NoStop)
            {
                return baseResult;
            }

            if (train.Tail is CoachYard)
            {
                return StopReason.NoStop;
            }
            
            bool isPrototype = train.IsPrototype;
            return (train.CanExitBoard) switch
            {
                true when train.TrainType == TrainType.URBAN => StopReason.TrackEnd,
                true when train.TrainType == TrainType.REG && !Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegCoachYardStabling) =>
                    StopReason.TrackEnd,
                true => StopReason.NoStop,
                false when train.DetachmentOf != null => StopReason.TrackEnd,
                false when isPrototype => StopReason.UnfinishedTrial,
                false when !isPrototype => StopReason.IncompleteSchedule,
            };
        }

        /// <summary>
        /// A train is disposed only when it lies wholly inside the yard (head and tail both this
        /// node) and is not heading back toward the entry.
        /// </summary>
        public override bool ShallDisposeTrain(Train.Train train)
        {
            if (train.Head != this)
            {
                return false;
            }

            if (train.Head != train.Tail)
            {
                return false;
            }

            if (train.HeadsTowards is CoachYardEntry)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs the type's flag on and at least one stabled train. The indexers throw for a type
        /// missing from either dictionary.
        /// </summary>
        private bool IsAutoDispatchingPossible(TrainType trainType)
        {
            if (!AutoDispatchingEnabled[trainType])
            {
                return false;
            }
            
            if (StabledTrains[trainType].Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null means the train is outside auto-dispatch: unknown type, automation off, no reuse
        /// leg, or a REG train whose previous-leg train is not stabled here. False means it is
        /// eligible but blocked now, by an occupied outlet, a disabled type or an empty stock. The
        /// checks run in the order written, so a busy outlet returns false before the null cases
        /// are examined.
        /// </summary>
        public bool? IsTrainToDispatch(Train.Train train, TimeSpan currentTime)
        {
            switch (train.TrainType)
            {
                case TrainType.COMMUTER:
                case TrainType.URBAN:
                case TrainType.IC:
                case TrainType.REG:
                    break;
                default:
                    return null;
            }

            if (Outlet.AllocationState != global::Game.Railroad.Node.State.Free)
            {
                return false;
            }

            if (!IsAutoDispatchingPossible(train.TrainType))
            {
                return false;
            }
            
            if (train.AutomationDisabled)
            {
                return null;
            }

            if (train.ContractLeg?.IsReuseType != true)
            {
                return null;
            }
            
            if (train.TrainType == TrainType.REG && !StabledTrains[TrainType.REG].Contains(train.PreviousLegTrain))
            {
                return null;
            }

            // Strict comparison. With a 5-minute advance at 08:00, a departure at 08:04 returns
            // true and one at exactly 08:05 returns false.
            return train.FirstScheduled.From < currentTime + AutoDispatchingAdvance[train.TrainType];
        }

        /// <summary>
        /// Rebuilds both lookups from scratch each call. A yard with a station enters the station
        /// map if any of its types can be auto-dispatched.
        /// </summary>
        public static void FillInspectedCoachYards(IEnumerable<CoachYard> sourceCoachYards, Dictionary<TrainType, HashSet<CoachYard>> inspectedCoachYardsByTrainType, Dictionary<global::Game.Railroad.Station, CoachYard> stationToCoachYard)
        {
            // Indexes the four types directly, so the caller's dictionary must already hold a set
            // for each of them.
            inspectedCoachYardsByTrainType[TrainType.COMMUTER].Clear();
            inspectedCoachYardsByTrainType[TrainType.URBAN].Clear();
            inspectedCoachYardsByTrainType[TrainType.IC].Clear();
            inspectedCoachYardsByTrainType[TrainType.REG].Clear();
            stationToCoachYard.Clear();
            foreach (CoachYard coachYard in sourceCoachYards)
            {
                if (coachYard.IsAutoDispatchingPossible(TrainType.COMMUTER))
                {
                    inspectedCoachYardsByTrainType[TrainType.COMMUTER].Add(coachYard);
                    // With several yards sharing one station, the last qualifying yard in
                    // sourceCoachYards wins the mapping.
                    if (coachYard.Station != null) stationToCoachYard[coachYard.Station] = coachYard;

                }
                if (coachYard.IsAutoDispatchingPossible(TrainType.URBAN))
                {
                    inspectedCoachYardsByTrainType[TrainType.URBAN].Add(coachYard);
                    if (coachYard.Station != null) stationToCoachYard[coachYard.Station] = coachYard;
                }
                if (coachYard.IsAutoDispatchingPossible(TrainType.IC))
                {
                    inspectedCoachYardsByTrainType[TrainType.IC].Add(coachYard);
                    if (coachYard.Station != null) stationToCoachYard[coachYard.Station] = coachYard;
                }
                if (coachYard.IsAutoDispatchingPossible(TrainType.REG))
                {
                    inspectedCoachYardsByTrainType[TrainType.REG].Add(coachYard);
                    if (coachYard.Station != null) stationToCoachYard[coachYard.Station] = coachYard;
                }
            }
        }

        /// <summary>
        /// Pairs with FillInspectedCoachYards. It reads the same four keys, and any missing one
        /// throws.
        /// </summary>
        public static bool AreCoachYardsToInspect(Dictionary<TrainType, HashSet<CoachYard>> coachYardsByTrainType)
        {
            return coachYardsByTrainType[TrainType.COMMUTER].Count > 0
                   || coachYardsByTrainType[TrainType.URBAN].Count > 0
                   || coachYardsByTrainType[TrainType.IC].Count > 0
                   || coachYardsByTrainType[TrainType.REG].Count > 0;
        }

        /// <summary>
        /// Sweeps the timetable to create the smallest stock that never runs out. Each train
        /// starting at this station takes one train at its first departure, and each train ending
        /// here returns one a minute after its last arrival. Trains of other types, or with no
        /// first or last stop, are skipped. Station must be non-null, since Equals is called on it.
        /// </summary>
        public void InitEnoughTrains(IEnumerable<Train.Train> trains)
        {
            TimeSpan delta = TimeSpan.FromMinutes(1);
            var dct = new Dictionary<TrainType, List<TrainNumberChange>>
            {
                { TrainType.COMMUTER, new List<TrainNumberChange>() },
                { TrainType.URBAN , new List<TrainNumberChange>()},
                { TrainType.IC, new List<TrainNumberChange>() },
                { TrainType.REG, new List<TrainNumberChange>() },
            };
            foreach (Train.Train t in trains)
            {
                if (dct.ContainsKey(t.TrainType) == false)
                {
                    continue;
                }
                List<TrainNumberChange> changes = dct[t.TrainType];

                if (Station.Equals(t.FirstScheduled?.Station))
                {
                    changes.Add(new TrainNumberChange(t.FirstScheduled.From, -1));
                }

                if (Station.Equals(t.LastScheduled?.Station))
                {
                    // The one-minute delay keeps a train arriving at an instant from serving a
                    // departure at that same instant.
                    changes.Add(new TrainNumberChange(t.LastScheduled.To + delta, +1));
                }
            }
            foreach ((TrainType key, List<TrainNumberChange> value) in dct)
            {
                // Sorting by instant, then change, places a -1 before a +1 at equal times.
                value.Sort();
                // Assuming that no train is blocked by another train
                // no train is waiting for an input permission
                // ... etc
                int current = 0;
                int trainNumberOverall = 0;
                foreach (TrainNumberChange t in value)
                {
                    current += t.change;
                    // Tracks the lowest running total, starting at 0. For departures at 08:00 and
                    // 08:10 and a return at 08:06, the totals are -1, 0 and -1, so the minimum is
                    // -1 and one train is created.
                    trainNumberOverall = Math.Min(current, trainNumberOverall);
                }
                
                for (int i = 0; i < -trainNumberOverall; i++)
                {
                    Ctx.Deps.GameControllers.TrainController.CreateECSTrain(key, this);
                }
            }
        }
        
        /// <summary>
        /// One timed change in stabled count used by InitEnoughTrains. Ordering by instant and then
        /// by change keeps simultaneous events pessimistic: a departure is counted before a return.
        /// </summary>
        private class TrainNumberChange : IComparable<TrainNumberChange>
        {
            private readonly TimeSpan instant;
            public readonly int change;

            public TrainNumberChange(TimeSpan instant, int change)
            {
                this.instant = instant;
                this.change = change;
            }
            
            public int CompareTo(TrainNumberChange other)
            {
                if (ReferenceEquals(this, other))
                {
                    return 0;
                }

                if (other == null)
                {
                    return 1;
                }

                int instantComparison = instant.CompareTo(other.instant);
                if (instantComparison != 0)
                {
                    return instantComparison;
                }   
                
                return change.CompareTo(other.change);
            }
        }

        /// <summary>
        /// Copies the dictionaries so the source and target yards do not share them. Stabled trains
        /// and the station link are not pasted. The cast throws for other state types, which
        /// IsConfigTransferable screens out.
        /// </summary>
        public void PasteConfig(ISavedNodeState savedState)
        {
            SavedCoachYardState savedCoachYardState = (SavedCoachYardState) savedState;
            AutoDispatchingEnabled = new Dictionary<TrainType, bool>(savedCoachYardState.AutoDispatchingEnabled);
            AutoDispatchingAdvance = new Dictionary<TrainType, TimeSpan>(savedCoachYardState.AutoDispatchingAdvance);
        }

        public bool IsConfigTransferable(ISavedNodeState savedState)
        {
            return savedState is SavedCoachYardState;
        }

        public IEnumerable<IConfigTransferable> NeighboursForConfigPaste()
        {
            return null;
        }
        
        
        /// <summary>
        /// The yard is taken out of the repository before its end points change and added back
        /// afterwards. The existing end-point array is updated in place, and Destroyed is cleared
        /// so a destroyed yard can be placed again.
        /// </summary>
        public void MoveTo(Vector2 gridPoint)
        {
            if (Ctx.Deps.NodeRepository.Contains(this))
            {
                Ctx.Deps.NodeRepository.RemoveNode(this);
            }

            var endPointGridPoints = CoachYardEndPoints(gridPoint);
            EndPointGridPoints[0] = endPointGridPoints[0];
            EndPointGridPoints[1] = endPointGridPoints[1];
            SetName(gridPoint.x, gridPoint.y);

            Ctx.Deps.NodeRepository.AddNode(this);

            Destroyed = false;
        }

        private static Vector2[] CoachYardEndPoints(Vector2 entryGridPoint)
        {
            return new[] { entryGridPoint, entryGridPoint + trackEndGridPointOffset };
        }

        /// <summary>
        /// True when an active COMMUTER or IC contract has a keep or reuse leg. Otherwise it falls
        /// back to scheduled COMMUTER or IC trains of keep or reuse type.
        /// </summary>
        public static bool OldUse()
        {
            if (!Ctx.Deps.ContractController.ActiveContracts.Any(c =>
                    c.TrainType is TrainType.COMMUTER or TrainType.IC &&
                    c.Legs.Any(l => l.IsKeepType || l.IsReuseType)))
            {
                return Ctx.Deps.Timetable.GetScheduledTrains()
                    .Any(t => t.TrainType is TrainType.COMMUTER or TrainType.IC && (t.IsKeepType || t.IsReuseType));
            }

            return true;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Drops the cached entry so a later Entry access searches the end points again.
            entry = null;
        }
    }

    [Serializable]
    public class SavedCoachYardState : SavedConnectionState
    {
        /// <summary>
        /// Never filled by the constructor, so it is only non-null when read from saved data; Load
        /// turns these counts into trains.
        /// </summary>
        public Dictionary<TrainType, int> StoredTrainsCount;
        
        public Dictionary<TrainType, bool> AutoDispatchingEnabled;
        
        public Dictionary<TrainType, TimeSpan> AutoDispatchingAdvance;
        
        public SavedStationReference Station;

        private SavedCoachYardState() { }

        public SavedCoachYardState(CoachYard coachYard) : base(coachYard)
        {
            // Holds the yard's own dictionaries by reference, not copies, and Load hands them back
            // the same way.
            AutoDispatchingEnabled = coachYard.AutoDispatchingEnabled;
            AutoDispatchingAdvance = coachYard.AutoDispatchingAdvance;
            Station = new SavedStationReference(coachYard.Station);
        }

        /// <summary>
        /// The base state loads first. After that, Load rebuilds stabled trains from saved counts,
        /// applies the dispatch settings with the minimum advance, adds defaults for missing URBAN
        /// and REG entries, inherits BuiltFromInventory from the entry, and finally relinks the
        /// station.
        /// </summary>
        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);

            if (toNode is not CoachYard coachYard)
            {
                return;
            }
            
            if (StoredTrainsCount != null)
            {
                foreach ((TrainType trainType, int trainNumber) in StoredTrainsCount)
                {
                    if (trainType == TrainType.REG)
                    {
                        // REG trains numbers depend on contracts that are yet loaded at this
                        // point in time in this game. We can either somewhat streamline contract/stabling loading
                        // order or count underlying contracts at this point, but at least for the moment, instead of
                        // tidying-up loading order, we just throw away REG trains when legacy stabling numbers
                        // loading.
                        continue;
                    }
                    // Creates one train per stored count for this type; a count of zero or below
                    // creates none.
                    for (int i = 0; i < trainNumber; i++)
                    {
                        Ctx.Deps.GameControllers.TrainController.CreateECSTrain(trainType, coachYard);
                    }
                }
                coachYard.TrainsRestoredFromCounts = true;
            }

            coachYard.AutoDispatchingEnabled = AutoDispatchingEnabled;
            coachYard.AutoDispatchingAdvance = AutoDispatchingAdvance;

            // ToList snapshots the matches first, because writing to the dictionary while
            // enumerating it would throw. An advance of 30 seconds becomes 1 minute.
            foreach (KeyValuePair<TrainType, TimeSpan> kvp in
                     coachYard.AutoDispatchingAdvance.Where(kvp => kvp.Value < CoachYard.MinimalAdvance).ToList())
            {
                coachYard.AutoDispatchingAdvance[kvp.Key] = CoachYard.MinimalAdvance;
            }
            
            // Saved data may lack URBAN or REG entries. Each missing key gets the same default as
            // a newly built yard, so later indexers do not throw.
            if (!coachYard.StabledTrains.ContainsKey(TrainType.URBAN))
            {
                coachYard.StabledTrains[TrainType.URBAN] = new List<Train.Train>();
            }
            
            if (!coachYard.AutoDispatchingEnabled.ContainsKey(TrainType.URBAN))
            {
                coachYard.AutoDispatchingEnabled[TrainType.URBAN] = false;
            }

            if (!coachYard.AutoDispatchingAdvance.ContainsKey(TrainType.URBAN))
            {
                coachYard.AutoDispatchingAdvance[TrainType.URBAN] = TimeSpan.FromMinutes(5);
            }
            
            if (!coachYard.StabledTrains.ContainsKey(TrainType.REG))
            {
                coachYard.StabledTrains[TrainType.REG] = new List<Train.Train>();
            }
            
            if (!coachYard.AutoDispatchingEnabled.ContainsKey(TrainType.REG))
            {
                coachYard.AutoDispatchingEnabled[TrainType.REG] = false;
            }

            if (!coachYard.AutoDispatchingAdvance.ContainsKey(TrainType.REG))
            {
                coachYard.AutoDispatchingAdvance[TrainType.REG] = TimeSpan.FromMinutes(5);
            }

            // OR keeps the flag set if either the yard or its entry was built from inventory.
            coachYard.BuiltFromInventory |= coachYard.Entry.BuiltFromInventory;

            if (Station == null)
            {
                return;
            }

            // If the loaded station equals the current one, the existing object is kept and only
            // its back-reference refreshed. Otherwise the setter links the new station.
            Station oldStation = coachYard.Station;
            Station newStation = Station.Load();
            if (oldStation != null && Equals(newStation, oldStation))
            {   
                // Preserve reference if names match
                oldStation.CoachYard = coachYard;
                return;
            }
            
            // Otherwise, new station equals to station loaded with SavedStationReference's
            // name-based search
            coachYard.Station = newStation;
            // If the replaced station still points at this yard, that stale back-reference is
            // cleared.
            if (Equals(oldStation?.CoachYard, coachYard))
            {
                // Undo getter-invoked recurrent setting
                oldStation.CoachYard = null;
            }
        }
    }
}

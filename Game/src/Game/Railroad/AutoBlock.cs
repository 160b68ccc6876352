/*
 * Models a bent stretch of track divided into equal fixed-length blocks, recording which train
 * holds each block and which way each train runs. Whenever a train is added or moves,
 * RecalculateTrainPositions turns the train's head and tail into block indices and updates
 * TrainInBlock. On the same pass it ends the game on a collision, records the direction, fires
 * contact automation at the far block and refreshes the board node. CanEnter and
 * ShallTrainStopHere read that occupancy and traffic direction to admit trains only from the side
 * matching current traffic, and to stop a train before it runs into an occupied block. A single
 * optional accessory container is placed halfway along the line, and SavedRailNetworkData rebuilds
 * the block in two steps, Create then Link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class AutoBlock : Connection,
        INodeAccessoryHolder,
        IBendingConnection,
        IFocusViewModel
    {
        public char LevelChar;
        /// <summary>
        /// Single accessory container shared by every grid point of this block; null until created
        /// or assigned, so TrackAccessoryContainers yields zero or one item.
        /// </summary>
        private TrackAccessoryContainer? trackAccessoryContainer;

        /// <summary>
        /// Null BoardNode gives null; a BoardNode of another type makes the cast throw.
        /// </summary>
        public BoardAutoBlock? BoardAutoBlock =>
            (BoardAutoBlock)BoardNode;

        public override BoardConnection BoardConnection =>
            BoardAutoBlock;

        public List<Vector2> BendingGridPoints =>
            BendingLine.BendingGridPoints;

        public BendingLine BendingLine { get; private set; }

        public int BlocksCount { get; }

        public override bool Discontinuity => true;

        /// <summary>
        /// With no recorded trains the result is None; if all recorded directions agree it is that
        /// direction, and once a second, different direction turns up it is Both. For example, {A:
        /// StartToEnd, B: StartToEnd} gives StartToEnd, while {A: StartToEnd, B: EndToStart} gives
        /// Both.
        /// </summary>
        private Direction trafficDirection
        {
            get
            {
                if (TrainDirections.Count == 0)
                {
                    return Direction.None;
                }

                Direction before = Direction.None;
                foreach (Direction direction in TrainDirections.Values)
                {
                    if (direction != before)
                    {
                        if (before == Direction.None)
                        {
                            before = direction;
                        }
                        else
                        {
                            return Direction.Both;
                        }
                    }
                }

                return before;
            }
        }

        /// <summary>
        /// Every block has the same fixed length, so 3 blocks give 3000.
        /// </summary>
        public override float Length => BlockLength * BlocksCount;

        /// <summary>
        /// Keyed by block index 0 to BlocksCount - 1, with null meaning the block is free; the
        /// constructor creates every key, so indexing in range never throws.
        /// </summary>
        public Dictionary<int, Train.Train?> TrainInBlock { get; } =
            new Dictionary<int, Train.Train?>();

        /// <summary>
        /// Last direction computed for each train on this block; entries are dropped in
        /// AfterTrainRemoved.
        /// </summary>
        public readonly Dictionary<Train.Train, Direction> TrainDirections =
            new Dictionary<Train.Train, Direction>();

        private const float BlockLength = 1000f;

        /// <summary>
        /// The base connection gets only the first and last grid points as its endpoints, so the
        /// list must not be empty. The bending points are copied with ToList, and the block count
        /// is one fewer than BendingLine.GridLength.
        /// </summary>
        private AutoBlock(List<Vector2> bendingGridPoints)
            : base(
                new[]
                {
                    bendingGridPoints.First(),
                    bendingGridPoints.Last(),
                }
            )
        {
            BendingLine = new BendingLine()
            {
                BendingGridPoints = bendingGridPoints.ToList(),
            };
            BlocksCount = BendingLine.GridLength - 1;
            for (int i = 0; i < BlocksCount; i++)
            {
                TrainInBlock.Add(i, null);
            }
        }

        public AutoBlock(List<Vector2> bendingGridPoints,
            BoardAutoBlock? boardAutoBlock,
            char levelChar,
            bool active = true)
            : this(bendingGridPoints)
        {
            // Board node is attached before Active is set, so the board side exists when
            // activation state is applied.
            BoardNode = boardAutoBlock;
            LevelChar = levelChar;
            boardAutoBlock?.InitAutoBlock(bendingGridPoints.First());
            Active = active;
        }

        public IEnumerable<TrackAccessoryContainer>
            TrackAccessoryContainers =>
            new List<TrackAccessoryContainer?> { trackAccessoryContainer }
                .Where(ObjectUtils.NotNull);

        /// <summary>
        /// gridPoint is not used: the container is created on first call at the point half of
        /// GridLength along the route from the first endpoint, and later calls return that same
        /// container.
        /// </summary>
        public TrackAccessoryContainer GetOrCreateTrackAccessoryContainer(
            Vector2 gridPoint)
        {
            if (trackAccessoryContainer == null)
            {
                Vector2 containerGridPoint =
                    BendingLine.GetGridPointEnRoute(
                        EndPointGridPoints[0],
                        BendingLine.GridLength * .5f);
                trackAccessoryContainer = Ctx.Deps.GameBoard
                    .CreateTrackAccessoryContainer(
                        containerGridPoint,
                        this);
            }

            return trackAccessoryContainer;
        }

        /// <summary>
        /// Accessories may sit on any grid point except the two end points.
        /// </summary>
        public bool CanAccessoryBeBuild(Vector2 gridPoint)
        {
            return gridPoint != BendingGridPoints.First() &&
                   gridPoint != BendingGridPoints.Last();
        }

        public void AssignTrackAccessoryContainer(
            TrackAccessoryContainer container, Vector2 gridPoint)
        {
            trackAccessoryContainer = container;
        }

        public TrackAccessoryContainer GetTrackAccessoryContainer(
            Vector2 gridPoint)
        {
            return trackAccessoryContainer;
        }

        public void RemoveTrackAccessoryContainer(Vector2 gridPoint)
        {
            trackAccessoryContainer = null;
        }

        public override void AfterTrainMoved(Train.Train train, float stepLength)
        {
            base.AfterTrainMoved(train, stepLength);

            // Automation is triggered here, unlike the recalculation in AfterTrainAdded.
            RecalculateTrainPositions(train, triggerAutomation: true);
        }

        private void RecalculateTrainPositions(Train.Train train, bool triggerAutomation)
        {
            bool boardTrackRefreshRequired = false;
            Direction dir = TrainDirection(train);

            //head and tail position relative to the head of the autoblock
            float head;
            float tail;
            if (train.Head == this)
            {
                // this autoblock is head
                head = train.HeadPosition;
                // The whole train is assumed to lie behind its head on this block; a negative tail
                // is clamped below.
                tail = head - train.Length;
            }
            else
            {
                // The head is elsewhere, so this block is filled up to its far end. lengthAhead is
                // HeadPosition plus the lengths of the occupied nodes between the head node and
                // this one, and the rest of the train lies here. Example: length 1500,
                // HeadPosition 200, one 300-long node between, Length 3000: lengthAhead 500, tail
                // = 3000 - 1000 = 2000.
                head = Length;
                float lengthAhead = train.HeadPosition + train.OccupiedNodes
                    .Skip(1)
                    .TakeWhile(node => node != this)
                    .Sum(node => node.Length);
                tail = head - (train.Length - lengthAhead);
            }

            if (tail < 0) tail = 0;

            // Head and tail positions become block indices, mirrored for EndToStart so that
            // indices always count from the start endpoint.
            int headingBlock = GetBlockIndex(head, dir);
            int taillingBlock = GetBlockIndex(tail, dir);

            // Only the head and tail blocks are checked. A different train is ignored if it shares
            // the same BoardTrain; otherwise the game ends with a collision.
            Train.Train obstructingTrain =
                TrainInBlock[headingBlock] ??
                TrainInBlock[taillingBlock];

            if (obstructingTrain != null &&
                train != obstructingTrain &&
                train.BoardTrain != obstructingTrain.BoardTrain)
            {
                Ctx.Deps.GameController.TrainCrashGameOver(
                    GameController.ECrashType.Collision,
                    train.ReportingNumber,
                    obstructingTrain.ReportingNumber);
            }

            // Because the loop runs upward, these hold the highest index that changed, or null if
            // none did.
            int? newlyEnteredBlock = null;
            int? newlyLeftBlock = null;

            int leftmostBlock = Math.Min(headingBlock, taillingBlock);
            int rightmostBlock = Math.Max(headingBlock, taillingBlock);


            // Every block between the two indices is claimed by this train, overwriting any
            // holder. Blocks outside that range that this train held are freed, and any change
            // forces a board refresh.
            for (int i = 0; i < TrainInBlock.Count; i++)
            {
                bool thisTrainShallBeInBlock = leftmostBlock <= i &&
                                               i <= rightmostBlock;
                if (thisTrainShallBeInBlock
                    && TrainInBlock[i] != train)
                {
                    TrainInBlock[i] = train;
                    boardTrackRefreshRequired = true;
                    newlyEnteredBlock = i;
                }
                else if (!thisTrainShallBeInBlock
                         && TrainInBlock[i] == train)
                {
                    TrainInBlock[i] = null;
                    boardTrackRefreshRequired = true;
                    newlyLeftBlock = i;
                }
            }

            // A change of direction alone also forces a refresh.
            if (TrainDirections.ContainsKey(train) &&
                TrainDirections[train] != dir)
            {
                boardTrackRefreshRequired = true;
            }

            TrainDirections[train] = dir;

            // The flag is set only on the recalculation where the train frees the entry block for
            // its direction: block 0 when running StartToEnd, the last block when running
            // EndToStart. Any other recalculation clears it.
            switch (dir)
            {
                case Direction.StartToEnd
                    when newlyLeftBlock == 0:
                case Direction.EndToStart
                    when newlyLeftBlock == BlocksCount - 1:
                    train.ExitedAutoBlockEntranceSegment = this;
                    break;
                default:
                    train.ExitedAutoBlockEntranceSegment = null;
                    break;
            }

            if (triggerAutomation)
            {
                // Automation fires only when the train newly takes the last block in its direction
                // of travel; with 3 blocks that is index 2 for StartToEnd and index 0 for
                // EndToStart.
                switch (dir)
                {
                    case Direction.StartToEnd
                        when newlyEnteredBlock == BlocksCount - 1:
                    case Direction.EndToStart
                        when newlyEnteredBlock == 0:
                        trackAccessoryContainer
                            ?.TriggerContactAutomation(train);
                        break;
                }
            }

            if (boardTrackRefreshRequired)
            {
                BoardNode?.Refresh();
            }

            if (train.BoardTrain != null)
            {
                train.BoardTrain.TrainLabel.UpdatePosition(
                    position: TrainLabelPosition(train),
                    local: false);
            }
        }


        private int GetBlockIndex(float position, Direction trainDirection)
        {
            // Truncates, then clamps past the end. With 3 blocks, 2500 gives 2 and 3000 gives 3,
            // clamped to 2; for EndToStart, 2 mirrors to 0.
            int index = (int)(position / BlockLength);
            if (index >= BlocksCount)
            {
                index = BlocksCount - 1;
            }

            if (trainDirection == Direction.EndToStart)
            {
                index = BlocksCount - 1 - index;
            }

            return index;
        }

        /// <summary>
        /// Checks run in order: an inactive block refuses entry unless allowed, allowNonFreeNodes
        /// admits anything, and an Allocated block refuses. Otherwise entry is allowed only from an
        /// endpoint whose travel direction matches current traffic, and only when the adjacent
        /// block is free. Entering from EndPoints[1] means running EndToStart, so the first block
        /// reached is BlocksCount - 1.
        /// </summary>
        public override bool CanEnter(Node? from, bool allowNonFreeNodes,
            bool allowInactiveNodes)
        {
            if (!allowInactiveNodes && !Active)
            {
                return false;
            }

            if (allowNonFreeNodes)
            {
                return true;
            }

            if (AllocationState == State.Allocated)
            {
                return false;
            }

            // if this is the end and from the other side
            //  and traffic is opposite 
            if (from == EndPoints[1] &&
                IsApplicableDirection(Direction.EndToStart) &&
                TrainInBlock[BlocksCount - 1] == null)
            {
                return true;
            }

            if (from == EndPoints[0] &&
                IsApplicableDirection(Direction.StartToEnd) &&
                TrainInBlock[0] == null)
            {
                return true;
            }

            return false;
        }


        public override string GetNamePrefix() => "Autoblock";

        public override void AddTrain(Train.Train train)
        {
            Trains.Add(train);
            AfterTrainAdded(train);
        }

        protected override void AfterTrainAdded(Train.Train train)
        {
            base.AfterTrainAdded(train);

            Direction direction = TrainDirection(train);
            // A train running against existing traffic is only logged; it is still placed.
            if (Trains.Count > 1 &&
                trafficDirection != direction)
            {
                Debug.LogWarning(
                    "Train in autoblock in another direction.");
            }
            // Automation is off here, so adding a train to a block it is already on does not fire
            // contacts.
            RecalculateTrainPositions(train, false);
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            base.AfterTrainEntered(train);
            // Shunting is kept; any other state becomes Allocated.
            AllocationState = AllocationState == State.Shunting
                ? State.Shunting
                : State.Allocated;

            // With one block, AfterTrainAdded claims that block with automation off, so later
            // moves never report it as newly entered; automation is fired here instead.
            if (BlocksCount == 1)
            {
                trackAccessoryContainer
                    ?.TriggerContactAutomation(train);
            }
        }

        public Direction TrainDirection(Train.Train train)
        {
            // When the head is here, the endpoint it heads towards decides the direction.
            if (train.Head == this)
            {
                return train.HeadsTowards == EndPoints[1]
                    ? Direction.StartToEnd
                    : Direction.EndToStart;
            }

            // Otherwise the first endpoint of this block found among the train's occupied nodes
            // decides the direction; if neither endpoint is occupied the result is None.
            foreach (Node node in train.OccupiedNodes)
            {
                if (node == EndPoints[1])
                {
                    return Direction.StartToEnd;
                }

                if (node == EndPoints[0])
                {
                    return Direction.EndToStart;
                }
            }

            return Direction.None;
        }

        protected override void AfterTrainRemoved(Train.Train train)
        {
            base.AfterTrainRemoved(train);
            // Every block held by the train is freed; the keys are collected with ToList first so
            // the dictionary is not changed while being enumerated.
            TrainInBlock
                .Where(pair => pair.Value == train)
                .Select(pair => pair.Key)
                .ToList()
                .ForEach(blockIdx => TrainInBlock[blockIdx] = null);
            
            if (BlocksCount == 1)
            {
                // A single block has no separate entry block, so leaving it counts as leaving the
                // entry segment.
                train.ExitedAutoBlockEntranceSegment = this;
            }
            TrainDirections.Remove(train);
            BoardNode.Refresh();
        }

        protected override void Activate()
        {
            base.Activate();
            // Endpoint activation follows this block; null endpoints are skipped.
            EndPoints.Where(ObjectUtils.NotNull).ForEach(point => point.Active = true);
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            EndPoints.Where(ObjectUtils.NotNull).ForEach(point => point.Active = false);
        }

        public override float AzimuthFrom(Point point)
        {
            return BendingLine.AzimuthAt(point.GridPoint, false);
        }

        public override float AzimuthAt(
            Vector2 gridPoint,
            bool startFromEnd)
        {
            return BendingLine.AzimuthAt(gridPoint, false);
        }

        private bool IsApplicableDirection(Direction direction)
        {
            // Both never equals a single direction, so under mixed traffic no entry passes this
            // check until the trains leave.
            return Trains.Count == 0 || trafficDirection == direction;
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }

        [Serializable]
        public class SavedRailNetworkData
            : SavedRailNetworkData<AutoBlock>
        {
            /// <summary>
            /// May be null, in which case Create falls back to the endpoint grid points from the
            /// base data.
            /// </summary>
            private List<Vector2>? bendingGridPoints;
            private readonly SavedNodeNameReference? trackAccessoryContainer;

            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(AutoBlock autoBlock) : base(autoBlock)
            {
                bendingGridPoints = autoBlock.BendingGridPoints;
                trackAccessoryContainer =
                    new SavedNodeNameReference(
                        autoBlock.trackAccessoryContainer);
            }

            /// <summary>
            /// Uses the private constructor, so the rebuilt block has no board node; the container
            /// is restored later in Link, after its node exists.
            /// </summary>
            public override Node Create()
            {
                return new AutoBlock(
                    bendingGridPoints ?? endPointGridPoints.ToList());
            }

            public override void Link(AutoBlock connection)
            {
                base.Link(connection);

                connection.trackAccessoryContainer =
                    (TrackAccessoryContainer)trackAccessoryContainer
                        .GetNode();
            }
        }

        /// <summary>
        /// Applies only when this block holds the train's head. The train stops if its head, moved
        /// forward by NecessaryLookahead plus SafetyMargin, would cross into another block that is
        /// occupied. Example: HeadPosition 900 and an extra 200 give 1100, so block 0 becomes block
        /// 1 and the train stops if block 1 is held.
        /// </summary>
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            if (train.Head == this)
            {
                Direction dir = TrainDirections.ContainsKey(train)
                    // if difference is calculated, then it is the same as shall be stored
                    ? TrainDirections[train]
                    : TrainDirection(train);

                int trainHeadIndex = 
                    GetBlockIndex(train.HeadPosition, dir);
                int trainHeadIndexAfterTransit =
                    GetBlockIndex(
                        train.HeadPosition + train.NecessaryLookahead + TrainMetrics.SafetyMargin, 
                        dir);
                
                if (
                    trainHeadIndex != trainHeadIndexAfterTransit &&
                    TrainInBlock[trainHeadIndexAfterTransit] != null)
                {
                    return StopReason.AutoBlock;
                }
            }
            return base.ShallTrainStopHere(train, previousNode);
        }
        
        public Train.Train GetTrainInTrack(AutoBlockTrack autoBlockTrack)
        {
            // A track index with no matching block gives null instead of throwing.
            int index = BoardAutoBlock.GetTrackIndex(autoBlockTrack);
            if (!TrainInBlock.ContainsKey(index)) return null;

            return TrainInBlock[index];
        }

        public override Vector3 TrainLabelPosition(Train.Train train)
        {
            // The label goes to the board block of the first entry found holding this train; if it
            // holds none, the base position is used.
            foreach (KeyValuePair<int, Train.Train> pair in TrainInBlock)
            {
                if (train.Equals(pair.Value))
                {
                    return BoardAutoBlock.GetBlock(pair.Key).transform.position;
                }
            }

            return base.TrainLabelPosition(train);
        }
    }
}

/*
 * Places semaphores on the railroad board. GetExpandedNode picks the node under the cursor, and
 * EvaluatePointTopology decides whether a semaphore of the subclass's SemaphoreType may go there
 * and how its ghost is turned. The matching Build method then places it: in empty space, splitting
 * a track, or replacing a trivial switch or a track end. The ghostAzimuth field is shared by
 * evaluation, the rotate action and SetupSignal, which turns it into the placed semaphore's
 * GridDirection, so the preview orientation is the one that gets built. Each Build path reuses a
 * grabbed semaphore if PlaceGrabbed returns one, otherwise creates a new one, and ends with
 * SetupSignal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building.Signal
{
    using Track = Game.Railroad.Track;

    /// <summary>
    /// Subclasses supply only SemaphoreType; TBuildingItem is the item type charged once per
    /// placement through ItemsToBuy.
    /// </summary>
    public abstract class AbstractSignalBuilder<TBuildingItem> : PointBuilder<Railroad.Semaphore, BoardSemaphore, TBuildingItem>,
        IBuilder
        where TBuildingItem : IBuildingItem
    {
        // grid cell the semaphore is placed into
        [CanBeNull] private GridCell gridCellToUpdate;

        /// <summary>
        /// Set on each topology evaluation to one unit of the builder's item, which is how
        /// placement is paid for, since AmountToPay is null.
        /// </summary>
        private Tuple<IBuildingItem, int> itemsToBuy;
        private Tuple<IBuildingItem, int> itemsToRefund;

        // semaphore will be placed in nodeless space
        private bool allowInEmptySpace;

        // currently chosen azimuth of ghost
        private float ghostAzimuth;

        protected abstract Railroad.Semaphore.SemaphoreType SemaphoreType { get; }

        /// <summary>
        /// With allowInEmptySpace false, MinTracks and MaxTracks are both 1, so exactly one track
        /// must be involved.
        /// </summary>
        protected override int MinTracks => allowInEmptySpace ? 0 : 1;

        protected override int MaxTracks => 1;

        protected override int MinTrackEnds => 0;

        protected override int MaxTrackEnds => 1;

        /// <summary>
        /// Any platform track in the layout rejects placement; an empty list passes because All
        /// over no elements is true.
        /// </summary>
        protected override Predicate<IList<Track>> NecessaryTrackLayoutCondition => tracks =>
            tracks.All(track => !track.IsAssignedAsPlatform);

        /// <summary>
        /// Accepts every node, so no further node condition ever blocks placement.
        /// </summary>
        protected override Predicate<Node> AlternativeSufficientCondition => _ => true;

        /// <summary>
        /// Resolves the target in priority order: a board point's node, then the single track, then
        /// the single auto-block, then the first board node. For the track and the auto-block, the
        /// end point is returned when the cursor GridPoint is one of their end grid points, so a
        /// click on a track's end resolves to that end node rather than the track itself.
        /// </summary>
        protected override Node GetExpandedNode()
        {
            IEnumerable<BoardNode> boardNodes = GetBoardNodes();
            if (boardNodes.OfType<BoardPoint>().FirstOrDefault()?.Node is Point point)
            {
                return point;
            }

            // SingleOrDefault expects at most one track among the board nodes, matching MaxTracks
            // of 1.
            if (boardNodes.OfType<BoardTrack>().SingleOrDefault()?.Track is { } track)
            {
                return track.EndPointGridPoints.Contains(GridPoint) ? track.EndPointAt(GridPoint) : track;
            }

            if (boardNodes.OfType<BoardAutoBlock>().SingleOrDefault()?.AutoBlock is { } autoBlock)
            {
                return autoBlock.EndPointGridPoints.Contains(GridPoint) ? autoBlock.EndPointAt(GridPoint) : autoBlock;
            }
            
            return boardNodes.FirstOrDefault().Node;
        }

        /// <summary>
        /// canBuild starts false and every case returns early. A node type not matched below falls
        /// through to LsPointImpossible.
        /// </summary>
        protected override void EvaluatePointTopology(out bool canBuild,
            out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;

            //semaphores can be built onto an existing grid cell, flipping is possible
            gridCellToUpdate = GridCell;
            // update state
            itemsToBuy = new Tuple<IBuildingItem, int>(GetBuildingItem(), 1);
            // update ghost
            switch (ExpandedNode)
            {
                case Switch sw when sw.Trivial:
                {
                    // Both sides of the switch must permit construction, or the placement is
                    // refused with the allocation-state message.
                    if (!sw.Connections[0].StatePermitsConstruction ||
                        !sw.Connections[1].StatePermitsConstruction)
                    {
                        canBuild = false;
                        buildingMessage = UnsuitableAllocationStateMessage;
                        return;
                    }

                    //signal can be built onto a trivial switch and will replace it will all three collapsed
                    //rotation is minimized due to snap orientation rule
                    float ghostAzimuth1 = sw.Connections[0].AzimuthFrom(sw);
                    float ghostAzimuth2 = sw.Connections[1].AzimuthFrom(sw);
                    // The ghost keeps whichever of the two track directions is nearer its current
                    // azimuth. A tie goes to the first direction.
                    RotateGhostMinChange(ghostAzimuth1, ghostAzimuth2);

                    canBuild = true;
                    return;
                }
                case TrackEnd trackEnd:
                {
                    //signal can be built onto a track end and will replace it
                    float ghostAzimuth1 = trackEnd.Connections.Single().AzimuthAt(GridPoint, false);
                    // The second candidate is the reverse direction, e.g. 270 gives (270 + 180) %
                    // 360 = 90, and 90 gives 270.
                    float ghostAzimuth2 = (ghostAzimuth1 + 180f) % 360f;
                    RotateGhostMinChange(ghostAzimuth1, ghostAzimuth2);

                    canBuild = true;
                    return;
                }
                case Track track when !track.IsAssignedAsPlatform:
                {
                    //signal can be built onto a track and will split it in two
                    //rotation is minimized due to snap orientation rule
                    float ghostAzimuth1 = track.AzimuthAt(GridPoint);
                    // The two candidates are the track's azimuth at the cursor in each direction
                    // along it.
                    float ghostAzimuth2 = track.AzimuthAt(GridPoint, true);
                    RotateGhostMinChange(ghostAzimuth1, ghostAzimuth2);

                    canBuild = true;
                    return;
                }
                case Semaphore semaphore:
                {
                    // canBuild stays false in both branches here; only the ghost orientation shown
                    // differs.
                    if (semaphore.Type == SemaphoreType)
                    {
                        //only one signal of the same type can exist on a node
                        Connection oldestFreeConnection =
                            semaphore.Connections.FirstOrDefault(c => c != semaphore.ActingFrom);
                        // The ghost points along the first connection other than ActingFrom. With
                        // none, it uses the reverse of the semaphore's grid direction, or 0 if
                        // that has no azimuth.
                        GetOwnBoardObject().RotateGhost(oldestFreeConnection != null
                            ? oldestFreeConnection.AzimuthFrom(semaphore)
                            : semaphore.GridDirection.Opposite().GetAzimuth() ?? 0);
                        buildingMessage = LsPointImpossible;
                        return;
                    }

                    //signal allows to build the other type to be built onto it and will flip it.
                    GetOwnBoardObject().RotateGhost(semaphore.ActingFrom?.AzimuthFrom(semaphore) ??
                                                    semaphore.GridDirection.Opposite().GetAzimuth() ?? 0);
                    buildingMessage = LsPointImpossible;
                    return;
                }
                // No node under the cursor, which the track limits allow only when MinTracks is 0.
                case null:
                {
                    //without any node the signal can be built into empty space as long as rules are met
                    canBuild = true;
                    return;
                }
            }

            buildingMessage = LsPointImpossible;
        }

        /// <summary>
        /// Picks the candidate nearer the current ghostAzimuth by MathUtils.AzimuthDiff, stores it
        /// and turns the ghost. Storing it matters because SetupSignal and the rotate action read
        /// ghostAzimuth later.
        /// </summary>
        private void RotateGhostMinChange(float ghostAzimuth1, float ghostAzimuth2)
        {
            if (MathUtils.AzimuthDiff(ghostAzimuth, ghostAzimuth1) <= MathUtils.AzimuthDiff(ghostAzimuth, ghostAzimuth2))
            {
                ghostAzimuth = ghostAzimuth1;
            }
            else
            {
                ghostAzimuth = ghostAzimuth2;
            }

            GetOwnBoardObject().RotateGhost(ghostAzimuth);
        }

        public override int? AmountToPay => null;

        public override Tuple<IBuildingItem, int> ItemsToBuy => itemsToBuy;

        public override Tuple<IBuildingItem, int> ItemsToRefund => itemsToRefund;

        /// <summary>
        /// Other model objects return here without calling base.InitWith.
        /// </summary>
        public override void InitWith(IModelObject modelObject, Vector2 at)
        {
            if (modelObject is not Railroad.Semaphore semaphore)
                return;

            //The ghost indicates the blocks semaphores can protect relative to the ghost
            //Therefore the ghostAzimuth is the opposite of the orientation of the selected semaphore 
            ghostAzimuth = semaphore.GridDirection.Opposite().GetAzimuth() ?? 90;

            base.InitWith(modelObject, at);
        }

        protected override Railroad.Semaphore BuildInEmptySpace()
        {
            Debug.Log($"Placing signal to empty space at {gridCellToUpdate.GetPoint()}");
            //during a move operation, a stored semaphore is grabbed from the inventory
            Railroad.Semaphore semaphore =
                PlaceGrabbed() ??
                //otherwise a new one is created
                GameBoard.CreateSemaphore(GridPoint, SemaphoreType, GridDirection.E, false);

            SetupSignal(semaphore);

            return semaphore;
        }

        protected override Railroad.Semaphore BuildOnTrack(Track track)
        {
            Debug.Log($"Placing signal to track {track} at {gridCellToUpdate.GetPoint()}");
            Railroad.Semaphore semaphore = PlaceGrabbed();
            // A grabbed semaphore is inserted with one SplitTrackWithSemaphore overload; otherwise
            // the other overload creates the semaphore while splitting.
            if (semaphore != null)
            {
                GameBoard.SplitTrackWithSemaphore(track, semaphore);
            }
            else
            {
                semaphore = GameBoard.SplitTrackWithSemaphore(GridPoint, track, SemaphoreType, false);
            }

            SetupSignal(semaphore);

            return semaphore;
        }

        protected override Railroad.Semaphore BuildOnSwitch(Switch sw)
        {
            Debug.Log($"Placing signal replacing trivial {sw} at {gridCellToUpdate.GetPoint()}");
            // The connections are copied first so the same ones can be reattached to the semaphore
            // after the switch is disconnected and removed.
            var previousConnections = sw.Connections.ToList();
            foreach (Connection connection in previousConnections)
            {
                Node.Disconnect(sw, connection);
            }

            GameBoard.RemoveSwitch(sw.BoardSwitch);

            Railroad.Semaphore placedSignal = PlaceGrabbed() ??
                                              GameBoard.CreateSemaphore(GridPoint, SemaphoreType,
                                                  GridDirection.E, false);
            foreach (Connection connection in previousConnections)
            {
                Node.Connect(placedSignal, connection);
            }

            SetupSignal(placedSignal);

            return placedSignal;
        }

        protected override Railroad.Semaphore BuildOnTrackEnd(TrackEnd trackEnd)
        {
            Debug.Log($"Placing signal replacing {trackEnd} at {gridCellToUpdate.GetPoint()}");
            // Single requires the track end to have exactly one connection, which is moved onto
            // the new semaphore.
            Connection connection = trackEnd.Connections.Single();
            Node.Disconnect(trackEnd, connection);
            GameBoard.RemoveTrackEnd(trackEnd);

            Railroad.Semaphore semaphore = PlaceGrabbed() ??
                                           GameBoard.CreateSemaphore(GridPoint, SemaphoreType, GridDirection.E,
                                               false);
            Node.Connect(semaphore, connection);

            SetupSignal(semaphore);

            return semaphore;
        }

        /// <summary>
        /// Runs after every Build path, so grabbed and new semaphores get the same orientation,
        /// sensor refresh and built event.
        /// </summary>
        private void SetupSignal(Railroad.Semaphore semaphore)
        {
            if (InEditor)
            {
                semaphore.LockEventually();
            }

            //Adjust orientation of semaphore such that locomotives protected pass through the semaphore
            semaphore.GridDirection = GridDirection.AzimuthToDirection(ghostAzimuth).Opposite();

            //Update nearby sensors
            RefreshSensorImplicitSignals(semaphore.Connections);

            // Raised last, so listeners see the final direction and connections.
            Ctx.Deps.EventManager.TriggerOnSemaphoreBuilt(semaphore);
        }

        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            IList<ConstructionAction> constructionActions = base.EvaluateConstructionActions(gridPoint);
            // Appends a rotate action to whatever actions the base builder offers.
            constructionActions.Add(new RotateGhostAction(this));
            return constructionActions;
        }

        /// <summary>
        /// Flips the ghost by 180 degrees at no cost, e.g. 270 becomes (270 + 180) % 360 = 90.
        /// </summary>
        private class RotateGhostAction : ConstructionAction
        {
            private readonly AbstractSignalBuilder<TBuildingItem> builder;

            public RotateGhostAction(AbstractSignalBuilder<TBuildingItem> signalBuilder)
            {
                builder = signalBuilder;
            }

            public override Type ActionType => Type.Rotate;

            public override Mode OperationMode => Mode.SingleStage;

            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsRotate;

            public override string FontIcon => "\uF2F1";

            public override InputAction InputAction { get; set; } =
                Ctx.Deps.InputActions.ConstructionControls.ConstructionRotate;

            public override ExecutionResult EventualResult =>
                new ExecutionResult(true, null, new Score.Wallet.BalanceChange(0), null, null);


            public override ExecutionResult ExecuteInternal()
            {
                ExecutionResult result = EventualResult;
                if (!result.Executable)
                {
                    return result;
                }

                // If the ghost is not a BoardSemaphore, the stored azimuth still flips but nothing
                // is redrawn.
                BoardSemaphore semaphore = builder.Ghost as BoardSemaphore;

                builder.ghostAzimuth = (builder.ghostAzimuth + 180) % 360;
                semaphore?.RotateGhost(builder.ghostAzimuth);

                return result;
            }
        }
    }
}

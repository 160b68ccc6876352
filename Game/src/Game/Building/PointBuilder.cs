/*
 * Shared builder for point-like objects placed on rail nodes. EvaluateTopology gathers the board
 * nodes under the cursor and checks them against track counts, track-end counts and an optional
 * layout predicate, or against an alternative node predicate. On success it stores at most one
 * expanded node and lets the subclass finish the check in EvaluatePointTopology. Build runs the
 * evaluation again, picks a virtual build method by the runtime type of the expanded node, and
 * then plays animations, records inventory use, activates the node and copies saved config. The
 * virtual build methods throw unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Train;
using Utils;

namespace Game.Building
{
    public abstract class PointBuilder<TModelObject, TBoardObject, TBuildingItem> : AbstractBuilder<TModelObject, TBoardObject, TBuildingItem>
            where TModelObject : IModelObject
            where TBoardObject : IBoardObject
            where TBuildingItem : IBuildingItem
    {
        /// <summary>
        /// Reused across evaluations and cleared on every call, so GetExpandedNodes returns the
        /// same set instance each time.
        /// </summary>
        private readonly ISet<Node> expandedNodeInSet = new HashSet<Node>();

        /// <summary>
        /// Null when there is no set or the set is empty; GetExpandedNodes adds at most one node.
        /// </summary>
        protected Node? ExpandedNode => expandedNodes?.SingleOrDefault();

        protected abstract int MinTracks { get; }
        protected abstract int MaxTracks { get; }
        protected abstract int MinTrackEnds { get; }
        protected abstract int MaxTrackEnds { get; }
        protected abstract Predicate<IList<Railroad.Track>>? NecessaryTrackLayoutCondition { get; }
        protected abstract Predicate<Node>? AlternativeSufficientCondition { get; }

        protected override void EvaluateTopology(out bool canBuildByTopology, out CachedLocalizedString buildingMessageByTopology)
        {
            var nodes = GetBoardNodes().Select(boardTrack => boardTrack.Node).ToList();
            canBuildByTopology = IsBuildableForNodes() && EvaluateTrackLayout(nodes);
            // The alternative condition is OR-ed in, so a single matching node can allow building
            // even when the layout check fails.
            if (AlternativeSufficientCondition != null)
                canBuildByTopology |= nodes.Any(AlternativeSufficientCondition.Invoke);
            // Expanded nodes are computed only for a buildable topology; the subclass then gives
            // the final verdict and message.
            if (canBuildByTopology)
            {
                expandedNodes = GetExpandedNodes();
                EvaluatePointTopology(out canBuildByTopology, out buildingMessageByTopology);
            }
            else buildingMessageByTopology = CantBuildByTopologyMessage;
        }

        /// <summary>
        /// Any existing Point rejects the cell. Track ends are counted only when there is exactly
        /// one track. For example, with both track bounds at 1 and both end bounds at 1, one track
        /// with a single TrackEnd at GridPoint passes, while two tracks give an end count of 0 and
        /// fail.
        /// </summary>
        private bool EvaluateTrackLayout(List<Node> nodes)
        {
            if (nodes.OfType<Point>().Any()) return false;
            var tracks = nodes.OfType<Railroad.Track>().ToList();
            if (tracks.Count < MinTracks) return false;
            if (tracks.Count > MaxTracks) return false;
            int trackEndCount = 0;
            if (tracks.Count == 1)
                trackEndCount = tracks.Single().EndPoints.OfType<TrackEnd>().Count(t => t.GridPoint == GridPoint);
            if (trackEndCount < MinTrackEnds) return false;
            if (trackEndCount > MaxTrackEnds) return false;
            // With no layout predicate, the layout is accepted.
            return NecessaryTrackLayoutCondition is var condition && condition != null ? condition(tracks) : true;
        }

        protected virtual CachedLocalizedString CantBuildByTopologyMessage => LsPointImpossible;

        protected abstract Node? GetExpandedNode();

        protected override ISet<Node> GetExpandedNodes()
        {
            expandedNodeInSet.Clear();
            if (GetExpandedNode() is { } node)
                expandedNodeInSet.Add(node);
            return expandedNodeInSet;
        }

        protected abstract void EvaluatePointTopology(out bool canBuild, out CachedLocalizedString buildingMessage);
        protected override IModelObject? Build()
        {
            // The evaluation runs again right before building, and nothing is built unless
            // canBuild holds after it.
            Evaluate(true);
            if (!canBuild)
                return null;
            // A null expanded node means empty space. Any node type not listed here throws.
            TModelObject built = ExpandedNode switch
            {
                Railroad.Track track => BuildOnTrack(track),
                Semaphore signal => BuildOnSignal(signal),
                Switch sw => BuildOnSwitch(sw),
                TrackEnd trackEnd => BuildOnTrackEndAndFixTrains(trackEnd),
                Railroad.AutoBlock autoBlock => BuildInAutoBlock(autoBlock),
                TrackAccessoryContainer container => BuildInTrackAccessoryContainer(container),
                null => BuildInEmptySpace(),
                _ => throw new InvalidOperationException($"Building neither on track nor in autoblock. OnCellEnter omitted?")
            };
            // A subclass build method may return null to abort, which skips the animations,
            // inventory bookkeeping and config transfer.
            if (built == null)
                return null;
            built.BoardObject.PlayBuildingAnimation();
            GetOwnBoardObject().PlayGhostFadeInOutAnimation();
            Deps.ConstructionController.SetBuiltFromInventory(built);
            if (built is Node node) node.Active = true;
            // Config is pasted only when the builder was initialized with a node that has saved
            // state and the new object accepts that state.
            if (initializedWith is Node otherNode &&
                    otherNode.GetSavedState() is { } savedState &&
                    built is IConfigTransferable transferable &&
                    transferable.IsConfigTransferable(savedState))
            {
                transferable.PasteConfig(savedState);
            }
            // Runs after the point is fully set up; its own return value is ignored, and the built
            // object is returned.
            base.Build();
            return built;
        }

        private TModelObject BuildOnTrackEndAndFixTrains(TrackEnd trackEnd)
        {
            // The old node is the track that owns the end, or else its autoblock, and it is read
            // before building.
            Node oldNode = trackEnd.Track ?? (Node)trackEnd.AutoBlock;
            var built = BuildOnTrackEnd(trackEnd);
            // Trains headed for the replaced end are pointed at the new object as a Point; if the
            // built object is not a Point, the cast gives null.
            oldNode.Trains.Where(train => train.HeadsTowards == trackEnd).ForEach(train => train.HeadsTowards = built as Point);
            return built;
        }

        /// <summary>
        /// Each default throws, so a subclass supports only the placements it overrides.
        /// </summary>
        protected virtual TModelObject BuildInEmptySpace() => throw new InvalidOperationException("can not build there");

        protected virtual TModelObject BuildOnTrack(Railroad.Track track) => throw new InvalidOperationException("can not build there");

        protected virtual TModelObject BuildOnSignal(Semaphore signal) => throw new InvalidOperationException("can not build there");

        protected virtual TModelObject BuildOnSwitch(Switch sw) => throw new InvalidOperationException("can not build there");

        protected virtual TModelObject BuildOnTrackEnd(TrackEnd trackEnd) => throw new InvalidOperationException("can not build there");
        protected virtual TModelObject BuildInTrackAccessoryContainer(TrackAccessoryContainer autoBlock) => throw new InvalidOperationException("can not build there");

        protected virtual TModelObject BuildInAutoBlock(Railroad.AutoBlock autoBlock)
        {
            throw new InvalidOperationException("can not build there");
        }
    }
}

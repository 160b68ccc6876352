/*
 * Replaces one existing track with an auto block that follows the same bent path. EvaluateTopology
 * must run before Build, because it finds the single non-platform track at the grid point, rejects
 * tracks shorter than two grid units, highlights the track and stores it in trackToReplace. Build
 * then strips the track's accessories, disconnects and deletes it, and creates the auto block from
 * its bending points and speed index. Finally it reconnects the same end points to the new block.
 * Payment, buying, refunding and selection are all left empty or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using Utils;

namespace Game.Building.AutoBlock
{
    using Track = Game.Railroad.Track;

    public class AutoBlockBuilder : AbstractBuilder<global::Game.Railroad.AutoBlock, BoardAutoBlock, AutoBlockItem>
    {
        private GridCell gridCell;
        private Track trackToReplace;

        protected override void EvaluateTopology(out bool canBuildByTopology,
            out CachedLocalizedString buildingMessageByTopology)
        {
            buildingMessageByTopology = null;
            canBuildByTopology = false;
            gridCell = Deps.GameGrid.GetGridCell(GridPoint);
            // Platform-assigned tracks are filtered out, so a point holding only a platform track
            // yields zero candidates.
            var boardNodes = GetBoardNodes().ToList().FindAll(boardNode =>
            {
                var boardTrack = boardNode as BoardTrack;
                return boardTrack != null && !boardTrack.Track.IsAssignedAsPlatform;
            });

            // Zero candidates and several candidates are both rejected with the same message.
            if (boardNodes.Count != 1)
            {
                buildingMessageByTopology = LsPointImpossible;
                return;
            }

            var boardTrack = (BoardTrack) boardNodes.Single();
            trackToReplace = boardTrack.Track;

            if (trackToReplace.GridLength < 2)
            {
                buildingMessageByTopology = LsTooShort;
                // Reset so a rejected track is not kept as the build target.
                trackToReplace = null;
                return;
            }

            // Highlighted only when not already in that state, so repeated evaluations do not call
            // HighlightForSelection again.
            if (trackToReplace.BoardTrack.State != VisualState.HighlightedForSelection)
            {
                trackToReplace.BoardTrack.HighlightForSelection();
            }
            
            canBuildByTopology = true;
        }

        protected override IModelObject Build()
        {
            Debug.LogFormat("Placing autoblock: {0}", gridCell.GetPoint());

            GameBoard.RemoveTrackAccessories(trackToReplace);

            // End points are copied before disconnecting so the same nodes can be reconnected to
            // the auto block after the track is gone.
            var endPoints = trackToReplace.EndPoints.ToList();
            endPoints.Where(ObjectUtils.NotNull).ForEach(point => global::Game.Railroad.Node.Disconnect(point, trackToReplace));
            GameBoard.RemoveTrack(trackToReplace.BoardTrack);

            var autoBlock = GameBoard.CreateAutoBlock('\0', trackToReplace.BendingGridPoints, true);
            // The new block keeps the replaced track's speed index.
            autoBlock.MaxSpeedIdx = trackToReplace.MaxSpeedIdx;

            autoBlock.BoardAutoBlock.ActivateTrackSpeedLine();
            autoBlock.BoardAutoBlock.Refresh();
            endPoints.Where(ObjectUtils.NotNull).ForEach(point => global::Game.Railroad.Node.Connect(point, autoBlock));

            base.Build();
            return autoBlock;
        }

        protected override ISet<global::Game.Railroad.Node> GetExpandedNodes()
        {
            return new HashSet<global::Game.Railroad.Node> {trackToReplace};
        }

        /// <summary>
        /// Has no setter and no initializer, so it is always null.
        /// </summary>
        public override int? AmountToPay { get; }

        public override Tuple<IBuildingItem, int> ItemsToBuy => null;
        public override Tuple<IBuildingItem, int> ItemsToRefund => null;

        public override void Select()
        {
        }

        public override void Deselect()
        {
        }
    }
}

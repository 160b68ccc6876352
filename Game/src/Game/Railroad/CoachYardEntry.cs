/*
 * Rail node at a coach yard's entrance that passes train events to its yard and takes no part in
 * routing. It allows a single connection and has zero length, and both train hooks check whether
 * the train's Head is the yard before telling the yard anything. The nested save data stores the
 * yard by node-name reference and reconnects it during the first linking pass.
 */
using Game.Board;
using Game.Building;
using Game.Context;
using Game.Train;
using System;
using UnityEngine;

namespace Game.Railroad
{
    public class CoachYardEntry : Point, IGrabbableModelObject, IModelObject, IMovable
    {
        public CoachYard CoachYard;
        public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.One;
        public override float Length => 0;

        public BoardCoachYardEntry BoardCoachYardEntry => (BoardCoachYardEntry)BoardNode;

        public CoachYardEntry(Vector2 gridPoint) : base(gridPoint)
        {
        }

        public CoachYardEntry(Vector2 gridPoint, BoardCoachYardEntry boardCoachYardEntry, CoachYard coachYard)
            : this(gridPoint)
        {
            BoardNode = boardCoachYardEntry;
            CoachYard = coachYard;
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            // The yard is notified only when the train's Head is something other than the yard
            // itself.
            if (train.Head.Equals(CoachYard))
            {
                return;
            }

            this.CoachYard.TrainHeadDeparted(train);
        }

        /// <summary>
        /// Runs the base exit handling first, then reports the whole train arrived only when its
        /// Head is the yard.
        /// </summary>
        public override void AfterTrainExited(Train.Train train)
        {
            base.AfterTrainExited(train);
            if (!train.Head.Equals(CoachYard))
            {
                return;
            }

            CoachYard.WholeTrainArrived(train);
        }

        public override string GetNamePrefix()
        {
            return "Coach Yard";
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }

        /// <summary>
        /// Never a routing destination or a BFS terminal, so searches pass through this node.
        /// </summary>
        public override bool IsDestinationForRouting(Connection incomingConnection)
        {
            return false;
        }

        public override bool IsBfsTerminal(Connection incomingConnection)
        {
            return false;
        }

        public void MoveTo(Vector2 gridPoint)
        {
            // The node is taken out of the repository before its point and name change, then added
            // back with the new ones; it is marked not destroyed afterwards.
            if (Ctx.Deps.NodeRepository.Contains(this))
            {
                Ctx.Deps.NodeRepository.RemoveNode(this);
            }

            GridPoint = gridPoint;
            SetName(gridPoint.x, gridPoint.y);
            Ctx.Deps.NodeRepository.AddNode(this);
            Destroyed = false;
        }

        [Serializable]
        public class SavedRailNetworkData : Point.SavedRailNetworkData<CoachYardEntry>
        {
            private SavedNodeNameReference coachYard;

            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(CoachYardEntry coachYardEntry) : base(coachYardEntry)
            {
                coachYard = new SavedNodeNameReference(coachYardEntry.CoachYard);
            }


            public override Node Create()
            {
                // Only the grid point is restored here; the yard link is filled in later by
                // LinkPass1.
                return new CoachYardEntry(gridPoint);
            }

            public override void LinkPass1(CoachYardEntry coachYard)
            {
                base.LinkPass1(coachYard);
                // The saved name is resolved to a node; if that node is not a CoachYard, the cast
                // leaves CoachYard null.
                coachYard.CoachYard = this.coachYard.GetNode() as CoachYard;
            }
        }
    }
}

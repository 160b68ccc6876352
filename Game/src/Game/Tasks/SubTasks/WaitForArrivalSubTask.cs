using System.Linq;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Tasks.SubTasks
{
    public class WaitForArrivalSubTask : AbstractNarrationSubTask
    {
        private readonly Train.Train train;
        private readonly IPlatformConnection platform;
        protected override string LsKey => "subtask_wait_for_arrival";

        public WaitForArrivalSubTask(Train.Train train, IPlatformConnection platform, string narrationKey = "waiting_task1",  bool hasNarrationStart = true, bool hasNarrationRepeat = false, bool hasNarrationEnd = false) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            SetDescription();
            this.train = train;
            this.platform = platform;
        }

        public override bool RequiresAction => false;
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;
        public override Board.IFocusable GameBoardAreaToTag => platform.PlatformConnection.BoardConnection;
        public override GameObject UiElementToTag => null;
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Only the first Connection among the occupied nodes counts as the node the train is
            // at.
            var lastVisitedNode = train.OccupiedNodes.OfType<Connection>().FirstOrDefault();
            if (lastVisitedNode is not IPlatformConnection lastVisitedPlatformConnection)
                return SubTaskStatus.ToDo;
            else if (!lastVisitedPlatformConnection.IsAssignedAsPlatform)
                return SubTaskStatus.ToDo;
            else if (lastVisitedPlatformConnection.Platform.Station != platform.Platform.Station)
                return SubTaskStatus.ToDo;
            else if (!train.FinishedSchedule && train.LastVisited?.Station != platform.Platform.Station)
                return SubTaskStatus.ToDo;
            else if (lastVisitedNode == platform)
                return SubTaskStatus.Done;
            else
                return SubTaskStatus.Erroneous;
        }
        protected override Narrations.NarrationDefinition GetStartNarration()
        {
            var lastVisitedNode = train.OccupiedNodes.OfType<Connection>().FirstOrDefault();
            // This matches the Erroneous case of EvaluateState, so a train already at the wrong
            // platform of the right station gets the "_wrong_platform" narration.
            if (lastVisitedNode is IPlatformConnection lastVisitedPlatformConnection
                && lastVisitedPlatformConnection.IsAssignedAsPlatform
                && lastVisitedPlatformConnection.Platform.Station == platform.Platform.Station
                && lastVisitedNode != platform
            )
                return new Narrations.NarrationDefinition(NarrationKey + "_wrong_platform", true);
            else
                return base.GetStartNarration();
        }

        [System.Serializable]
        public class WaitForArrivalSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private Train.Train.SavedTrainReference train;
            private SavedNodeReference platform;

            private WaitForArrivalSubTaskState()
            {
                
            }
            public WaitForArrivalSubTaskState(WaitForArrivalSubTask item) : base(item)
            {
                this.train = new Train.Train.SavedTrainReference(item.train);
                // The platform is stored by node name. If it is not a Node, the `as` cast passes
                // null.
                this.platform = new SavedNodeNameReference(item.platform as Node);
            }
            public override SubTask Load()
            {
                // The rebuilt subtask uses the constructor's default narration arguments, not the
                // ones it was first created with. The hard cast throws if the loaded node is not
                // an IPlatformConnection.
                var item = new WaitForArrivalSubTask(
                    this.train.Load(),
                    (IPlatformConnection)this.platform.GetNode()
                );

                // LoadBase restores the base-class part of the saved state onto the rebuilt item.
                base.LoadBase(item);
                return item;
            }
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new WaitForArrivalSubTaskState(this);
        }
    }
}

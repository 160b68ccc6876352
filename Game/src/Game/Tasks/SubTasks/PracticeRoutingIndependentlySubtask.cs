/*
 * Holds one switch and two signals, and recomputes the routing condition from their live state on
 * every evaluation. The target switch's board node is tagged. Saving stores each node as a name
 * reference. Loading looks the nodes up again, casts them back to Semaphore and Switch, and reruns
 * the constructor.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Ensure the player routes independently.
    /// The condition is : the target switch leads to the docks signal and the bubny signal is allocated and acting
    /// </summary>
    public class PracticeRoutingIndependentlySubtask : SubTask
    {
        private readonly Semaphore bubnySignal;
        private readonly Semaphore docksSignal;
        private readonly Switch targetSwitch;

        public override bool HasNarrationStart => true;
        public override bool HasNarrationEnd => true;

        public override string NarrationKey => "practice_route_independent";
        protected override string LsKey => "subtask_Practice_Routing_Independently";

        public PracticeRoutingIndependentlySubtask(Semaphore bubnySignal, Semaphore docksSignal, Switch targetSwitch)
        {
            this.bubnySignal = bubnySignal;
            this.targetSwitch = targetSwitch;
            this.docksSignal = docksSignal;

            SetDescription();
            SetActionToDo();
        }

        /// <summary>
        /// Tags the switch's board node, the place where the player sets the route.
        /// </summary>
        public override Board.IFocusable GameBoardAreaToTag => targetSwitch.BoardNode;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!targetSwitch.Connected.Any(swCon => docksSignal.Connections.Any(sigCon => sigCon == swCon)) || bubnySignal.AllocationState != Node.State.Allocated || !bubnySignal.IsActing)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new PracticeRoutingIndependentlySubtaskState(this);
        }

        [Serializable]
        public class PracticeRoutingIndependentlySubtaskState : SavedSubTaskState
        {
            private SavedNodeReference bubnySignal;
            private SavedNodeReference targetSwitch;
            private SavedNodeReference docksSignal;

            private PracticeRoutingIndependentlySubtaskState()
            { }

            public PracticeRoutingIndependentlySubtaskState(PracticeRoutingIndependentlySubtask item) : base(item)
            {
                // Name references, so loading depends on the nodes keeping the same names.
                bubnySignal = new SavedNodeNameReference(item.bubnySignal);
                targetSwitch = new SavedNodeNameReference(item.targetSwitch);
                docksSignal = new SavedNodeNameReference(item.docksSignal);
            }

            public override SubTask Load()
            {
                // Each explicit cast throws InvalidCastException if the node found by name is of
                // another type.
                PracticeRoutingIndependentlySubtask subTask = new PracticeRoutingIndependentlySubtask((Semaphore)bubnySignal.GetNode(), (Semaphore)docksSignal.GetNode(), (Switch)targetSwitch.GetNode());

                LoadBase(subTask);
                return subTask;
            }
        }
    }
}

/*
 * Tracks whether the player has used a given selector to pick a specific model object, and tags
 * the selector's own game object in the UI. The selector can be passed in at construction or
 * swapped later through SetSelector. Narration settings are handed to the base class, and no saved
 * state is produced.
 */
using Game.Automation;
using Game.Board;
using Game.Building;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tasks.SubTasks
{
    public class ClickObjectSelectorSubtask : AbstractNarrationSubTask
    {
        private SelectObject objectSelector;

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag =>
            (objectSelector == null) ? null : objectSelector.gameObject;

        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;
        public IModelObject ObjectToSelect { get; }

        public ClickObjectSelectorSubtask(
            SelectObject objectSelector,
            IModelObject objectToSelect,
            string narrationKey = null,
            string lsKey = null,
            bool hasNarrationStart = false,
            bool hasNarrationRepeat = false,
            bool hasNarrationEnd = false)
            : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, lsKey)
        {
            this.objectSelector = objectSelector;
            ObjectToSelect = objectToSelect;
            SetDescription();
        }

        public void SetSelector(SelectObject objectSelector)
        {
            this.objectSelector = objectSelector;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (objectSelector == null) return SubTaskStatus.ToDo;
            // The step is fulfilled when the selector is in selecting mode, or when its selected
            // node or its selected station equals the target. Equals(object, object) treats two
            // nulls as equal, so a null target matches a selector that has nothing selected.
            if (!objectSelector.IsSelecting() &&
                !Equals(objectSelector.SelectedNode, ObjectToSelect) &&
                !Equals(objectSelector.SelectedStation, ObjectToSelect))
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return null;
        }
    }
}

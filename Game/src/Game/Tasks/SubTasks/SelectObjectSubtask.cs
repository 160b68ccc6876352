using Game.Automation;
using Game.Board;
using Game.Building;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
	public class SelectObjectSubtask : AbstractNarrationSubTask
	{
		private SelectObject objectSelector;

		public override IFocusable GameBoardAreaToTag => ObjectToSelect.BoardObject;

		public override GameObject UiElementToTag => null;
		
		public override bool SuspendedByPreceding => true;

		public IModelObject ObjectToSelect { get; }

		public SelectObjectSubtask(SelectObject objectSelector, IModelObject objectToSelect, string narrationKey = null, string lsKey = null, bool hasNarrationStart = false, bool hasNarrationRepeat = false, bool hasNarrationEnd = false) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, lsKey)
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
			if (objectSelector == null)
			{
				return SubTaskStatus.ToDo;
			}

			// The static Equals accepts null on either side, so an empty selection simply counts
			// as not matching.
			if (!Equals(objectSelector.SelectedNode, ObjectToSelect) && !Equals(objectSelector.SelectedStation, ObjectToSelect))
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

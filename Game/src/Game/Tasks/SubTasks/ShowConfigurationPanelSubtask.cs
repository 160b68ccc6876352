/*
 * Asks the player to open the focus view of type T, hinting the configure input and tagging the
 * given node on the board. It is fulfilled whenever any T focus view is active; the check does not
 * look at which node the view shows, so nodeToConfigure serves only for the tag. GetSavedState
 * returns null, so no saved state is produced.
 */
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
	public class ShowConfigurationPanelSubtask<T> : AbstractNarrationSubTask where T : IFocusView
	{
		private readonly Node nodeToConfigure;
		public override Board.IFocusable GameBoardAreaToTag => nodeToConfigure.BoardNode;
		public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.Configure;
		public override GameObject UiElementToTag => null;
		public override bool SuspendedByPreceding => true;
		public override bool DisplayTagWhenSuspended => false;
		protected override bool DoneWhenPrincipalGoalFulfilled => true;

		public ShowConfigurationPanelSubtask(Node nodeToConfigure, string narrationKey = null, string lsKey = null, bool hasNarrationStart = false, bool hasNarrationRepeat = false, bool hasNarrationEnd = false) : base(narrationKey,
				hasNarrationStart,
				hasNarrationRepeat,
				hasNarrationEnd,
				lsKey)
		{
			this.nodeToConfigure = nodeToConfigure;
			SetDescription();
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			if (!Ctx.Deps.FocusViewController.IsFocusViewActive<T>())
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

/*
 * Asks the player to bring a signal into a required allocation state, which is Allocated unless
 * another state is given. The required state picks both the localisation key (proceed for
 * Allocated, stop otherwise) and the hinted input. The saved state keeps the signal by name
 * together with the required state.
 */
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
	public class SignalChangeStateSubTask : AbstractNarrationSubTask
	{
		private readonly Semaphore semaphore;
		private readonly Node.State requiredState;

		protected override string LsKey => requiredState == Node.State.Allocated ? LsKeyGreen : LsKeyRed;
		protected string LsKeyGreen => "subtask_signal_proceed";
		protected string LsKeyRed => "subtask_signal_stop";
		/// <summary>
		/// Any required state other than the enum's default value hints the primary action; the
		/// default value hints the secondary action.
		/// </summary>
		public override InputAction FirstInputAction => requiredState != default(Node.State) ? Ctx.Deps.InputActions.GameControls.PrimaryAction : Ctx.Deps.InputActions.GameControls.SecondaryAction;

		public SignalChangeStateSubTask(Semaphore semaphore,
				Node.State requiredState = Node.State.Allocated,
				string narrationKey = null,
				bool hasNarrationStart = false,
				bool hasNarrationRepeat = false,
				bool hasNarrationEnd = false) :
				base(narrationKey,
					hasNarrationStart,
					hasNarrationRepeat,
					hasNarrationEnd,
					null)
		{
			this.requiredState = requiredState;

			SetDescription();
			this.semaphore = semaphore;
		}

		public override bool SuspendedByPreceding => true;
		public override Board.IFocusable GameBoardAreaToTag => semaphore.BoardNode;
		public override GameObject UiElementToTag => null;

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			// An Occupied signal ends the subtask: Done when no earlier subtask is still to do,
			// Erroneous otherwise.
			if (semaphore.AllocationState == Node.State.Occupied)
			{
				if (!anyPreviousToDo)
				{
					return SubTaskStatus.Done;
				}

				return SubTaskStatus.Erroneous;
			}
			else if (semaphore.AllocationState != requiredState)
			{
				return SubTaskStatus.ToDo;
			}
			else
			{
				return SubTaskStatus.Fulfilled;
			}
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new SignalChangeStateSubTaskState(this);
		}

		[System.Serializable]
		public class SignalChangeStateSubTaskState : SavedAbstractNarrationSubTaskState
		{
			private readonly SavedNodeReference semaphore;
			private readonly Node.State requiredState;

			private SignalChangeStateSubTaskState() : base() { }

			public SignalChangeStateSubTaskState(SignalChangeStateSubTask item) : base(item)
			{
				semaphore = new SavedNodeNameReference(item.semaphore);
				requiredState = item.requiredState;
			}

			public override SubTask Load()
			{
				// Only the signal and required state go to the constructor, so the narration
				// arguments take its defaults.
				var item = new SignalChangeStateSubTask((Semaphore) semaphore.GetNode(), requiredState);
				LoadBase(item);
				return item;
			}
		}
	}
}

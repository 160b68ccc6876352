/*
 * Introduces signals using one fixed semaphore, looked up by node name in the node repository. The
 * board tag points at that node, and EvaluateState reports Done once its allocation state is
 * Allocated, re-reading the node on each call. The saved state holds nothing beyond the base
 * state, since the node name is built into the class.
 */
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
	public class SignalIntroductionSubtask : SubTask
	{
		public override bool HasNarrationStart => true;
		public override bool HasNarrationRepeat => true;
		public override bool HasNarrationEnd => true;
		public override string NarrationKey => "learn_signal";
		protected override string LsKey => "subtask_signal_introduction";

		public SignalIntroductionSubtask()
		{
			SetDescription();
		}

		public override Board.IFocusable GameBoardAreaToTag => Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33").BoardNode;
		public override GameObject UiElementToTag => null;

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			// The cast assumes the named node is a Semaphore and throws if it is another node
			// type.
			if (((Semaphore) Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33")).AllocationState != Node.State.Allocated)
			{
				return SubTaskStatus.ToDo;
			}
			else
			{
				return SubTaskStatus.Done;
			}
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new SignalIntroductionSubtaskState(this);
		}


		[System.Serializable]
		public class SignalIntroductionSubtaskState : SavedSubTaskState
		{
			private SignalIntroductionSubtaskState() { }

			public SignalIntroductionSubtaskState(SignalIntroductionSubtask item) : base(item) { }

			public override SubTask Load()
			{
				var item = new SignalIntroductionSubtask();
				LoadBase(item);
				return item;
			}
		}
	}
}

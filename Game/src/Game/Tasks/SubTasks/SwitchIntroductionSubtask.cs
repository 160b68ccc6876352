/*
 * Tutorial step that introduces a switch. It tags one named switch node on the board and plays
 * start, repeat and end narrations under the learn_switch key. It is Done once that switch shares
 * a connection with one named semaphore, and its saved state restores the base fields onto a
 * freshly constructed instance.
 */
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using MessagePack;
using UnityEngine;



namespace Game.Tasks.SubTasks
{
	public class SwitchIntroductionSubtask : SubTask
	{
		public override bool HasNarrationStart { get { return true; } }
		public override bool HasNarrationRepeat { get { return true; } }
		public override bool HasNarrationEnd { get { return true; } }
		public override string NarrationKey { get { return "learn_switch"; } }
		protected override string LsKey { get { return "subtask_switch_introduction"; } }

		public override IFocusable GameBoardAreaToTag
		{
			get { return Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32").BoardNode; }
		}

		public override GameObject UiElementToTag { get { return null; } }

		public SwitchIntroductionSubtask()
		{
			SetDescription();
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			// Done when any item in the switch's Connected list also appears in the semaphore's
			// Connections. Done is final, so removing the link afterwards no longer changes the
			// status.
			var semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33");
			var sw = (global::Game.Railroad.Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");
			var hasConnection = sw.Connected.Any(swCon => semaphore.Connections.Any(sigCon => sigCon == swCon));

			return hasConnection ? SubTaskStatus.Done : SubTaskStatus.ToDo;
		}

		[System.Serializable]
		public class SwitchIntroductionSubtaskState : SavedSubTaskState
		{
			SwitchIntroductionSubtaskState()
			{
			}

			public SwitchIntroductionSubtaskState(SwitchIntroductionSubtask item) : base(item)
			{
			}

			public override SubTask Load()
			{
				var subTask = new SwitchIntroductionSubtask();
				LoadBase(subTask);
				return subTask;
			}
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new SwitchIntroductionSubtaskState(this);
		}
	}
}

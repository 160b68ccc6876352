using Game.Board;
using Game.Context;
using Game.Narrations;
using MessagePack;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
	public class UnderstandSystemUpgrades : SubTask
	{
		protected override string LsKey { get { return "subtask_understand_system_upgrades"; } }

		protected override bool DoneWhenPrincipalGoalFulfilled
		{
			get { return true; }
		}

		public override bool SuspendedByPreceding
		{
			get { return true; }
		}

		public override bool HasNarrationStart { get { return true; } }
		public override string NarrationKey { get { return "understand_system_upgrades"; } }

		public override bool RequiresAction
		{
			get { return false; }
		}

		public override IFocusable GameBoardAreaToTag
		{
			get { return null; }
		}

		public override GameObject UiElementToTag
		{
			get { return null; }
		}

		bool narrationFinished;

		public UnderstandSystemUpgrades()
		{
			SetDescription();
			SetActionToDo();
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
		}

		void OnNarrationStopped(Narration narration)
		{
			// The voiceover name equals NarrationKey plus the _start suffix used for the start
			// narration.
			if (narration.Voiceover == "understand_system_upgrades_start")
			{
				narrationFinished = true;
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Unsubscribing is needed because the event's delegate keeps this subtask referenced,
			// and the handler would keep setting the flag.
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			if (anyPreviousToDo)
			{
				narrationFinished = false;
			}
			
			return narrationFinished
				? SubTaskStatus.Fulfilled
				: SubTaskStatus.ToDo;
		}

		public override SavedSubTaskState GetSavedState()
		{
			return null;
		}
	}
}

/*
 * Tracks a single train's run: the subtask stays open while the train still has a station visit
 * ahead and is fulfilled once it has none. The result is read from the train on every evaluation,
 * and the saved state keeps only a train reference.
 */
using Game.Context;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
	public class RunTrailTrainSubTask : SubTask
	{
		private readonly Train.Train train;

		public override bool HasNarrationStart => true;

		protected override bool DoneWhenPrincipalGoalFulfilled => true;
		public override string NarrationKey => "trial_train";
		protected override string LsKey => "subtask_run_trail_train";
		public override Board.IFocusable GameBoardAreaToTag => null;
		public override GameObject UiElementToTag => null;

		public RunTrailTrainSubTask(Train.Train train)
		{
			this.train = train;

			SetDescription();
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			if (train.Disposed && train.NextStationVisit() != null)
			{
				return SubTaskStatus.Erroneous;
			}
			else if (train.NextStationVisit() != null)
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
			return new RunTrailTrainSubTaskState(this);
		}

		[System.Serializable]
		public class RunTrailTrainSubTaskState : SavedSubTaskState
		{
			private Train.Train.SavedTrainReference train;

			private RunTrailTrainSubTaskState() { }

			public RunTrailTrainSubTaskState(RunTrailTrainSubTask item) : base(item)
			{
				train = new Train.Train.SavedTrainReference(item.train);
			}

			public override SubTask Load()
			{
				var item = new RunTrailTrainSubTask(train.Load());
				LoadBase(item);
				return item;
			}
		}
	}
}

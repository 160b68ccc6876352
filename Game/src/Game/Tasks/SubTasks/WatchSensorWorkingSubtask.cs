/*
 * Waits until a given number of trains are on the board, all stopped and all holding a given stop
 * reason. The expected count drops by one on each TrainDisposed event, and EvaluateState checks
 * the on-board trains against it.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Tasks.SubTasks
{
	public class WatchSensorWorkingSubtask : SubTask
	{
		/// <summary>
		/// Lowered by every TrainDisposed event, whichever train is disposed.
		/// </summary>
		int numOfTrainsOnBoard;
		readonly StopReason trainsStopReason;

		List<Train.Train> onBoardTrains;
		public override Board.IFocusable GameBoardAreaToTag => null;
		public override GameObject UiElementToTag => null;
		protected override string LsKey => "subtask_watch_sensor";
		public override bool SuspendedByPreceding => true;
		public override bool RequiresAction => false;

		public WatchSensorWorkingSubtask(int numOfTrainsOnBoard, StopReason trainsStopReason)
		{
			this.numOfTrainsOnBoard = numOfTrainsOnBoard;
			this.trainsStopReason = trainsStopReason;
			
			SetDescription();
			
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed, false);
		}
		private void OnTrainDisposed(object[] args)
		{
			numOfTrainsOnBoard--;
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			onBoardTrains = Ctx.Deps.TrainRepository.Trains.Where(t => t.OnBoard).ToList();
			
			if (onBoardTrains.Count < numOfTrainsOnBoard)
				return SubTaskStatus.ToDo;

			if (onBoardTrains.Any(t => t.OnBoard && !t.StopReasons.Contains(trainsStopReason)))
				return SubTaskStatus.ToDo;

			if (onBoardTrains.Any(t => t.OnBoard && t.CurrentSpeed > 0f))
				return SubTaskStatus.ToDo;
			
			return SubTaskStatus.Fulfilled;
		}
		public override void OnDestroy()
		{
			base.OnDestroy();
			// Removes the disposal listener so the count stops changing after destruction.
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed);
		}

		public override SavedSubTaskState GetSavedState()
		{
			// Returns null, so no saved state object exists for this subtask.
			return null;
		}
		
	}
}

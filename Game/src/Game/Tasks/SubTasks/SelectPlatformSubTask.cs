/*
 * Asks the player to click an active platform track of a given station. OnNodeClicked is
 * subscribed in the constructor and removed in OnDestroy; it records the clicked track, and
 * EvaluateState reports Fulfilled once a track is recorded. The saved state stores the station,
 * the chosen track by name and the suspension flag. It also stamps the running application
 * version, so Load can tell which states were written without it.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Tasks.SubTasks
{
	public class SelectPlatformSubTask : AbstractNarrationSubTask
	{
		private readonly Station fromStation;
		private Track selectedPlatform;
		protected override string LsKey => "subtask_select_platform_woc";
		/// <summary>
		/// Tags the first track whose platform connection has, as its first Semaphore endpoint, a
		/// signal with more than one connection. First requires such an endpoint on each track it
		/// checks.
		/// </summary>
		public override Board.IFocusable GameBoardAreaToTag => fromStation.Tracks.Values.FirstOrDefault(track => track.PlatformConnection.EndPoints.OfType<Semaphore>().First().Connections.Count > 1)?.BoardNode;
		public override GameObject UiElementToTag => null;
		public override bool SuspendedByPreceding { get; }

		protected override bool DoneWhenPrincipalGoalFulfilled => true;

		public override bool DisplayTagWhenSuspended => false;

		public SelectPlatformSubTask(Station fromStation, string narrationKey = null, bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true, bool suspendedByPreceding = false) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, null)
		{
			SuspendedByPreceding = suspendedByPreceding;
			this.fromStation = fromStation;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked, false);
			SetDescription();
			SetActionToDo();
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			// Clearing the selection while an earlier subtask is still open means a click made
			// during that time does not count, and the player must click again afterwards.
			if (anyPreviousToDo)
			{
				selectedPlatform = null;
			}

			if (selectedPlatform == null)
			{
				return SubTaskStatus.ToDo;
			}

			return SubTaskStatus.Fulfilled;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		private void OnNodeClicked(object[] args)
		{
			var clickedNode = args[0];
			// Only active tracks that belong to fromStation are accepted; any other click leaves
			// the previous selection unchanged.
			if (clickedNode is Track { Active: true } track && fromStation.Tracks.Values.FirstOrDefault(t => t.Equals(track)) != null)
			{
				selectedPlatform = track;
			}
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new SelectPlatformSubTaskState(this);
		}

		[System.Serializable]
		public class SelectPlatformSubTaskState : SavedAbstractNarrationSubTaskState
		{
			[CanBeNull]
			private string gameVersion;
			private readonly SavedStationReference fromStation;
			private SavedNodeReference selectedPlatform;
			private bool suspendedByPreceding;

			private SelectPlatformSubTaskState() { }

			public SelectPlatformSubTaskState(SelectPlatformSubTask item) : base(item)
			{
				gameVersion = Application.version;
				fromStation = new SavedStationReference(item.fromStation);
				suspendedByPreceding = item.SuspendedByPreceding;
				if (item.selectedPlatform != null)
				{
					selectedPlatform = new SavedNodeNameReference(item.selectedPlatform);
				}
			}

			/// <summary>
			/// A state with no gameVersion has its narration turned off before Load passes these
			/// values to the constructor: the key becomes empty and all three narration flags
			/// become false.
			/// </summary>
			private void HandleOldSubtaskCompatibility()
			{
				if (gameVersion != null)
				{
					return;
				}
				narrationKey = "";
				hasNarrationStart = false;
				hasNarrationRepeat = false;
				hasNarrationEnd = false;
			}

			public override SubTask Load()
			{
				HandleOldSubtaskCompatibility();
				var item = new SelectPlatformSubTask(fromStation.Load(),
					narrationKey,
					hasNarrationStart,
					hasNarrationRepeat,
					hasNarrationEnd,
					suspendedByPreceding);
				if (selectedPlatform != null)
				{
					// The restored track is set after construction, so a selection made before
					// saving survives the load.
					item.selectedPlatform = selectedPlatform.GetNode() as Track;
				}
				LoadBase(item);
				return item;
			}
		}
	}
}

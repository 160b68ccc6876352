using System.Linq;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Tasks.SubTasks
{
	public class RouteUsingAutoSignalSubTask : AbstractNarrationSubTask
	{
		private readonly Semaphore autoSignal;
		private readonly Node destination;
		private readonly bool isPerpetualRoute;
		/// <summary>
		/// Set only by OnPathCreated and overwritten by every path event it does not skip, so a
		/// later non-matching path sets it back to false.
		/// </summary>
		private bool trackWasSelected;
		/// <summary>
		/// Without a fixed destination, this tags the last node from the routing controller's
		/// possible destinations whose state is Free, or nothing when none is free.
		/// </summary>
		public override Board.IFocusable GameBoardAreaToTag => destination != null ? destination.BoardNode : Ctx.Deps.RoutingController.GetPossibleDestinations().LastOrDefault(node => node.AllocationState == Node.State.Free)?.BoardNode;
		public override GameObject UiElementToTag => null;

		protected override bool DoneWhenPrincipalGoalFulfilled => true;
		public override bool SuspendedByPreceding => true;
		public override bool DisplayTagWhenSuspended => false;

		public RouteUsingAutoSignalSubTask(Semaphore autoSignal, Node destination = null, string narrationKey = null, bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true, string lsKey = "subtask_route_using_auto_signal", bool isPerpetualRoute = false) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, lsKey)
		{
			this.autoSignal = autoSignal;
			this.destination = destination;
			this.isPerpetualRoute = isPerpetualRoute;
			SetDescription();
			SetActionToDo();
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated, false);
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			if (!trackWasSelected)
			{
				return SubTaskStatus.ToDo;
			}
			else
			{
				return SubTaskStatus.Done;
			}
		}

		private void OnPathCreated(object[] args)
		{
			// For a perpetual route, events are ignored while the signal has no
			// PerpetualAutoRouteTo, so the flag keeps its previous value.
			if (isPerpetualRoute && autoSignal.PerpetualAutoRouteTo == null)
			{
				return;
			}
			var path = (Path) args[0];
			if (destination != null)
			{
				// Example: with destination D, a path from autoSignal to D sets true, while a path
				// from autoSignal to any other node sets false.
				trackWasSelected = path.Destination == destination && path.Origin == autoSignal;
			}
			else
			{
				trackWasSelected = path.Origin == autoSignal;
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new RouteUsingAutoSignalSubTaskState(this);
		}

		[System.Serializable]
		public class RouteUsingAutoSignalSubTaskState : SavedAbstractNarrationSubTaskState
		{
			private SavedNodeReference autoSignal;
			private SavedNodeReference destination;
			private bool isPerpetualRoute;

			private RouteUsingAutoSignalSubTaskState() { }

			public RouteUsingAutoSignalSubTaskState(RouteUsingAutoSignalSubTask item) : base(item)
			{
				// The destination is saved only together with a non-null signal, and
				// trackWasSelected is not part of the state.
				if (item.autoSignal != null)
				{
					autoSignal = new SavedNodeNameReference(item.autoSignal);
					destination = new SavedNodeNameReference(item.destination);
				}
				isPerpetualRoute = item.isPerpetualRoute;
			}

			public override SubTask Load()
			{
				// The narration and localisation values go to the constructor too, so the texts it
				// sets come from the saved localisation key.
				var item = new RouteUsingAutoSignalSubTask(autoSignal?.GetNode() as Semaphore, destination?.GetNode(), narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, dnt, isPerpetualRoute);
				LoadBase(item);
				return item;
			}
		}
	}
}

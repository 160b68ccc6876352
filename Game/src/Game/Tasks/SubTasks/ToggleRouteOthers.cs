/*
 * Subtask asking the player to turn on the Others checkbox in the route configuration view of one
 * track. It tags that checkbox, counts as Fulfilled while the box is checked, and is not saved
 * because GetSavedState returns null.
 */
using System.Linq;
using Game.Board;
using Game.Context;
using Game.FocusViews.RoutingSensor;
using Game.Railroad;
using UIElements;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
	public class ToggleRouteOthers : SubTask
	{
		private readonly Track connection;
		private CustomCheckbox others;
		protected override string LsKey { get { return "subtask_othersTo_selector"; } }

		public ToggleRouteOthers(Track connection)
		{
			this.connection = connection;
			SetDescription();
		}

		public override IFocusable GameBoardAreaToTag
		{
			get { return null; }
		}

		public override GameObject UiElementToTag
		{
			get
			{
				var placeable =
					Ctx.Deps.PlaceableController.GetPlaceablesOfType<RouteConfigurationPlaceable>().FirstOrDefault(
						placeable => placeable.Connection == connection);

				others = placeable?.GameObject.GetComponent<RouteConfigurationView>().Others;
				return others == null ? null : others.gameObject;
			}
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			if (others == null)
				return SubTaskStatus.ToDo;
			if (!others.IsOn)
				return SubTaskStatus.ToDo;
			return SubTaskStatus.Fulfilled;
		}

		public override SavedSubTaskState GetSavedState()
		{
			return null;
		}
	}
}

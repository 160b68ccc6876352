/*
 * Asks the player to pick one building item, and is fulfilled while the construction controller's
 * current item is that same item. While the building bottom bar is in its placeable variant, the
 * item's build button is found in the scene and tagged. The saved state keeps only the item id and
 * looks the item up again in the building item repository on load. The obsolete
 * SelectBuildTrackSubTask holds just a saved state, which loads as this subtask for a track item.
 */
using System.Linq;
using Game.Building;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
	public class SelectBuildingItemSubTask : AbstractNarrationSubTask
	{
		private readonly IBuildingItem buildingItem;
		/// <summary>
		/// Cached on the first successful lookup and never cleared. A null result leaves it empty,
		/// so the scene search runs again on the next read.
		/// </summary>
		private GameObject buildingButton;

		public override bool SuspendedByPreceding => true;
		public override bool DisplayTagWhenSuspended => false;
		protected override bool DoneWhenPrincipalGoalFulfilled => true;
		protected override string LsKey => "subtask_select_building_item";
		public override Board.IFocusable GameBoardAreaToTag => null;
		public override GameObject UiElementToTag => !(Ctx.Deps.UI.BottomBarController.ActiveBottomBar is Hud.InGame.BottomBar.Variants.BuildingBottomBarPlaceable) ?
				null :
				buildingButton ??= Object.FindObjectOfType<Game.Hud.InGame.BottomBar.Variants.BuildingBottomBarView>()?.GetBuildButton(buildingItem)?.gameObject;

		public SelectBuildingItemSubTask(IBuildingItem buildingItem, string narrationKey = null, bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = false) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, null)
		{
			this.buildingItem = buildingItem;
			SetDescription(buildingItem.Name.ToString());
			SetActionToDo();
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			// The comparison is by reference, so the selected item must be the exact object this
			// subtask holds.
			if (Ctx.Deps.ConstructionController.BuildingItem != buildingItem)
			{
				return SubTaskStatus.ToDo;
			}

			return SubTaskStatus.Fulfilled;
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new SelectBuildingItemSubTaskState(this);
		}

		[System.Serializable]
		public class SelectBuildingItemSubTaskState : SavedAbstractNarrationSubTaskState
		{
			string buildingItemId;

			private SelectBuildingItemSubTaskState() : base() { }

			public SelectBuildingItemSubTaskState(SelectBuildingItemSubTask item) : base(item)
			{
				buildingItemId = item.buildingItem.Id;
			}

			public override SubTask Load()
			{
				// Only the item is passed here, so the constructor's default narration arguments
				// are used.
				var item = new SelectBuildingItemSubTask(Ctx.Deps.BuildingItemRepository.GetItem(buildingItemId));
				LoadBase(item);
				return item;
			}
		}
	}

	[System.Obsolete]
	public class SelectBuildTrackSubTask
	{
		[System.Serializable]
		public class SelectBuildTrackSubTaskState : SubTask.SavedSubTaskState
		{
			public override SubTask Load()
			{
				// Picks the first track item whose TrackSpeedIdx is 0, and First throws when there
				// is none. The narration key is fixed to select_track.
				var item = new SelectBuildingItemSubTask(Ctx.Deps.BuildingItemRepository.GetItems<Building.Track.TrackItem>().First(trackItem => trackItem.TrackSpeedIdx == 0), "select_track");
				LoadBase(item);
				return item;
			}

			private SelectBuildTrackSubTaskState() : base() { }

			public SelectBuildTrackSubTaskState(SubTask item) : base(item) { }
		}
	}
}

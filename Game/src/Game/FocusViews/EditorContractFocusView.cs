using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building;
using Game.Context;
using Game.Contract;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.OfferedContract;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;

namespace Game.FocusViews
{
	public class EditorContractFocusView : AbstractContractFocusView
	{
		public override BottomBarPlaceable DefaultBottomBarModel => new ContractFocusBottomBarPlaceable(
			DisplayedLeg.Contract, TimeSpan.Zero,
			AddVisit, RemoveVisit, AddLeg, RemoveLeg, GenerateWaypoints, requiredFirstStation);

		protected override StationVisit VisitToShow(int idx) => DisplayedLeg.Schedule[idx];

		private ContractLeg modifiedLeg => Model.Legs[modifiedLegIndex];
		private int modifiedLegIndex;

		private int legCount => Model.Legs.Count;

		private bool animatePaths = true;
		private TimeSpan oneMinute = TimeSpan.FromMinutes(1);
		private bool hidingHandled;

		private readonly Station requiredFirstStation;

		protected override bool customContract => true;

		public EditorContractFocusView(Station requiredFirstStation = null)
		{
			this.requiredFirstStation = requiredFirstStation;
		}
		
		public override Bounds CameraBoundingBox
		{
			get
			{
				// With no stations the camera falls back to the whole game board, or to an empty
				// box before the board exists.
				if (Model.Stations.Count() == 0) // When no stations exist
					return Ctx.Deps.GameBoard.BoundingBox ?? new(); // 0, 0 if still null
				return base.CameraBoundingBox;
			}
		}

		public override void PrepareView(PlaceableGroup placeableGroup)
		{
			base.PrepareView(placeableGroup);

			// Subscribe to global events
			Ctx.Deps.EventManager.SelectionStarted += SelectionStarted;
			Ctx.Deps.EventManager.SelectionFinished += SelectionFinished;
			Ctx.Deps.EventManager.ContractModified += OnContractModified;

			Offset = TimeSpan.Zero;
			PrepareContractLegView();

			// Prepare the Contract Editor UI Model
			var model = new ContractEditorModel(Model, InfoPanelModel.PanelLocation.Right, InfoPanelModel.PanelOwnership.FocusView) {FullDisplay = true};
			Ctx.Deps.UI.InfoPanelsController.ShowInfoPanel(model);

			// Reset hiding flag
			hidingHandled = false;
		}

		private void OnContractModified(Contract.Contract contract)
		{
			// If the displayed leg was removed, the view falls back to the first leg; this assumes
			// at least one leg remains.
			if (Model.Legs.Contains(DisplayedLeg) == false)
			{
				ShowLeg(Model.Legs[0]);
				modifiedLegIndex = 0;
			}
		}

		public override bool HandleSecondaryAction()
		{
			// Returns true when hiding is cancelled, so the secondary action is consumed only
			// then.
			return !BeforeHide(false);
		}

		public void SetHidingHandled()
		{
			hidingHandled = true;
		}

		/// Returns is hiding cancel needed (Returns true when hiding can finish, false upon cancel)
		public override bool BeforeHide(bool forced = true)
		{
			// Skip before hide when in editor, editor handles validation by itself and rejects all contracts
			if (Ctx.Deps.CurrentMode == GameMode.Editor) return true;

			// Stops the contract from being rejected twice when both the secondary action and the
			// hide path run.
			if (hidingHandled) return true;

			// Assumes a contract editor panel is open; an empty list throws here.
			ContractEditorModel model = Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ContractEditorModel>()[0];

			// Reject contract if error panel visible
			// Note that the panel might not be created (due to watchers for showing and hiding being bound to it), making the contract rejection happen inadvertently only with by pressing Escape
			if (model.ContractRejectionShown)
			{
				hidingHandled = true;
				Ctx.Deps.ContractController.Reject(Model);
				return true;
			}

			// If forced
			if (forced)
			{
				hidingHandled = true;
				Ctx.Deps.ContractController.Reject(Model);
				return true;
			}

			// if the player modified something but not fix all the errors, reject the changing
			if (Model.IsCustom && model.ShowErrorsSection) Ctx.Deps.ContractController.Reject(Model);

			hidingHandled = true;
			return true;
		}

		public override void Destroy()
		{
			base.Destroy();
			Ctx.Deps.EventManager.SelectionStarted -= SelectionStarted;
			Ctx.Deps.EventManager.SelectionFinished -= SelectionFinished;
			Ctx.Deps.EventManager.ContractModified -= OnContractModified;
		}

		protected override void PrepareContractLegView()
		{
			foreach (ContractLeg leg in Model.Legs)
			{
				ContractLegPlaceable legPlaceable = new(leg, leg == DisplayedLeg, PlaceableGroup, animatePaths);
				PlaceableGroup.Add(legPlaceable);
			}

			// Animate is just once the first time, not when returning back from station visit controls
			animatePaths = false;

			PreparePlatformIndicators();
			PrepareStationVisitEditingViews();
		}

		public override void RedrawPaths()
		{
			PlaceableGroup.OfType<ContractLegPlaceable>().ForEach(placeable =>
			{
				if (placeable.ContractLeg == DisplayedLeg) placeable.SearchPath(PlaceableGroup);
			});
		}

		private void AddLeg(int addAfterLegIndex)
		{
			modifiedLegIndex = addAfterLegIndex + 1;
			// The new leg goes right after the given index and becomes the edited leg.
			ContractLeg newLeg = new(null, Model.ContractNumber, Model, ReuseMode.ARRIVE_EXIT, null, null, null, TimeSpan.Zero);

			Model.Legs.Insert(modifiedLegIndex, newLeg);
			Model.CorrectLegsAfterModification();
			RecalculateReward();
			ShowLeg(modifiedLeg);
		}

		private void RemoveLeg(int legIndex)
		{
			// When the last leg is removed the selection moves to the new last leg; otherwise the
			// next leg takes the removed index. Removing the only leg gives index -1.
			modifiedLegIndex = legCount == legIndex + 1 ? legIndex - 1 : legIndex;
			Model.Legs.RemoveAt(legIndex);

			// Recalculate legs indexes
			Model.CorrectLegsAfterModification();

			RecalculateReward();
			ShowLeg(modifiedLeg);
		}

		// This method called if we're trying to add extra visit 
		// Or if we're adding station in editor through clicking next to sign 
		private void AddVisit(int legIndex, StationVisit after = null)
		{
			// Describes to which leg to add station visit to
			modifiedLegIndex = legIndex;

			// If station visit didn't exists at all, redirect execution
			if (after == null)
			{
				// Action for adding the first contract visit
				void Action(Station station, bool _)
				{
					if (station == null) return;

					// Check if station is the right one for initial contract station visit
					if (requiredFirstStation != null && modifiedLegIndex == 0 && station != requiredFirstStation) return;

					AddFirstVisit(station);
				}

				// Manually trigger selection
				Ctx.Deps.SelectionController.SetSelectingStation(Action);
				return;
			}

			void Action2(Station station, bool _)
			{
				if (station == null) return;
				AddExtraVisit(after, station);
			}

			Ctx.Deps.SelectionController.SetSelectingStation(Action2);
		}

		private void AddFirstVisit(Station station)
		{
			// Calculate time of arriving 
			TimeSpan currentArrivalTime = ClampCurrentTime(modifiedLegIndex == 0 ? null : Model.Legs[modifiedLegIndex - 1].Schedule.LastOrDefault()?.To + TimeSpan.FromMinutes(1));

			StationVisit firstVisit = new StationVisit(currentArrivalTime, station, null)
			{
				RoutingRole = StationVisit.ERoutingRole.Contracted
			};

			// If train type commuter or urban station visit can't be zero length
			TrainType type = Model.TrainType;
			// Despite the name, this is true for commuter and urban trains, whose stops need a
			// minimal duration of one minute.
			bool isNotSuburbanType = type == TrainType.COMMUTER || type == TrainType.URBAN;

			if (isNotSuburbanType)
			{
				firstVisit.MinimalDuration = TrainController.DefaultStopDuration;
				firstVisit.To = currentArrivalTime + TimeSpan.FromMinutes(1);
			}

			// Shift first visit time to not break schedule
			TimeSpan? scheduleContradiction = modifiedLeg.Previous?.Schedule.LastOrDefault()?.From + modifiedLeg.Previous?.Intermission - firstVisit.To;
			if (scheduleContradiction > TimeSpan.Zero)
				firstVisit.Shift(scheduleContradiction.Value, scheduleContradiction.Value);

			modifiedLeg.Schedule.Add(firstVisit);

			// Shift everything after (if not just one visit)
			int index = Model.Schedule.ToList().IndexOf(firstVisit);
			// Only when visits follow the new one does the next non-empty leg get shifted; the
			// first one found moves with everything after it.
			if (Model.Schedule.Count() - 1 > index)
				for (int i = modifiedLegIndex + 1; i < legCount; i++)
				{
					// Search for the schedule after the added visit
					StationVisit firstSchedule = Model.Legs[i].Schedule.FirstOrDefault();

					// Shift everything after initial added visit
					if (firstSchedule != null)
					{
						// Moves the following leg to start at the new arrival time if it starts
						// earlier, otherwise pushes it by one minute.
						TimeSpan shiftTime = firstSchedule.From < currentArrivalTime ? currentArrivalTime - firstSchedule.From : oneMinute;
						Model.ShiftScheduleAt(firstSchedule, shiftTime, shiftTime);
						Model.ShiftScheduleAfter(firstSchedule, shiftTime);
						break;
					}
				}

			GenerateWaypoints();
		}

		private void AddExtraVisit(StationVisit after, Station station)
		{
			// Predict station visit arrival and departure times depending on time of the adding visit
			TimeSpan visitTime = ClampCurrentTime(after.To + TimeSpan.FromMinutes(1));

			StationVisit newVisit = new StationVisit(visitTime, station, null)
			{
				RoutingRole = StationVisit.ERoutingRole.Waypoint
			};

			// If train type commuter or urban station visit can't be zero length
			TrainType type = Model.TrainType;
			bool isNotSuburbanType = type == TrainType.COMMUTER || type == TrainType.URBAN;

			if (isNotSuburbanType)
			{
				newVisit.MinimalDuration = TrainController.DefaultStopDuration;
				newVisit.To = visitTime + TimeSpan.FromMinutes(1);
			}

			// Attach new station visit on the same contract leg after it was invoked 
			int index = modifiedLeg.Schedule.IndexOf(after);
			// The new visit goes directly after the visit it was added from, on the same leg.
			modifiedLeg.Schedule.Insert(index + 1, newVisit);

			// Regenerate waypoints
			GenerateWaypoints(modifiedLeg);
		}

		private void RemoveVisit(StationVisit visitToRemove)
		{
			// Single throws unless exactly one leg holds the visit.
			modifiedLegIndex = Model.Legs.IndexOf(Model.Legs.Single(l => l.Schedule.Contains(visitToRemove)));
			modifiedLeg.Schedule.Remove(visitToRemove);
			GenerateWaypoints(modifiedLeg);
		}

		private TimeSpan ClampCurrentTime(TimeSpan? notEarlierThan)
		{
			TimeSpan currentTime = Ctx.Deps.GameControllers.TimeController.CurrentTime;

			// Returns the later of the given time and the current game time; null means the
			// current time.
			if (notEarlierThan != null && notEarlierThan > currentTime) return (TimeSpan)notEarlierThan;
			return currentTime;
		}

		private void GenerateWaypoints()
		{
			GenerateWaypoints(updatedLeg: null);
		}

		private void GenerateWaypoints(ContractLeg updatedLeg)
		{
			// Corrections run before and after recalculation so the schedules and leg links stay
			// consistent with the changed stations.
			Model.CorrectAllOriginMandatoryDestinationAfterModification(null);

			Model.CorrectLegsAfterModification();

			foreach (ContractLeg leg in Model.Legs)
			{
				if (updatedLeg == null || leg == updatedLeg)
				{
					// Copy taken before recalculation so the visits can be restored if
					// recalculation leaves the schedule empty.
					List<StationVisit> extraVisits = leg.Schedule.ToList();

					// Waypoints, reversal, and contractedOutside all need to be corrected at this point as a result of station modifications
					Ctx.Deps.ContractController.RecalculateSchedule(leg, leg.Waypoints, Model.MaxSpeed);

					if (leg.Schedule.Count == 0)
						leg.Schedule.AddRange(extraVisits);
				}
			}

			Model.CorrectLegsAfterModification();

			RecalculateReward();

			// Synchronize the waypoints preset with the visits
			Ctx.Deps.ContractController.SetWaypointsPreset(modifiedLeg, modifiedLeg.Waypoints);

			ShowLeg(modifiedLeg);
		}

		private void RecalculateReward()
		{
			foreach (ContractLeg l in Model.Legs)
				l.RecalculateReward();
		}

		private void SelectionStarted()
		{
			// Stations already contracted on the edited leg get their signs disabled so they
			// cannot be picked again.
			HashSet<Station> contracted = modifiedLeg.Contracted.ToHashSet();

			// Update station signs
			foreach (Station station in Ctx.Deps.StationRepository.GetStations())
				if (station.StationSign != null)
					station.StationSign.SignEnabled = station.Active && !contracted.Contains(station);

			// Disable schedules
			foreach (StationVisitIndicatorPlaceable placeable in PlaceableGroup.OfType<StationVisitIndicatorPlaceable>())
				placeable.Active = false;

			foreach (RepeatedPathDecorationPlaceable placeable in PlaceableGroup.OfType<RepeatedPathDecorationPlaceable>())
				placeable.Enabled = false;

			// Disable waypoints
			foreach (ContractLegPlaceable placeable in PlaceableGroup.OfType<ContractLegPlaceable>())
				foreach (AbstractPlaceable nestedP in placeable.NestedPlaceables.OfType<AbstractPlaceable>())
					nestedP.Active = false;
		}

		private void SelectionFinished(IModelObject modelObject)
		{
			DisableNonContractStationSigns();

			// Show schedules again
			foreach (StationVisitIndicatorPlaceable placeable in PlaceableGroup.OfType<StationVisitIndicatorPlaceable>())
				placeable.Active = true;

			foreach (RepeatedPathDecorationPlaceable placeable in PlaceableGroup.OfType<RepeatedPathDecorationPlaceable>())
				placeable.Enabled = true;

			// Show waypoints again
			foreach (ContractLegPlaceable placeable in PlaceableGroup.OfType<ContractLegPlaceable>())
				foreach (AbstractPlaceable nestedP in placeable.NestedPlaceables.OfType<AbstractPlaceable>())
					nestedP.Active = true;
		}
	}
}

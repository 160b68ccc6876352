using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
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
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Game.FocusViews
{
	public class ActiveContractFocusView : AbstractContractFocusView
	{
		public override bool ZoomToPlaceables => false;

		private bool animatePaths = true;

		// Variables to hold currently selected train ordinal on the timeline
		private int selectedTrainOrdinal;

		// The current train can be selected by the timeline, or assigned to the contract leg
		private Train.Train shownTrain;
		/// <summary>
		/// Tracks its own PanelShown flag so repeated schedule events do not add or remove the
		/// panel twice.
		/// </summary>
		private ScheduleModifiedIndicatorModel scheduleModifiedIndicatorModel;

		public ActiveContractFocusView(ContractLeg legToDisplay = null)
		{
			DisplayedLeg = legToDisplay;
		}

		public override void PrepareView(PlaceableGroup placeableGroup)
		{
			// Subscribe to global events
			Ctx.Deps.InputActions.GameControls.TrainBottomBarShowContract.performed += Hide;
			Ctx.Deps.EventManager.TrainScheduleChanged += ScheduleChanged;

			// Universal preparation
			base.PrepareView(placeableGroup);

			// Determine which train ordinal to select on timeline by default
			// Exception for trial contract just takes prototype and doesn't search for train
			ContractLeg displayedLeg = DisplayedLeg.Contract.Legs.First();
			TimeSpan? estimatedArrival = displayedLeg.NextPrepareTime;

			// Falls back to ordinal 0 when the first leg has no next train.
			selectedTrainOrdinal = displayedLeg.NextTrain?.OrdinalInContract ?? default;

			// Trial contracts and contracts with a zero period keep the next train's ordinal and
			// the current offset; a zero period would make the loop below never end.
			if (Model.Status != ContractStatus.TRIAL && estimatedArrival != null && Model.Period != TimeSpan.Zero)
			{
				// Advance to the first train whose arrival is not yet past
				while (estimatedArrival < Ctx.Deps.GameControllers.TimeController.CurrentTime && !(selectedTrainOrdinal >= Model.MaxCount - 1))
				{
					// Each step moves one period later and one train further, e.g. arrival 08:00,
					// period 00:30, now 09:10 gives 09:30 and ordinal + 3.
					estimatedArrival += Model.Period;
					selectedTrainOrdinal++;
				}

				// Timeline is including prepare time, to get to the actual contract time the prepare time needs to be removed
				Offset = estimatedArrival.Value - displayedLeg.Prototype.PrepareTime;
			}

			PrepareContractLegView();

			// Prepare the contract adjustments model
			var model = new ContractAdjustmentsModel(Model, InfoPanelModel.PanelLocation.Right, InfoPanelModel.PanelOwnership.FocusView) { FullDisplay = true };
			Ctx.Deps.UI.InfoPanelsController.ShowInfoPanel(model);

			// Add the modified panel
			this.scheduleModifiedIndicatorModel = new ScheduleModifiedIndicatorModel(Model, InfoPanelModel.PanelLocation.Right, InfoPanelModel.PanelOwnership.FocusView, OnTimeChangedCallback);
		}

		public override BottomBarPlaceable DefaultBottomBarModel => new ContractFocusBottomBarPlaceable(DisplayedLeg.Contract, Offset)
		{
			SelectedLeg = DisplayedLeg,
		};

		private void Hide(InputAction.CallbackContext obj)
		{
			// Only closes when the bottom bar shows this same contract, so the shortcut does not
			// close the view for another contract's bar.
			if (!(Ctx.Deps.UI.BottomBarController.ActiveBottomBar is ContractFocusBottomBarPlaceable modelPlaceable) || modelPlaceable.Contract != DisplayedLeg.Contract) return;
			Ctx.Deps.FocusViewController.HideView();
		}

		protected override void PrepareContractLegView()
		{
			// Show current train even if it doesn't exist for current contract leg
			Train.Train currentTrain = DisplayedLeg.CurrentTrain?.OnBoard == true
				? DisplayedLeg.CurrentTrain
				: Model.Legs.FirstOrDefault(leg => leg.CurrentTrain?.OnBoard == true)?.CurrentTrain;
			if (currentTrain != null)
				PlaceableGroup.Add(new TrainSpritePlaceable(currentTrain, Ctx.Deps.Colors.TimelineCurrentColor));

			// Prepare leg for all legs
			foreach (ContractLeg leg in Model.Legs)
			{
				var legPlaceable = new ActiveContractLegPlaceable(leg, leg == DisplayedLeg, PlaceableGroup, animatePaths);
				PlaceableGroup.Add(legPlaceable);
			}

			// Animate is just for the first time, not when returning back from station visit controls
			animatePaths = false;

			// Let shown train be contract prototype, or train from timeline ordinal
			shownTrain = Model.Status == ContractStatus.TRIAL ? DisplayedLeg.Prototype
				: Ctx.Deps.TrainRepository.GetTrainsByContractLeg(DisplayedLeg).SingleOrDefault(train => train.OrdinalInContract == selectedTrainOrdinal);

			PreparePlatformIndicators();
			PrepareStationVisitEditingViews();
		}

		private void ScheduleChanged(Train.Train train, IEnumerable<StationVisit> __, TimeSpan? _)
		{
			// Watch only our contract's train
			if (train.ContractLeg?.Contract != Model) return;

			// Check if train doesn't exist for timeline ordinal
			// It should only happen when train finishes the contract and gets deleted while it's shown on timeline
			// At this point the FocusView can be hidden
			if (train == shownTrain && Ctx.Deps.TrainRepository.GetTrainByUuid(train.Uuid) == null)
			{
				Ctx.Deps.FocusViewController.HideView();
				return;
			}

			// Show / Hide modified panel inline
			if (this.scheduleModifiedIndicatorModel.PanelShown && this.scheduleModifiedIndicatorModel.ScheduleDiffers || !this.scheduleModifiedIndicatorModel.PanelShown && !this.scheduleModifiedIndicatorModel.ScheduleDiffers)
			{
				return;
			}

			if (!this.scheduleModifiedIndicatorModel.PanelShown)
			{
				Ctx.Deps.UI.InfoPanelsController.ShowInfoPanel(this.scheduleModifiedIndicatorModel);
				this.scheduleModifiedIndicatorModel.PanelShown = true;
				return;
			}
			
			Ctx.Deps.UI.InfoPanelsController.RemoveInfoPanel(this.scheduleModifiedIndicatorModel);
			this.scheduleModifiedIndicatorModel.PanelShown = false;
		}

		public override void RedrawPaths()
		{
			// Only the displayed leg searches its path again; other legs keep their current paths.
			PlaceableGroup.OfType<ActiveContractLegPlaceable>().ForEach(placeable =>
			{
				if (placeable.ContractLeg == DisplayedLeg) placeable.SearchPath(PlaceableGroup);
			});
		}

		/// <summary>
		/// Prefers the shown train's own visits, which can differ from the leg schedule after
		/// changes; idx must be valid for whichever list is used.
		/// </summary>
		protected override StationVisit VisitToShow(int idx) => shownTrain?.ScheduledVisits[idx] ?? DisplayedLeg.Schedule[idx];

		public override void Destroy()
		{
			// Must match the subscriptions made in PrepareView, otherwise the handlers outlive the
			// view.
			Ctx.Deps.InputActions.GameControls.TrainBottomBarShowContract.performed -= Hide;
			Ctx.Deps.EventManager.TrainScheduleChanged -= ScheduleChanged;

			base.Destroy();
		}
	}
}

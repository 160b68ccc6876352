/*
 * Editor variant of the contract detail model, shown in a ContractEditorView. It passes several
 * settings straight through to the underlying contract. It enables the accept button only when no
 * error condition applies. Which sections the editor shows depends on the current level's scoring
 * model. Accepting only closes the editor's focus view, while rejecting also hands the contract to
 * the contract controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Level;
using Game.Train;

namespace Game.Hud.InGame.InfoPanel.Variants {
	public class ContractEditorModel : ContractDetailModel {
		public bool ContractRejectionShown = false;

		public override Type ViewType => typeof(ContractEditorView);

		public int? WaveOccurrenceFactor {
			get => Contract.WaveOccurrenceFactor;
			set => Contract.WaveOccurrenceFactor = value; 
		}

		public bool BrakingPenalization { 
			get => Contract.BrakingPenalization;
			set => Contract.BrakingPenalization = value;
		}
		
		/// <summary>
		/// Any one of these conditions shows the errors section and, through
		/// AcceptButtonInteractable, disables the accept button.
		/// </summary>
		public bool ShowErrorsSection =>
			!EnoughStations ||
			!EnoughUniqueStations ||
			LocoRequired ||
			NoPathFound ||
			TopologyPossiblyOutdated ||
			HasAnyUnwantedVisitInThePast();


		/// <summary>
		/// True when no vehicle is a Locomotive, and also true for an empty composition because All
		/// returns true on an empty sequence.
		/// </summary>
		public bool LocoRequired => TrainComposition.All(vehicle => vehicle is not Locomotive);
		public override bool AcceptButtonInteractable => !ShowErrorsSection;
		/// <summary>
		/// The editor never checks whether stations are active, so the view's platforms-needed hint
		/// stays hidden.
		/// </summary>
		public override bool CheckIfStationsActive => false;
		public List<Vehicle> TrainComposition => Contract.TrainComposition;

		public bool ShowPenaltySection => Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score;
		public bool ShowEndlessRightHeader => Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy;
		public bool ShowTrainOccurrenceSection => Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour;
		/// <summary>
		/// Regional trains are allowed under every scoring model except RushHour.
		/// </summary>
		public bool RegionalTrainsAllowed => !(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour);
		
		public ContractEditorModel(Contract.Contract contract, PanelLocation panelLocation, PanelOwnership panelOwnership) : base(contract, panelLocation, panelOwnership) {
		}

		public void AcceptContract() {
			// The editor focus view is marked as having handled its hiding before HideView runs.
			// The ?. skips this step if no such view exists.
			Ctx.Deps.FocusViewController.GetView<EditorContractFocusView>()?.SetHidingHandled();
			Ctx.Deps.FocusViewController.HideView(changeGameMode: true);
		}

		public void RejectContract() {			
			Ctx.Deps.ContractController.Reject(Contract);
			Ctx.Deps.FocusViewController.HideView(changeGameMode: true);
		}
		
		public void SetTrainType(TrainType newTrainType) {
			Contract.ChangeTrainType(newTrainType);
		}

		/// <summary>
		/// Editor panels return no saved state.
		/// </summary>
		public override SavedInfoPanelModel? GetSavedState() => null;
	}
}

/*
 * Edits a contract inside an info panel. Init copies the ContractEditorModel's values into the
 * input fields, checkboxes, dropdown and toggle, and the public handlers write edited values back
 * to the model. A train type change goes through SetTrainType, which may ask for confirmation
 * before ConfirmSetTrainType updates the model, rebuilds the composition buttons and resets the
 * research awards. The composition buttons under trainVehiclesHolder and the model's
 * TrainComposition list are kept in step by index. Init must run before any handler, because it
 * stores the model and builds the two DOTween sequences that the reject buttons restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Hud.Elements;
using Game.Contract;
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Utils;
using Toggle = UnityEngine.UI.Toggle;
using UnityEngine.Assertions;
using Game.Train;

namespace Game.Hud.InGame.InfoPanel.Variants
{
	public class ContractEditorView : InfoPanelView
    {
		[SerializeField] private ContractDetailView contractDetailView = null;
		[SerializeField] private NormalButton declineButton = null;
		[Space]
		[SerializeField] private CanvasGroup bodyContentGroup = null;
		[SerializeField] private CanvasGroup rejectConfirmationContentGroup = null;
		[Header("Endless stuff")]
		[SerializeField] private GameObject endlessRightHeader = null;
		[SerializeField] private GameObject properties = null;

		[Header("Contract number")]
		[SerializeField] private TextMeshProUGUI sharpText;
		[SerializeField] private CustomInputField contractNumberInputField = null;

		[Header("Max speed")] 
		[SerializeField] private CustomInputField maxSpeedInputField;

		[Header("Train type")]
		[SerializeField] private List<CustomCheckbox> trainTypeCheckboxes = null;
		[SerializeField] private CustomCheckbox regionalTrainCheckbox = null;
		
		[SerializeField] private UnlockedByResearch intercityUnlockedBy;
		[SerializeField] private UnlockedByResearch freightUnlockedBy;
		[SerializeField] private UnlockedByResearch regionalUnlockedBy;
		[SerializeField] private UnlockedByResearch urbanUnlockedBy;

		[Header("Train composition")]
		[SerializeField] private ScrollRect scrollRect = null;
		[SerializeField] private GameObject vehiclesList = null;
		[SerializeField] private TrainVehicleButton trainVehicleButton = null;
		[SerializeField] private Transform trainVehiclesHolder = null;

		[Header("Train Occurrence")]
		[SerializeField] private GameObject trainOccurrenceSection;
		[SerializeField] private TMP_Dropdown trainOccurrenceDropdown = null;


		[Header("Braking Penalty")]
		[SerializeField] private GameObject brakingPenaltySection;
		[SerializeField] private ToggleButton brakingPenaltyToggle = null;
		[SerializeField] private Tooltip brakingPenaltyEnabledTooltip = null;

		[Header("Errors Section")]
		[SerializeField] private GameObject errorsSection;
		[SerializeField] private GameObject locoRequiredError = null;
		[SerializeField] private GameObject moreStationsNeeded;
		[SerializeField] private GameObject noPathFound;
		[SerializeField] private GameObject topologyInaccurateWarning = null;

		[Header("Localizations")]
		[SerializeField] private CachedLocalizedString lsConfirmTrainTypeTitle = null;
		[SerializeField] private CachedLocalizedString lsConfirmTrainTypeDescription = null;
		[SerializeField] private CachedLocalizedString lsYes = null;
		[SerializeField] private CachedLocalizedString lsNo = null;

		/// <summary>
		/// Flipped by PlusVehicleButtonClicked; it starts false, so the first click shows the
		/// vehicles list.
		/// </summary>
		private bool vehiclesListShown;

		private ContractEditorModel contractEditorModel;

		/// <summary>
		/// Built once by SetupAnimations and not auto-killed, so Restart can replay it. OnKill
		/// clears the field so a later SetupAnimations call builds a new one.
		/// </summary>
		private Sequence showRejectContractContent;
		private Sequence hideRejectContractContent;


		public override void Init(InfoPanelModel model)
        {
			base.Init(model);
			SetupAnimations();
			// Restarting and then completing the hide sequence jumps it to its end at once, so the
			// body is shown and the rejection confirmation is hidden with no visible fade.
			this.hideRejectContractContent.Restart();
			this.hideRejectContractContent.Complete();

			// The model must be a ContractEditorModel: the as cast gives null otherwise, and the
			// next access to contractEditorModel throws.
			this.contractEditorModel = model as ContractEditorModel;
			this.contractDetailView.Init(model);
			sharpText.text = "#";

			this.contractNumberInputField.InputField.text = this.contractEditorModel.ContractNumber;

			// The chained assignment gives all four UnlockedByResearch components the same value:
			// disabled in the editor, enabled in every other mode.
			var isEditor = Deps.CurrentMode == GameMode.Editor;
			bool urbanAndRegionalTrainVisible;
			urbanUnlockedBy.enabled = urbanAndRegionalTrainVisible = regionalUnlockedBy.enabled = !isEditor;
			freightUnlockedBy.enabled = intercityUnlockedBy.enabled = urbanAndRegionalTrainVisible;

			if (isEditor)
            {
				// Only in the editor does the regional checkbox follow the model's
				// RegionalTrainsAllowed; in other modes its interactable state is left as it is.
				this.regionalTrainCheckbox.Interactable = this.contractEditorModel.RegionalTrainsAllowed;
            }

			DisplayCurrentTrainType();
			SetContractAward();

			// The dropdown keeps its options between Init calls, so they are filled only once.
			// That gives ten entries, "1" to "10", with option index 0 showing "1".
			if (!this.trainOccurrenceDropdown.options.Any())
			{
				for (var i = 1; i <= 10; i++)
				{
					this.trainOccurrenceDropdown.options.Add(new TMP_Dropdown.OptionData(i.ToString()));
				}	
			}
			if (contractEditorModel.WaveOccurrenceFactor.HasValue)
			{
				// The stored factor is an option index, as SetTrainOccurrence writes it, so a
				// factor of 2 shows "3". When the model has no factor, the dropdown keeps its
				// previous selection.
				this.trainOccurrenceDropdown.SetValueWithoutNotify(contractEditorModel.WaveOccurrenceFactor.Value);	
			}
			
			// Set without notify so no change listener fires. SetBrakingPenalty flips the model
			// flag instead of reading the toggle, so a call from here would invert the flag.
			this.brakingPenaltyToggle.SetIsOnWithoutNotify(this.contractEditorModel.BrakingPenalization);
			this.brakingPenaltySection.SetActive(this.contractEditorModel.ShowPenaltySection);
			this.brakingPenaltyEnabledTooltip.enabled = this.contractEditorModel.BrakingPenalization;

			this.endlessRightHeader.SetActive(this.contractEditorModel.ShowEndlessRightHeader);
			// The properties object is always hidden when the panel opens.
			this.properties.SetActive(false);
			this.trainOccurrenceSection.SetActive(this.contractEditorModel.ShowTrainOccurrenceSection);
			
			this.errorsSection.SetActive(this.contractEditorModel.ShowErrorsSection);

			this.declineButton.gameObject.SetActive(Deps.CurrentMode == GameMode.Play);
		}
        
        /// <summary>
        /// Each UI update re-reads the model's error flags, so the warnings follow model changes
        /// made outside this view.
        /// </summary>
        protected override void OnUiUpdate()
        {
	        base.OnUiUpdate();
	        this.errorsSection.SetActive(this.contractEditorModel.ShowErrorsSection);
	        this.moreStationsNeeded.SetActiveWithCheck(!this.contractEditorModel.EnoughStations);
	        this.noPathFound.SetActiveWithCheck(this.contractEditorModel.NoPathFound);
	        this.topologyInaccurateWarning.SetActiveWithCheck(this.contractEditorModel.TopologyPossiblyOutdated);
        }

        #region Contract acceptation methods
        /// <summary>
        /// Each sequence is built only when its field is null, so repeated Init calls reuse the
        /// same sequences. Each sequence first moves input to the incoming group and fades the
        /// outgoing group out over 0.2 s. It then swaps which object is active and fades the
        /// incoming group in over another 0.2 s, about 0.4 s in total. SetLink ties both sequences
        /// to this GameObject's lifetime.
        /// </summary>
        private void SetupAnimations()
	    {
		    if (this.showRejectContractContent == null)
		    {
			    this.showRejectContractContent = DOTween.Sequence()
					    .PrependCallback(() =>
					    {
						    this.bodyContentGroup.interactable = false;
						    this.bodyContentGroup.blocksRaycasts = false;
						    // Alpha is reset to 1 so the fade always starts from fully visible,
						    // even when the last run ended part way.
						    this.bodyContentGroup.alpha = 1;
					    
						    this.rejectConfirmationContentGroup.interactable = true;
						    this.rejectConfirmationContentGroup.blocksRaycasts = true;
					    })
					    .Join(this.bodyContentGroup.DOFade(0, 0.2f))
					    .AppendCallback(() =>
					    {
						    this.bodyContentGroup.gameObject.SetActive(false);
						    this.rejectConfirmationContentGroup.gameObject.SetActive(true);
					    })
					    .Join(this.rejectConfirmationContentGroup.DOFade(1, 0.2f))
					    .SetAutoKill(false)
					    .SetLink(gameObject)
					    .OnKill(() => this.showRejectContractContent = null);
            }

            if (this.hideRejectContractContent == null)
            {
	            this.hideRejectContractContent = DOTween.Sequence()
					    .PrependCallback(() =>
					    {
						    this.rejectConfirmationContentGroup.interactable = false;
						    this.rejectConfirmationContentGroup.blocksRaycasts = false;
						    this.rejectConfirmationContentGroup.alpha = 1;
					    
						    this.bodyContentGroup.interactable = true;
						    this.bodyContentGroup.blocksRaycasts = true;
					    })
					    .Join(this.rejectConfirmationContentGroup.DOFade(0, 0.2f))
					    .AppendCallback(() =>
					    {
						    this.rejectConfirmationContentGroup.gameObject.SetActive(false);
						    this.bodyContentGroup.gameObject.SetActive(true);
					    })
					    .Join(this.bodyContentGroup.DOFade(1, 0.2f))
					    .SetAutoKill(false)
					    .SetLink(gameObject)
					    .OnKill(() => this.hideRejectContractContent = null);    
            }
        }
	    #endregion
	    
		/// <summary>
		/// An empty field is replaced by "000" in both the field and the model. AcceptedClicked
		/// calls this method so the number is committed before acceptance.
		/// </summary>
		public void SetContractNumber()
		{
			var number = this.contractNumberInputField.InputField.text;
			if (string.IsNullOrEmpty(number))
			{
				number = "000"; // default contract number 
				this.contractNumberInputField.InputField.text = number;
			}

			this.contractEditorModel.ContractNumber = number;
		}

		public void SetMaxSpeed()
		{
			// Text that does not parse as an int keeps the model's speed and shows it again in the field.
			// The result is clamped to 40..255, for example 300 becomes 255 and 10 becomes 40.
			if (!int.TryParse(this.maxSpeedInputField.InputField.text, out var maxSpeed))
			{
				this.maxSpeedInputField.InputField.text = contractEditorModel.Contract.MaxSpeed.ToString();
				return;
			}
			
			if (maxSpeed > 255)
			{
				maxSpeed = 255;
			}
			else if (maxSpeed < 40)
			{
				maxSpeed = 40;
			}
			
			this.contractEditorModel.MaxSpeed = maxSpeed;
		}

		#region Train type methods

		/// <summary>
		/// Index order is 0 commuter, 1 urban, 2 IC, 3 freight and 4 regional. It must match the
		/// trainTypeCheckboxes list and the reverse mapping in RefreshTrainTypeCheckboxDelayed. An
		/// index outside 0..4 throws ArgumentException.
		/// </summary>
		public void SetTrainType(int trainTypeIndex)
		{
			TrainType newTrainType;
			switch (trainTypeIndex)
			{
				case 0:
					newTrainType = TrainType.COMMUTER;
					break;
				case 1:
					newTrainType = TrainType.URBAN;
					break;
				case 2:
					newTrainType = TrainType.IC;
					break;
				case 3:
					newTrainType = TrainType.FREIGHT;
					break;
				case 4:
					newTrainType = TrainType.REG;
					break;
				default:
					throw new ArgumentException("Index not valid for any train type");
			}

			// The checkboxes show the new type at once, before any confirmation. Answering "No"
			// restores the model's type through DisplayCurrentTrainType.
			StartCoroutine(this.RefreshTrainTypeCheckboxDelayed(newTrainType));

			// A dialog is shown only when the contract has more than one leg and the new type is
			// not regional. For example, two legs and index 2 ask first, while one leg, or index
			// 4, apply the change directly.
			if (this.contractEditorModel.Contract.Legs.Count > 1 && trainTypeIndex != 4)
			{
				//continuity check not applicable to regional trains
				Modals.GenericModal.ModalDialogBuilder re=ModalDialogUiController.CreateTopmostModalDialog();
				re.WithTitle(lsConfirmTrainTypeTitle) .WithText(lsConfirmTrainTypeDescription);
				re.WithButton(lsYes, () =>
				{
					ConfirmSetTrainType(newTrainType);
				});
				
				re.WithButton(lsNo, () =>
				{
					
					this.DisplayCurrentTrainType();
				});
				re.Show();
			}    
			else
			{
				ConfirmSetTrainType(newTrainType);
			}
		}

		private void ConfirmSetTrainType(TrainType trainType)
		{
			if (this.contractEditorModel.TrainType == trainType)
			{
				// User confirmed, but switched back to the current type
				this.StartCoroutine(this.RefreshTrainTypeCheckboxDelayed(this.contractEditorModel.TrainType));
				return;
			}

			// The model changes first, because the next three calls read it. They rebuild the
			// composition and speed field, reset the award split, and refresh the station-based
			// details.
			this.contractEditorModel.SetTrainType(trainType);
			this.DisplayCurrentTrainType();
			this.SetContractAward();

			this.contractDetailView.RefreshStationBased();
		}

		public void RefreshContractNumber()
		{
			this.contractNumberInputField.InputField.text = this.contractEditorModel.ContractNumber;
		}

		public void RefreshMaxSpeed()
		{
			this.maxSpeedInputField.InputField.text = contractEditorModel.Contract.MaxSpeed.ToString();
		}

		public void RefreshContractAward()
		{
			this.contractDetailView.RefreshPoints();
		}

		/// <summary>
		/// Redraws the type checkboxes and the composition buttons from the model and rewrites the
		/// max speed field. The SetTrainType dialog's "No" path uses it to undo the early checkbox
		/// change.
		/// </summary>
		public void DisplayCurrentTrainType()
		{
			StartCoroutine(this.RefreshTrainTypeCheckboxDelayed(this.contractEditorModel.TrainType));
			this.DisplayCurrentTrainComposition();
			this.maxSpeedInputField.InputField.text = contractEditorModel.Contract.MaxSpeed.ToString();
		}

		/// <summary>
		/// Clears every checkbox at once, then ticks the one for the given type at the end of the
		/// frame. An unknown type throws when StartCoroutine runs the code before the first yield.
		/// </summary>
		private IEnumerator RefreshTrainTypeCheckboxDelayed(TrainType trainType)
		{
			int trainTypeIndex;
			switch (trainType)
			{
				case TrainType.COMMUTER:
					trainTypeIndex = 0;
					break;
				case TrainType.URBAN:
					trainTypeIndex = 1;
					break;
				case TrainType.IC:
					trainTypeIndex = 2;
					break;
				case TrainType.FREIGHT:
					trainTypeIndex = 3;
					break;
				case TrainType.REG:
					trainTypeIndex = 4;
					break;
				default:
					throw new ArgumentException("Index not valid for any train type");
			}

			foreach (var trainTypeCheckbox in this.trainTypeCheckboxes)
			{
				trainTypeCheckbox.SetIsOnWithoutNotify(false);
			}

			yield return new WaitForEndOfFrame();

			// The list needs at least five entries in the index order of SetTrainType.
			this.trainTypeCheckboxes[trainTypeIndex].SetIsOnWithoutNotify(true);
		}

		private void SetContractAward()
		{
			// Commuter and IC trains give one primary research award; every other type gives one
			// secondary award instead.
			if (this.contractEditorModel.TrainType is TrainType.COMMUTER or TrainType.IC)
			{
				this.contractEditorModel.PrimaryResearchAward = 1;
				this.contractEditorModel.SecondaryResearchAward = 0;
			}
			else
			{
				this.contractEditorModel.PrimaryResearchAward = 0;
				this.contractEditorModel.SecondaryResearchAward = 1;
			}
			
			this.contractDetailView.RefreshPoints();
		}

		#endregion

		#region Train composition methods

		public void PlusVehicleButtonClicked()
		{
			this.vehiclesListShown = !vehiclesListShown; 
			this.vehiclesList.SetActive(this.vehiclesListShown);
		}

		/// <summary>
		/// Builds a default composition: a locomotive, then the passenger cars, then the cargo
		/// cars, and a second locomotive if the type is bidirectional. For example, 3 passenger
		/// cars, no cargo cars and bidirectional gives loco, 3 passenger cars, loco.
		/// </summary>
		private void SetTrainComposition(TrainType trainType)
		{
			this.ClearTrainComposition();

			this.CreateTrainVehicle((int)VehicleCode.LOCOMOTIVE);

			for (var i = 0; i < TrainTypeConfig.PassengerCars(trainType); i++) 
				this.CreateTrainVehicle((int)VehicleCode.PASSENGER_CAR);

			for (var i = 0; i < TrainTypeConfig.CargoCars(trainType); i++) 
				this.CreateTrainVehicle((int)VehicleCode.CARGO_CAR);
			
			if (TrainTypeConfig.Bidirectional(trainType)) 
				this.CreateTrainVehicle((int)VehicleCode.LOCOMOTIVE);
		}

		public void DisplayCurrentTrainComposition()
		{
			// The list is copied first, because ClearTrainComposition empties the model's list and
			// CreateTrainVehicle appends to it again. Entries that are not one of the three
			// vehicle types are dropped.
			var savedComposition = this.contractEditorModel.TrainComposition.ToList();
			this.ClearTrainComposition();

			foreach (var vehicle in savedComposition)
			{
				switch (vehicle)
				{
					case Locomotive:
						this.CreateTrainVehicle((int)VehicleCode.LOCOMOTIVE);
						break;
					case PassengerCar:
						this.CreateTrainVehicle((int)VehicleCode.PASSENGER_CAR);
						break;
					case CargoCar:
						this.CreateTrainVehicle((int)VehicleCode.CARGO_CAR);
						break;
				}
			}
		}

		/// <summary>
		/// Destroys every vehicle button, empties the model's list and re-evaluates the
		/// locomotive-required error.
		/// </summary>
		private void ClearTrainComposition()
		{
			foreach (var trainVehicleButton in this.trainVehiclesHolder.GetComponentsInChildren<TrainVehicleButton>())
				Destroy(trainVehicleButton.gameObject);

            this.contractEditorModel.TrainComposition.Clear();
			this.CheckTrainComposition();
		}

		/// <summary>
		/// Adds one button and the matching model entry at the end, so button position and list
		/// index stay equal. TrainVehicleDeleted and TrainVehicleChanged rely on that.
		/// </summary>
		private void CreateTrainVehicle(int codeIndex)
		{
			var trainVehicle = Instantiate(this.trainVehicleButton, this.trainVehiclesHolder);
			trainVehicle.SetCode(codeIndex);
			// Runs after layout at the end of the frame; an x of 1 scrolls to the right end, where
			// the new vehicle sits.
			this.StartCoroutine(this.SetCompositionScrollDelayed());

			switch ((VehicleCode)codeIndex)
			{
				case VehicleCode.LOCOMOTIVE:
					this.contractEditorModel.TrainComposition.Add(new Locomotive());
					break;
				case VehicleCode.PASSENGER_CAR:
					this.contractEditorModel.TrainComposition.Add(new PassengerCar());
					break;
				case VehicleCode.CARGO_CAR:
					this.contractEditorModel.TrainComposition.Add(new CargoCar());
					break;
			}

			this.CheckTrainComposition();
		}

		private IEnumerator SetCompositionScrollDelayed()
		{
			yield return new WaitForEndOfFrame();
			this.scrollRect.normalizedPosition = new Vector2(1, this.scrollRect.normalizedPosition.y);
		}

		public void AddTrainVehicleClicked(int codeIndex)
		{
			this.CreateTrainVehicle(codeIndex);
		}
		
		public void TrainVehicleDeleted(int vehicleIndex)
		{
			// The index must lie inside the list, or RemoveAt throws ArgumentOutOfRangeException.
			this.contractEditorModel.TrainComposition.RemoveAt(vehicleIndex);
			this.CheckTrainComposition();
		}

		/// <summary>
		/// Replaces an entry in place by removing it and inserting at the same index. For example,
		/// index 2 with the cargo code removes entry 2 and inserts a CargoCar there, and other
		/// positions stay where they were.
		/// </summary>
		public void TrainVehicleChanged(int vehicleIndex, int replacedBy)
		{
			this.TrainVehicleDeleted(vehicleIndex);

			switch ((VehicleCode)replacedBy)
			{
				case VehicleCode.LOCOMOTIVE:
					this.contractEditorModel.TrainComposition.Insert(vehicleIndex, new Locomotive());
					break;
				case VehicleCode.PASSENGER_CAR:
					this.contractEditorModel.TrainComposition.Insert(vehicleIndex, new PassengerCar());
					break;
				case VehicleCode.CARGO_CAR:
					this.contractEditorModel.TrainComposition.Insert(vehicleIndex, new CargoCar());
					break;
			}
			this.CheckTrainComposition();
		}

		private void CheckTrainComposition()
		{
			this.locoRequiredError.SetActiveWithCheck(this.contractEditorModel.LocoRequired);
		}

		#endregion

		/// <summary>
		/// Stores the dropdown's option index, 0..9, not the number shown, which is one higher.
		/// </summary>
		public void SetTrainOccurrence()
		{
			this.contractEditorModel.WaveOccurrenceFactor = this.trainOccurrenceDropdown.value;
		}

		public void SetBrakingPenalty()
		{
			// Flips the stored flag rather than reading the toggle; the tooltip is enabled only
			// while penalization is on.
			this.contractEditorModel.BrakingPenalization = !this.contractEditorModel.BrakingPenalization;
			this.brakingPenaltyEnabledTooltip.enabled = this.contractEditorModel.BrakingPenalization;
		}

		#region Buttons callback methods
		
		public void AcceptedClicked() 
		{
			SetContractNumber();
			contractEditorModel.AcceptContract();
		}
		/// <summary>
		/// Records that the rejection view is showing and plays the fade to it. The sequence exists
		/// only after Init.
		/// </summary>
		public void RejectClicked() 
		{
			this.contractEditorModel.ContractRejectionShown = true;
			this.showRejectContractContent.Restart();
		}
		public void ConfirmRejectClicked() 
		{
			this.contractEditorModel.RejectContract();
		}
		public void CancelRejectClicked()
		{
			this.contractEditorModel.ContractRejectionShown = false;
			this.hideRejectContractContent.Restart();
		}

		#endregion
    }
}

/*
 * Shows one contract's details in an info panel, reading everything from a ContractDetailModel.
 * Init stores the model and fills the fields that are set once, and OnUiUpdate re-reads the model
 * each time the base panel calls it. The refresh helpers keep the last value they displayed, so
 * they rewrite text and replay a punch animation only when that value changes. Awake builds the
 * two reusable punch tweens that the helpers restart. Init must run before any refresh method or
 * button handler, since those dereference the stored model without a null check.
 */
using System;
using DG.Tweening;
using Game.Context;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using PrimaryButton = UIElements.NormalButton;
using TMPro;

namespace Game.Hud.InGame.InfoPanel.Variants {
	public class ContractDetailView : InfoPanelView {
		
		[Header("Header Part")]
		[SerializeField] TextMeshProUGUI icon = null!;
		[SerializeField] TextMeshProUGUI contractNumber = null!;
		[SerializeField] TextMeshProUGUI trainType = null!;
		[SerializeField] GameObject maxSpeedCaption = null!;
		[SerializeField] GameObject targetSpeedCaption = null!;
		[SerializeField] TextMeshProUGUI speed = null!;
		[SerializeField] GameObject greenPointPanel = null!;
		[SerializeField] TrainWithNumber greenPointsAmount = null!;
		[SerializeField] GameObject redPointPanel = null!;
		[SerializeField] TrainWithNumber redPointsAmount = null!;
		[SerializeField] GameObject bluePointPanel = null!;
		[SerializeField] TrainWithNumber bluePointsAmount = null!;
		[SerializeField] TextMeshProUGUI allowedDelay = null!;
		
		[Header("Body Part - Com / IC/ Fr")]
		[SerializeField] GameObject travelTime = null!;
		[SerializeField] TextMeshProUGUI travelTimeActual = null!;
		[SerializeField] ContractSatisfactionBarView satisfactionBar = null!;
		[SerializeField] GameObject improvementHint = null!;
		
		[Header("Body Part - Urban")]
		[SerializeField] GameObject uniqueStations = null!;
		[SerializeField] TextMeshProUGUI paymentPerStation = null!;
		[FormerlySerializedAs("numberOfStationIsEstimate")] [SerializeField] Tooltip numberOfStationIsIllustrative = null!;
		[SerializeField] Tooltip numberOfStationIsFromSchedule = null!;
		[SerializeField] TextMeshProUGUI numberOfStations = null!;
		
		[Header("Body Part - Common")]
		[SerializeField] TextMeshProUGUI paymentPerInstanceActual = null!;
		[SerializeField] TextMeshProUGUI mandatoryTrains = null!;
		[SerializeField] TextMeshProUGUI period = null!;
		[SerializeField] TextMeshProUGUI stopsAtEveryStation = null!;
		
		[SerializeField] GameObject buttonsHolder = null!;
		[SerializeField] PrimaryButton acceptButton = null!;
		[SerializeField] GameObject declineHint = null!;
		[SerializeField] GameObject createOfferedContractHint = null!;
		
		[SerializeField] GameObject platformsNeeded = null!;
		[SerializeField] GameObject moreUniqueStationsNeeded = null!;
		[SerializeField] GameObject visitInThePast = null!;
		
		[SerializeField] GameObject state = null!;
		[SerializeField] GameObject stateIcon = null!;
		[SerializeField] TextMeshProUGUI stateText = null!;
		
		[SerializeField] CustomCheckbox endlessCheckbox = null!;
		
		[Header("Localization Strings")]
		[SerializeField] CachedLocalizedString lsPeriod = null!;
		[SerializeField] CachedLocalizedString lsMandatoryTrains = null!;
		[SerializeField] CachedLocalizedString lsPaymentPerStation = null!;
		[SerializeField] CachedLocalizedString lsNumberOfStations = null!;
		private ContractDetailModel? contractDetailModel;

		/// <summary>
		/// Last values written to the UI. Null means nothing has been shown yet, so a nullable
		/// compared with a real value is unequal and the first refresh always writes.
		/// </summary>
		private TimeSpan? travelTimeActualDisplayed;
		private int? displayedNumberOfStations;
		private Tweener? travelTimeChangeAnimation;
		private Tweener? paymentPerInstanceChangeAnimation;
		
		private int? paymentPerInstanceActualDisplayed;
		private int? paymentPerTrainMaximumDisplayed;

		public PrimaryButton AcceptButton => acceptButton;

		protected override void Awake() {
			base.Awake();
			// Each tween is built once. SetAutoKill(false) keeps it alive after it finishes so
			// Restart can replay it. SetLink kills it with the game object, and OnKill clears the
			// field so later ?.Restart calls do nothing.
			this.travelTimeChangeAnimation = travelTimeActual.transform.DOPunchScale(new Vector3(0.06f, 0.06f, 0.06f), 0.3f, 10, 1f)
					.SetAutoKill(false)
					.SetLink(gameObject)
					.OnKill(() => travelTimeChangeAnimation = null);
			this.paymentPerInstanceChangeAnimation = paymentPerInstanceActual.transform.DOPunchScale(new Vector3(0.06f, 0.06f, 0.06f), 0.3f, 10, 1f)
					.SetAutoKill(false)
					.SetLink(gameObject)
					.OnKill(() => paymentPerInstanceChangeAnimation = null);
		}

		public override void Init(InfoPanelModel model) {
			base.Init(model);
			// Init expects a ContractDetailModel. Any other model type makes this cast give null,
			// and the next line then throws.
			contractDetailModel = model as ContractDetailModel;

			contractNumber.text = contractDetailModel!.ContractNumber;
			trainType.text = contractDetailModel.TrainType.ToString();

			// In this view the speed line always uses the maximum-speed caption.
			targetSpeedCaption.SetActive(false);
			maxSpeedCaption.SetActive(true);
			speed.text = contractDetailModel.MaxSpeed.Kmph();
			RefreshPoints();
			stopsAtEveryStation.gameObject.SetActiveWithCheck(contractDetailModel.StopsAtEveryStation);
			mandatoryTrains.gameObject.SetActiveWithCheck(true);
			lsMandatoryTrains.FillLocalizedStringOnce(s => mandatoryTrains.text = s.ReplaceHighlight(), contractDetailModel.MandatoryTrains);
			// The period is passed as a total number of minutes, for example 1.5 hours gives 90.
			lsPeriod.FillLocalizedStringOnce(s => period.text = s.ReplaceHighlight(), contractDetailModel.Period.TotalMinutes);

			buttonsHolder.gameObject.SetActiveWithCheck(contractDetailModel.ControlButtonsVisible);
			platformsNeeded.SetActiveWithCheck(contractDetailModel.CheckIfStationsActive && !contractDetailModel.AllStationsActive);
			moreUniqueStationsNeeded.SetActiveWithCheck(!contractDetailModel.EnoughUniqueStations);
			visitInThePast.SetActiveWithCheck(contractDetailModel.HasAnyUnwantedVisitInThePast());

			travelTime.SetActiveWithCheck(contractDetailModel.TravelTimeDisplayed);
			improvementHint.SetActiveWithCheck(contractDetailModel.ImprovementHintDisplayed);

			uniqueStations.SetActiveWithCheck(contractDetailModel.UniqueStationsDisplayed);
			// For urban contracts the station and reward values are drawn right away instead of
			// waiting for the first OnUiUpdate. Otherwise the accept button starts from
			// AllStationsActive until OnUiUpdate sets it from AcceptButtonInteractable.
			if (contractDetailModel.UniqueStationsDisplayed) {
				lsPaymentPerStation.FillLocalizedStringOnce(s => paymentPerStation.text = s.ReplaceHighlight(), contractDetailModel.PaymentPerStation);
				numberOfStationIsIllustrative.enabled = contractDetailModel.NumberOfStationIsIllustrative;
				numberOfStationIsFromSchedule.enabled = !contractDetailModel.NumberOfStationIsIllustrative;

				RefreshStationBased();
				RefreshRewardBased();
			}
			else {
				this.acceptButton.Interactable = contractDetailModel.AllStationsActive;
			}

			allowedDelay.text = contractDetailModel.AllowedDelay.ToString();

			// A status icon is shown only for fulfilled contracts, and the status text is always
			// localized.
			state.gameObject.SetActive(contractDetailModel.StateRelevant);
			stateIcon.SetActive(contractDetailModel.Contract.Status == Contract.ContractStatus.FULFILLED);
			stateText.text = Ctx.Deps.LocalizationController.LocalizeContractStatus(contractDetailModel.Contract.Status);

			// The endless checkbox is hidden when ContinueFulfilled is null, and then starts
			// unchecked. Its Tooltip component must exist, and it receives the mandatory train
			// count as its parameter.
			endlessCheckbox.gameObject.SetActive(contractDetailModel.ContinueFulfilled != null);
			endlessCheckbox.SetIsOnWithoutNotify(contractDetailModel.ContinueFulfilled ?? false);
			endlessCheckbox.GetComponent<Tooltip>()!.LocalizationParameters = new object[] { contractDetailModel.MandatoryTrains };
		}

		public void RefreshPoints() {
			// A panel is hidden when its award is zero or less. With FullDisplay the per-leg award
			// is shown unchanged. Otherwise it is multiplied by the leg count, so an award of 3
			// with 4 legs shows 12. The blue panel is always hidden.
			greenPointPanel.SetActiveWithCheck(contractDetailModel!.PrimaryResearchAward > 0);
			greenPointsAmount.SetNumber(contractDetailModel.FullDisplay ? contractDetailModel.PrimaryResearchAward : contractDetailModel.PrimaryResearchAward * contractDetailModel.Contract.Legs.Count, animateChange: true);
			
			redPointPanel.SetActiveWithCheck(contractDetailModel.SecondaryResearchAward > 0);
			redPointsAmount.SetNumber(contractDetailModel.FullDisplay ? contractDetailModel.SecondaryResearchAward : contractDetailModel.SecondaryResearchAward * contractDetailModel.Contract.Legs.Count, animateChange: true);
			
			bluePointPanel.SetActiveWithCheck(false);
		}

		private void RefreshRewardBased() {
			// Redraws only when either the actual payment or the per-train maximum from the
			// satisfaction bar model differs from what was last shown. A change in either value
			// replays the punch animation and refreshes the bar.
			if (paymentPerInstanceActualDisplayed == contractDetailModel!.ContractSatisfactionBarModel.PaymentPerInstanceActual &&
				paymentPerTrainMaximumDisplayed == contractDetailModel.ContractSatisfactionBarModel.PaymentPerTrainMaximum) {
				return;
			}

			paymentPerInstanceActualDisplayed = contractDetailModel.ContractSatisfactionBarModel.PaymentPerInstanceActual;
			paymentPerTrainMaximumDisplayed = contractDetailModel.ContractSatisfactionBarModel.PaymentPerTrainMaximum;
			paymentPerInstanceChangeAnimation?.Restart();
			paymentPerInstanceActual.text = contractDetailModel.PaymentPerInstanceActual.Money();
			
			satisfactionBar.Refresh(contractDetailModel.ContractSatisfactionBarModel);
			
			// The improvement hint is re-evaluated together with the payment, because it is set
			// here and in Init only.
			improvementHint.SetActiveWithCheck(contractDetailModel.ImprovementHintDisplayed);
		}
		
		/// <summary>
		/// This is called only from OnUiUpdate and only while the travel time is displayed. The
		/// cached value is updated before the localized text arrives through the callback.
		/// </summary>
		private void RefreshTimingBased() {
			
			if (travelTimeActualDisplayed == contractDetailModel!.TravelTimeActual) {
				return;
			}
			travelTimeActualDisplayed = contractDetailModel.TravelTimeActual;

			Deps.LocalizationController.Minutes(contractDetailModel.TravelTimeActual, s => travelTimeActual.text = s);
			travelTimeChangeAnimation?.Restart();
		}

		public void RefreshStationBased() {
			// The station count is cached, so the count text and hint are refreshed only when
			// the count changes. The accept button is re-evaluated on every call.
			acceptButton.Interactable = contractDetailModel!.AcceptButtonInteractable;
			if (displayedNumberOfStations == contractDetailModel.NumberOfStations) {
				return;
			}

			displayedNumberOfStations = contractDetailModel.NumberOfStations;
			lsNumberOfStations.FillLocalizedStringOnce(s => numberOfStations.text = s.ReplaceHighlight(), contractDetailModel.NumberOfStations);
			
			moreUniqueStationsNeeded.SetActiveWithCheck(!contractDetailModel.EnoughUniqueStations);
		}

		/// <summary>
		/// This does nothing until Init has stored a model.
		/// </summary>
		protected override void OnUiUpdate() {
			base.OnUiUpdate();

			if (contractDetailModel == null) {
				return;
			}
			
			buttonsHolder.SetActiveWithCheck(contractDetailModel.ControlButtonsVisible);
			// The two hints exclude each other through IsCustomContract, and FullDisplay hides
			// both.
			declineHint.SetActiveWithCheck(!contractDetailModel.FullDisplay && !contractDetailModel.IsCustomContract);
			createOfferedContractHint.SetActiveWithCheck(!contractDetailModel.FullDisplay && contractDetailModel.IsCustomContract);
			platformsNeeded.SetActiveWithCheck(contractDetailModel.CheckIfStationsActive && !contractDetailModel.AllStationsActive);
			visitInThePast.SetActiveWithCheck(contractDetailModel.HasAnyUnwantedVisitInThePast());

			icon.text = contractDetailModel.Icon;

			period.gameObject.SetActiveWithCheck(contractDetailModel.PeriodDisplayed);
			RefreshRewardBased();
			if (contractDetailModel.TravelTimeDisplayed) {
				RefreshTimingBased();
			}

			// Either branch sets the accept button from AcceptButtonInteractable. The urban branch
			// does it inside RefreshStationBased.
			if (contractDetailModel.UniqueStationsDisplayed) {
				RefreshStationBased();
			}
			else {
				acceptButton.Interactable = contractDetailModel.AcceptButtonInteractable;
			}
		}

		/// <summary>
		/// The button handlers only forward to the model and depend on Init having run.
		/// </summary>
		public void AcceptClicked() {
			contractDetailModel!.AcceptContract();
		}

		public void DeclineClicked() {
			contractDetailModel!.RejectContract();
		}

		/// <summary>
		/// Copies the checkbox state to the model. Init sets the checkbox from the same property.
		/// </summary>
		public void EndlessSettingsChanged() {
			contractDetailModel!.ContinueFulfilled = endlessCheckbox.IsOn;
		}
	}
}

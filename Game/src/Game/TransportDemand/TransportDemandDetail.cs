/*
 * Renders one transport demand from a TransportDemandDetailPlaceable, which supplies every shown
 * value; the panel only reads it, apart from asking it to focus on the current passenger.
 * SetPlaceable stores the placeable, starts the static fill coroutine and fills the dynamic parts
 * once. Update then compares the demand status with the previous frame's to decide whether to
 * rerun the static fill, and always reruns UpdateData. The static fill schedules a one-frame-later
 * sign width pass. Pointer handlers create hover popups kept in two fields, which HideTravelDetail
 * and Destroy tear down.
 */
using System.Collections;
using Game.Context;
using Game.Hud;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.TransportDemand
{
	/// <summary>
	/// Board panel for one transport demand. Static parts are rebuilt when the demand status
	/// changes; dynamic parts are refreshed every frame in Update.
	/// </summary>
	public class TransportDemandDetail : BoardPlaceable
	{
		/// <summary>
		/// Turned on only in the NoTrainConnection case of UpdateData; the other at-platform,
		/// on-train, waiting and at-destination cases turn it off.
		/// </summary>
		[SerializeField] GameObject warningBorder;
		[SerializeField] TextMeshProUGUI nextPassengerTime;
		[SerializeField] Transform nextPassengerTransform;

		[Space]
		[SerializeField] Color stationSignIconColor;
		[SerializeField] Color stationSignIconContrastColor;

		[Header("Titlebar")]
		[SerializeField] GameObject titlebarIcon;
		[SerializeField] GameObject titleBarText;
		/// <summary>
		/// Set from CurrentDemandStatus on every frame while the demand is disclosed.
		/// </summary>
		[SerializeField] TransportDemandStatusIcon demandStatusIcon;
		[SerializeField] GameObject titlebarUndisclosedIcon;
		[SerializeField] GameObject titleBarUndisclosedText;

		[Header("Undisclosed")]
		[SerializeField] GameObject disclosedSection;
		[SerializeField] GameObject undisclosedSection;

		[Header("Demand origin")]
		[SerializeField] StationSignUi originStation;
		[SerializeField] Image originStationDot;
		[SerializeField] Image originTravelLine;
		[SerializeField] Image originTravelUpLine;
		[SerializeField] TextMeshProUGUI originStationFaceIcon;
		[SerializeField] PassengerIcon originStatusIcon;

		[Header("Middle section")]
		[SerializeField] PassengerIcon currentStatusIcon;
		[SerializeField] Image centerTravelLine;
		[SerializeField] GameObject verticalTravelLine;

		[Space]
		[SerializeField] GameObject atPlatformSection;
		[SerializeField] StationSignUi currentStation;
		[SerializeField] RectTransform currentStationTextRect;
		[SerializeField] TextMeshProUGUI currentStationText;

		[Space]
		[SerializeField] GameObject onTrainSection;
		[SerializeField] TextMeshProUGUI currentTrainReportingNumber;

		[Space]
		[SerializeField] GameObject cantReachDestinationSection;

		[Space]
		[SerializeField] GameObject delayedBeforeSection;

		[Header("Demand destination")]
		[SerializeField] StationSignUi destinationStation;
		[SerializeField] Image destinationStationDot;
		[SerializeField] TextMeshProUGUI destinationSinkIndicator;
		[SerializeField] GameObject destinationSinkIndicatorHolder;
		[SerializeField] Image destinationTravelLine;
		[SerializeField] Image destinationTravelUpLine;
		[SerializeField] TextMeshProUGUI destinationStationFaceIcon;
		[SerializeField] PassengerIcon destinationStatusIcon;

		[Header("Reward")]
		[SerializeField] GameObject[] rewardUnpaidElements;
		[SerializeField] GameObject[] rewardPaidElements;
		[SerializeField] TextMeshProUGUI rewardAmount;

		// Icon showing the status of the current travel
		[System.Serializable]
		struct PassengerIcon
		{
			public GameObject IconObject;
			public TextMeshProUGUI Icon;
			public Image TimerFill;
			public TextMeshProUGUI TimeLeftText;
		}

		/// <summary>
		/// Non-null exactly while a hover popup for the current travel is placed; the null check in
		/// the pointer handler relies on HideTravelDetail resetting it.
		/// </summary>
		private TransportDemandDetailPlaceable transportDemandDetailPlaceable;
		private TravelDetailPlaceable travelDetailPlaceable;
		private TravelDetailPlaceable nextTravelDetailPlaceable;
		/// <summary>
		/// Demand status seen on the last Update; compared each frame to detect a status change.
		/// </summary>
		private TransportDemandStatus? previousState;

		/// <summary>
		/// The cast throws if any other placeable type is passed.
		/// </summary>
		public override void SetPlaceable(IPlaceable placeable)
		{
			base.SetPlaceable(placeable);

			// Must be assigned before StartCoroutine, because the coroutine runs synchronously up
			// to its first yield and reads this field straight away.
			transportDemandDetailPlaceable = (TransportDemandDetailPlaceable)placeable;

			// If the origin sign is already active in the hierarchy, the whole static fill
			// completes inside this call, before UpdateData on the next line.
			StartCoroutine(UpdateStaticData());
			UpdateData();
		}

		private void Update()
		{
			// previousState starts as null, so on the first Update the static data is rebuilt once
			// more after the build started in SetPlaceable.
			if (previousState != transportDemandDetailPlaceable.CurrentDemandStatus)
			{
				StartCoroutine(UpdateStaticData());
			}

			// Dynamic data is refreshed every frame regardless of status; previousState is stored
			// afterwards so the next frame compares against this one.
			UpdateData();
			previousState = transportDemandDetailPlaceable.CurrentDemandStatus;
		}

		private IEnumerator UpdateStaticData()
		{
			// When the panel is not yet active in the hierarchy, the fill is deferred one frame so
			// station signs are set up after the panel is shown.
			if (!originStation.gameObject.activeInHierarchy)
			{
				yield return new WaitForEndOfFrame();
			}
			// Nothing static is filled for an undisclosed demand, and the exit also skips the sign
			// width pass at the end.
			if (transportDemandDetailPlaceable.CurrentDemandStatus == TransportDemandStatus.NonDisclosed) yield break;

			originStation.SetStation(transportDemandDetailPlaceable.OriginStation);
			// The dot colour is looked up from the station's colour index and then reused for the
			// up line, and for the destination also the sink indicator.
			originStationDot.color = Ctx.Deps.Colors.GetOverrideOrDefaultColorFromStationPool(transportDemandDetailPlaceable.OriginStation.StationColorIndex);
			originTravelUpLine.color = originStationDot.color;
			originStationFaceIcon.color = transportDemandDetailPlaceable.OriginStationIconColorContrast ? stationSignIconContrastColor : stationSignIconColor;

			destinationStation.SetStation(transportDemandDetailPlaceable.DestinationStation);
			destinationStationDot.color = Ctx.Deps.Colors.GetOverrideOrDefaultColorFromStationPool(transportDemandDetailPlaceable.DestinationStation.StationColorIndex);
			destinationSinkIndicator.color = destinationStationDot.color;
			destinationSinkIndicatorHolder.SetActiveWithCheck(transportDemandDetailPlaceable.ShowSinkIndicator);
			destinationTravelUpLine.color = destinationStationDot.color;
			destinationStationFaceIcon.color = transportDemandDetailPlaceable.DestinationStationIconColorContrast ? stationSignIconContrastColor : stationSignIconColor;

			// Amount text is set on every static fill; the paid and unpaid element groups below
			// are toggled as opposites, so exactly one group is visible.
			rewardAmount.text = StringUtils.Money(transportDemandDetailPlaceable.Reward);
			foreach (GameObject rewardUnpaidElement in rewardUnpaidElements)
			{
				rewardUnpaidElement.SetActiveWithCheck(!transportDemandDetailPlaceable.RewardPaid);
			}

			foreach (GameObject rewardPaidElement in rewardPaidElements)
			{
				rewardPaidElement.SetActiveWithCheck(transportDemandDetailPlaceable.RewardPaid);
			}

			// This runs only when the demand is disclosed, because the NonDisclosed check above
			// exits first.
			StartCoroutine(UpdateStationSignWidths());
		}

		private void UpdateData()
		{
			// Status
			if (transportDemandDetailPlaceable.CurrentDemandStatus == TransportDemandStatus.NonDisclosed)
			{
				titlebarUndisclosedIcon.SetActiveWithCheck(true);
				titleBarUndisclosedText.SetActiveWithCheck(true);
				titlebarIcon.SetActiveWithCheck(false);
				titleBarText.SetActiveWithCheck(false);

				delayedBeforeSection.SetActiveWithCheck(false);
				disclosedSection.SetActiveWithCheck(false);

				// The undisclosed section is only switched on here, never off, so it stays in
				// whatever state it had unless DisclosedAfterOthersFulfilled is true.
				if (transportDemandDetailPlaceable.DisclosedAfterOthersFulfilled)
				{
					undisclosedSection.SetActiveWithCheck(true);
				}

				return;
			}
			titlebarUndisclosedIcon.SetActiveWithCheck(false);
			titleBarUndisclosedText.SetActiveWithCheck(false);
			titlebarIcon.SetActiveWithCheck(true);
			titleBarText.SetActiveWithCheck(true);
			demandStatusIcon.SetStatus(transportDemandDetailPlaceable.CurrentDemandStatus);
			disclosedSection.SetActiveWithCheck(true);
			undisclosedSection.SetActiveWithCheck(false);

			// The next-passenger field shows the placeable's EndTime as hours and minutes.
			nextPassengerTime.text = StringUtils.TimeHHMM(transportDemandDetailPlaceable.EndTime);

			// Passenger statuses at top
			Platform travelCurrentPlatform = transportDemandDetailPlaceable.TravelCurrentPlatform;
			Train.Train travelCurrentTrain = transportDemandDetailPlaceable.TravelCurrentTrain;

			// Only one of the three passenger icons is ever visible. Origin takes priority over
			// destination, and destination over the in-transit icon.
			if (transportDemandDetailPlaceable.TravelAtOriginPlatform)
			{
				originStatusIcon.IconObject.SetActiveWithCheck(true);
				currentStatusIcon.IconObject.SetActiveWithCheck(false);
				destinationStatusIcon.IconObject.SetActiveWithCheck(false);
				originStatusIcon.Icon.text = transportDemandDetailPlaceable.CurrentTravelIcon;
				originStatusIcon.Icon.color = transportDemandDetailPlaceable.CurrentTravelIconColor;
				originStatusIcon.TimeLeftText.text = transportDemandDetailPlaceable.DemandTimeLeftText;
				originStatusIcon.TimerFill.fillAmount = transportDemandDetailPlaceable.DemandTimeLeftTotal;
			}
			else if (transportDemandDetailPlaceable.TravelAtDestinationPlatform)
			{
				originStatusIcon.IconObject.SetActiveWithCheck(false);
				currentStatusIcon.IconObject.SetActiveWithCheck(false);
				destinationStatusIcon.IconObject.SetActiveWithCheck(true);
				destinationStatusIcon.Icon.text = transportDemandDetailPlaceable.CurrentTravelIcon;
				destinationStatusIcon.Icon.color = transportDemandDetailPlaceable.CurrentTravelIconColor;
				destinationStatusIcon.TimeLeftText.text = transportDemandDetailPlaceable.DemandTimeLeftText;
				destinationStatusIcon.TimerFill.fillAmount = transportDemandDetailPlaceable.DemandTimeLeftTotal;
			}
			else if (travelCurrentTrain != null || travelCurrentPlatform != null)
			{
				// Train or ship
				originStatusIcon.IconObject.SetActiveWithCheck(false);
				currentStatusIcon.IconObject.SetActiveWithCheck(true);
				destinationStatusIcon.IconObject.SetActiveWithCheck(false);
				currentStatusIcon.Icon.text = transportDemandDetailPlaceable.CurrentTravelIcon;
				currentStatusIcon.Icon.color = transportDemandDetailPlaceable.CurrentTravelIconColor;
				currentStatusIcon.TimeLeftText.text = transportDemandDetailPlaceable.DemandTimeLeftText;
				currentStatusIcon.TimerFill.fillAmount = transportDemandDetailPlaceable.DemandTimeLeftTotal;
			}
			else
			{
				// None of the above
				originStatusIcon.IconObject.SetActiveWithCheck(false);
				currentStatusIcon.IconObject.SetActiveWithCheck(false);
				destinationStatusIcon.IconObject.SetActiveWithCheck(false);
			}

			// Middle lines
			if (travelCurrentPlatform != null && transportDemandDetailPlaceable.CurrentTravelStatus != TransportDemandStatus.Unsatisfied
			                                  && transportDemandDetailPlaceable.CurrentTravelStatus != TransportDemandStatus.Fulfilled)
			{
				// This branch needs a current platform and a travel status that is neither
				// Unsatisfied nor Fulfilled; a platform travel with either of those statuses falls
				// through to the train check or the final branch.
				onTrainSection.SetActiveWithCheck(false);
				cantReachDestinationSection.SetActiveWithCheck(false);
				warningBorder.SetActiveWithCheck(false);

				// At the origin or destination the top passenger icon already marks the position,
				// so the intermediate platform sign and vertical line are hidden.
				if (transportDemandDetailPlaceable.TravelAtOriginPlatform || transportDemandDetailPlaceable.TravelAtDestinationPlatform)
				{
					atPlatformSection.SetActiveWithCheck(false);
					verticalTravelLine.SetActiveWithCheck(false);
				}
				else
				{
					atPlatformSection.SetActiveWithCheck(true); // Shows if the last travel is at an intermediate platform
					verticalTravelLine.SetActiveWithCheck(true);
					// When there is no station visit the sign keeps whatever it showed before;
					// only the text colour is updated.
					if (transportDemandDetailPlaceable.TravelCurrentStationVisit is { } visit) currentStation.SetStationVisit(visit);
					currentStationText.color = transportDemandDetailPlaceable.IntermediaryStationTextColor;
				}

				// The chained assignment gives all three travel line segments the same colour.
				originTravelLine.color = centerTravelLine.color = destinationTravelLine.color = Ctx.Deps.Colors.DefaultColor;
			}
			else if (travelCurrentTrain != null && transportDemandDetailPlaceable.CurrentTravelStatus != TransportDemandStatus.Unsatisfied)
			{
				// Reached when a train is present and the travel is not Unsatisfied; this includes
				// a Fulfilled travel, which the platform branch above excludes.
				atPlatformSection.SetActiveWithCheck(false);
				onTrainSection.SetActiveWithCheck(true); // Shows if the last travel is on the train
				cantReachDestinationSection.SetActiveWithCheck(false);
				verticalTravelLine.SetActiveWithCheck(true);
				warningBorder.SetActiveWithCheck(false);
				originTravelLine.color = centerTravelLine.color = destinationTravelLine.color = Ctx.Deps.Colors.DefaultColor;
				// Shows the reporting number of the train the current travel is on.
				currentTrainReportingNumber.text = travelCurrentTrain.ReportingNumber;
			}
			else
			{
				// Nothing is in progress here; the sub-cases are tried in order waiting to board,
				// at destination, no connection, and anything else.
				atPlatformSection.SetActiveWithCheck(false);
				onTrainSection.SetActiveWithCheck(false);
				verticalTravelLine.SetActiveWithCheck(false);

				if (transportDemandDetailPlaceable.WaitingToStartTravel)
				{
					// Waiting to board train..
					cantReachDestinationSection.SetActiveWithCheck(false);
					warningBorder.SetActiveWithCheck(false);
					originTravelLine.color = centerTravelLine.color = destinationTravelLine.color = Ctx.Deps.Colors.DefaultColor;
				}
				else if (transportDemandDetailPlaceable.TravelAtDestinationPlatform)
				{
					// At destination platform
					cantReachDestinationSection.SetActiveWithCheck(false);
					warningBorder.SetActiveWithCheck(false);
					originTravelLine.color = centerTravelLine.color = destinationTravelLine.color = Ctx.Deps.Colors.DefaultColor;
				}
				else if (transportDemandDetailPlaceable.NoTrainConnection)
				{
					// Cannot find train connection
					cantReachDestinationSection.SetActiveWithCheck(true);
					// The only place the warning border is switched on; the error colour on the
					// three lines accompanies it.
					warningBorder.SetActiveWithCheck(true);
					originTravelLine.color = centerTravelLine.color = destinationTravelLine.color = Ctx.Deps.Colors.ContentErrorColor;
				}
				else
				{
					cantReachDestinationSection.SetActiveWithCheck(false);
					originTravelLine.color = centerTravelLine.color = destinationTravelLine.color = Ctx.Deps.Colors.DefaultColor;
				}
			}

			// Delay
			bool lastTrainDelayed = transportDemandDetailPlaceable.LastTravelDelayed;
			// Independent of the middle-line branch taken, so a delay notice can appear alongside
			// any of them; the undisclosed path hides it.
			delayedBeforeSection.SetActiveWithCheck(lastTrainDelayed);
		}

		/// <summary>
		/// Waits one frame so the TextMeshPro layout has sized the station text. The sign is only
		/// widened, never shrunk, to the text width plus 20 units of padding.
		/// </summary>
		private IEnumerator UpdateStationSignWidths()
		{
			// Resumes on the next frame, after TextMeshPro has laid out the station text.
			yield return null;
			// activeSelf reflects the section's own flag as last set by UpdateData, so the width
			// is adjusted only when an intermediate platform is shown.
			if (atPlatformSection.activeSelf)
			{
				// Example: text 130 wide asks for 150; a sign already 170 wide stays at 170.
				currentStation.SetWidthIfBigger(currentStationTextRect.sizeDelta.x + 20);
			}
		}

		/// <summary>
		/// Only one hover popup exists per slot; repeated pointer-enter events are ignored until
		/// HideTravelDetail clears it.
		/// </summary>
		public void PointerEnterCurrentPassenger()
		{
			// No popup is created when there is no current travel, so hovering an empty slot does
			// nothing.
			if (travelDetailPlaceable == null && transportDemandDetailPlaceable.CurrentTravel != null)
			{
				// The popup is anchored 40 units above the centre travel line.
				travelDetailPlaceable = new TravelDetailPlaceable(transportDemandDetailPlaceable.CurrentTravel, centerTravelLine.transform.position + Vector3.up * 40, false);
				Ctx.Deps.PlaceableController.PlaceCoroutine(travelDetailPlaceable);
			}
		}

		public void PointerEnterNextPassenger()
		{
			if (nextTravelDetailPlaceable == null && transportDemandDetailPlaceable.NextTravel != null)
			{
				// The next-travel popup is anchored 30 units above the next-passenger marker and
				// passes true where the current-travel popup passes false.
				nextTravelDetailPlaceable = new TravelDetailPlaceable(transportDemandDetailPlaceable.NextTravel, nextPassengerTransform.position + Vector3.up * 30, true);
				Ctx.Deps.PlaceableController.PlaceCoroutine(nextTravelDetailPlaceable);
			}
		}

		public void CurrentPassengerClicked()
		{
			// Clicks arriving before SetPlaceable has run are ignored.
			if (transportDemandDetailPlaceable != null)
			{
				transportDemandDetailPlaceable.FocusOnCurrentPassenger();
			}
		}

		public void HideTravelDetail()
		{
			if (travelDetailPlaceable != null)
			{
				// Each popup is destroyed and its field cleared, so the next pointer-enter can
				// place a fresh one.
				travelDetailPlaceable.Destroy();
				travelDetailPlaceable = null;
			}

			if (nextTravelDetailPlaceable != null)
			{
				nextTravelDetailPlaceable.Destroy();
				nextTravelDetailPlaceable = null;
			}
		}

		/// <summary>
		/// Hover popups are destroyed first so they don't remain after the panel is removed.
		/// </summary>
		public override void Destroy()
		{
			HideTravelDetail();
			base.Destroy();
		}
	}
}

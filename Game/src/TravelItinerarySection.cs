/*
 * A Unity UI row that shows one section of a passenger's itinerary: the train's reporting number,
 * the embark and disembark stops, and a status icon with localized status text. Init stores the
 * travel, the section and its index, works out the starting state and fills every field; it has to
 * run before Update, which reads the stored travel. Each frame Update turns the highlight on for
 * the travel's current section until the demand is fulfilled. It also recomputes the state and
 * redraws the icon and text only when that state changes. The state comes from the demand status,
 * the game time, the current section index, the current platform and the current train.
 */
using Game.Context;
using TMPro;
using UnityEngine;
using Utils;

public class TravelItinerarySection : MonoBehaviour {
  [SerializeField] TextMeshProUGUI passengerStateIcon;
  [SerializeField] TextMeshProUGUI passengerState;
  [SerializeField] TextMeshProUGUI trainReportingNumber;
  [SerializeField] GameObject highlight;
  [Space, SerializeField] TrainStop embarkStop;
  [SerializeField] TrainStop disembarkStop;
  [Header("Localizations"), SerializeField] CachedLocalizedString LsWaitingOnFirstTrain;
  [SerializeField] CachedLocalizedString LsTransferring;
  [SerializeField] CachedLocalizedString LsOnTrain;
  [SerializeField] CachedLocalizedString LsDestinationReached;
  [SerializeField] CachedLocalizedString LsSectionCompleted;

  private const string waitingOnFirstTrainIcon = "\uF183";
  private const string transferIcon = "\uF554";
  private const string onTrainIcon = "\uE21E";
  private const string destinationReachedIcon = "\uE552";
  private const string checkIcon = "\uF00C";

  /// <summary>
  /// Position of this section in the itinerary. It is compared with the travel's CurrentSectionIdx
  /// and with the last section index.
  /// </summary>
  int sectionIdx;
  /// <summary>
  /// The state last drawn, so Update redraws only on a change.
  /// </summary>
  SectionTravelState lastState;

  Game.TransportDemand.Itinerary.Section shownSection;
  Game.TransportDemand.Travel shownTravel;

  /// <summary>
  /// True while the travel stands on a platform of the demand's origin station with JustStarted
  /// set. It keeps section 0 in the waiting state before the first boarding.
  /// </summary>
  bool atOriginPlatform {
    get =>
      shownTravel.CurrentPlatform != null &&
      shownTravel.CurrentPlatform.Station == shownTravel.TransportDemand.Origin &&
      shownTravel.JustStarted;
  }

  public void Init(Game.TransportDemand.Travel travel, Game.TransportDemand.Itinerary.Section section, int sectionIndex) {
    shownSection = section;
    shownTravel = travel;
    sectionIdx = sectionIndex;

    var sectionState = GetTravelStateForSection();
    // Seeding lastState here stops the first Update from redrawing the same state.
    lastState = sectionState;
    SetTravelSectionStatusIcon(sectionState);
    SetTravelSectionStatusText(sectionState);

    trainReportingNumber.text = section.Train.ReportingNumber;

    var embark = new TrainStop.StationVisitStopModel(section.EmbarkAt, default, default);
    embarkStop.SetTrainStop(embark, false);
    var disembark = new TrainStop.StationVisitStopModel(section.DisembarkAt, default, default);
    disembarkStop.SetTrainStop(disembark, false);
  }

  void Update() {
    // The highlight is on only for the active section, and it goes off for every row once the
    // demand is fulfilled.
    highlight.SetActiveWithCheck(shownTravel.CurrentSectionIdx == sectionIdx && shownTravel.Status != Game.TransportDemand.TransportDemandStatus.Fulfilled);

    var sectionState = GetTravelStateForSection();
    if (lastState != sectionState) {
      lastState = sectionState;
      SetTravelSectionStatusIcon(sectionState);
      SetTravelSectionStatusText(sectionState);
    }
  }

  /// <summary>
  /// The checks run top-down and the first match wins. With three sections and a fulfilled demand,
  /// sections 0 and 1 give Completed and section 2 gives DestinationReached. Because the platform
  /// check comes before the train check, standing at this section's embark or disembark platform
  /// counts as Transferring. A passed section whose platforms and train no longer match falls
  /// through to Completed.
  /// </summary>
  SectionTravelState GetTravelStateForSection() {
    // travel has not started yet, waiting at the first train to arrive
    if (shownTravel.Status == Game.TransportDemand.TransportDemandStatus.FulfillingItineraryPlanned && shownTravel.TravelStart > Ctx.Deps.GameControllers.TimeController.CurrentTime)
      return SectionTravelState.WaitingOnFirstTrain;

    // destination has been reached, all sections are completed
    if (shownTravel.Status == Game.TransportDemand.TransportDemandStatus.Fulfilled)
      return sectionIdx != shownTravel.Itinerary.Sections.Count - 1 ? SectionTravelState.Completed : SectionTravelState.DestinationReached;

    // section lies ahead of the active section
    if (sectionIdx > shownTravel.CurrentSectionIdx) 
      return SectionTravelState.WaitingOnFirstTrain;

    // in active section, waiting at first platform for next train
    if (sectionIdx == 0 && atOriginPlatform)
      return SectionTravelState.WaitingOnFirstTrain;

    // transferring within a transfer time (including trains performing unscheduled stops)
    if (shownTravel.CurrentPlatform != null && (shownTravel.CurrentPlatform == shownSection.EmbarkAt.Platform.Platform || shownTravel.CurrentPlatform == shownSection.DisembarkAt.Platform.Platform))
      return SectionTravelState.Transferring;

    // riding the section's train
    if (shownTravel.CurrentTrain != null && shownTravel.CurrentTrain.Uuid == shownSection.Train.Uuid)
      return SectionTravelState.OnTrain;

    // should never be reached, but just to be safe
    return SectionTravelState.Completed;
  }

  void SetTravelSectionStatusIcon(SectionTravelState state) {
    // Any value outside the five enum members, such as a cast integer, throws instead of showing a
    // blank icon.
    passengerStateIcon.text = state switch {
      SectionTravelState.WaitingOnFirstTrain => waitingOnFirstTrainIcon,
      SectionTravelState.Transferring => transferIcon,
      SectionTravelState.OnTrain => onTrainIcon,
      SectionTravelState.DestinationReached => destinationReachedIcon,
      SectionTravelState.Completed => checkIcon,
      _ => throw new System.ArgumentOutOfRangeException(nameof(state))
    };
  }

  void SetTravelSectionStatusText(SectionTravelState state) {
    // Unlike the icon, an unknown state here leaves the text unchanged. The text is set through
    // the callback passed to FillLocalizedString.
    switch (state) {
      case SectionTravelState.WaitingOnFirstTrain:
        LsWaitingOnFirstTrain.FillLocalizedString(s => passengerState.text = s); break;
      case SectionTravelState.Transferring:
        LsTransferring.FillLocalizedString(s => passengerState.text = s); break;
      case SectionTravelState.OnTrain:
        LsOnTrain.FillLocalizedString(s => passengerState.text = s); break;
      case SectionTravelState.DestinationReached:
        LsDestinationReached.FillLocalizedString(s => passengerState.text = s); break;
        case SectionTravelState.Completed:
        LsSectionCompleted.FillLocalizedString(s => passengerState.text = s); break;
    }
  }

  public enum SectionTravelState {
    WaitingOnFirstTrain,
    Transferring,
    OnTrain,
    DestinationReached,
    Completed
  }
}

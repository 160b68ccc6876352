/*
 * Tracks transport demands. Count properties sit beside FlagNumbersDirty and RefreshNumbers. A
 * fulfilment is reported with its previous status and whether the reward was paid. Itineraries are
 * recalculated, including through an Action passed to RecalculateOnBackgroundThread. Survey
 * offices are built and looked up per station.
 */
using System;
using System.Collections;
using Game.Building.SurveyOffice;
using Game.Level;
using Game.Railroad;
using Game.TransportDemand;
using UnityEngine;

namespace Game
{
  public interface ITransportDemandsController
  {
    int TotalNumberOfDemands { get; }
    int NumberOfFulfilledDemands { get; }
    int NumberOfFulfillingItineraryPlannedDemands { get; }
    int NumberOfUnsatisfiedDemands { get; }
    int NumberOfNonDisclosedDemands { get; }
    int DiamondThreshold { get; }
    bool Initializing { get; }

    /// <summary>
    /// Returns IEnumerator, as Clear does, so both can run as coroutines.
    /// </summary>
    IEnumerator BuildSurveyOffices();

    void FlagNumbersDirty();

    /// <summary>
    /// The caller passes the status the demand had before, so the previous status does not need to
    /// be stored.
    /// </summary>
    void NotifyFulfilled(TransportDemand.TransportDemand transportDemand,
      TransportDemandStatus previousStatus, bool rewardPaidNow);

    void RecalculateItineraries();

    void RefreshNumbers();

    bool GetDiamondAchieved(LevelDefinition levelDefinition, string discriminator);

    Color GetIconColor(TransportDemandStatus status, bool background = false);

    TimeSpan GetDemandStartTime(TransportDemand.TransportDemand demand);

    void RecalculateOnBackgroundThread(Action recalculation);

    SurveyOffice OfficeForStation(Station station);

    IEnumerator Clear();
  }
}

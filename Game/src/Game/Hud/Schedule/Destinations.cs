/*
 * Fills a scrollable list with Destination rows for either a train or a contract, using one of
 * three private Viewable adapters that turn the source into per-row viewables.
 * RecreateDestinations reuses the row objects already under DestinationHolder, activating one per
 * visit and hiding the rest, and only pulls extra rows from the pool when the visits outnumber
 * them. Each frame Update moves the highlight, copies the focus station, rebuilds the rows when
 * the adapter reports a change, toggles the stops-at-every-station notice and refreshes the time
 * texts. While enabled the list also refreshes its destination and time texts when the
 * localization changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Schedule
{
    [Obsolete("Replaced by TrainStops")]
    public class Destinations : MonoBehaviour
    {
        public Destination DestinationLinePrefab;
        public RectTransform DestinationHolder;
        public ScrollRect ScrollRect;

        public GameObject StopsAtEveryStationInfo;

        /// <summary>
        /// Read by other code; it is copied from the active adapter every frame and on every
        /// rebuild.
        /// </summary>
        [NonSerialized]
        public Station StationToFocus;
        
        private Viewable viewable;
        private Coroutine scrollingCoroutine;

        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps the handler attached only
        /// while the list is active.
        /// </summary>
        void OnEnable()
        {
            Ctx.Deps.EventManager.LocalizationChanged += UpdateManualLocalizedTexts;
        }

        void OnDisable()
        {
            Ctx.Deps.EventManager.LocalizationChanged -= UpdateManualLocalizedTexts;
        }

        private void UpdateManualLocalizedTexts(UnityEngine.Localization.Locale arg0)
        {
            UpdateDestinationsDestination();
            UpdateDestinationsTime();
        }

        public void Update()
        {
            // The adapter first decides which row viewable is highlighted, then each row copies
            // that flag onto its button.
            viewable?.UpdateHighlight();
            HighlightDestination();
            StationToFocus = viewable?.StationToFocus;
            // Only the prototype adapter can report true here, when a new visit appears or the
            // departure state of the last visit changes.
            if (viewable?.RecreateOnUpdate ?? false)
            {
                RecreateDestinations();
            }

            // ReferenceEquals only checks that a notice object was assigned; the notice is shown
            // for contracts that stop at every station.
            if (!ReferenceEquals(StopsAtEveryStationInfo, null) && viewable != null)
            {
                StopsAtEveryStationInfo.SetActive(viewable.StopsAtEveryStation);
            }

            // The non-forced refresh skips rows whose viewable does not ask for per-frame time
            // updates.
            UpdateDestinationsTime(false);
        }

        public void UpdateDestinationsTime(bool force = true)
        {
            foreach (var destination in destinationList)
            {
                destination.UpdateDisplayedTime(force);
            }
        }

        public void HighlightDestination()
        {
            foreach (var destination in destinationList)
            {
                destination.HighlightDestination();
            }
        }

        public void UpdateDestinationsDestination()
        {
            foreach (var destination in destinationList)
            {
                destination.UpdateDisplayedDestination();
            }
        }

        /// <summary>
        /// Waits one frame before reading highlights and child transforms, then scrolls to the
        /// first highlighted row over 0.2 seconds.
        /// </summary>
        IEnumerator ScrollToHighlighted()
        {
            yield return null;

            viewable.UpdateHighlight();

            foreach (Destination destination in destinationList)
            {
                if (destination.Highlighted)
                {
                    // The list index is used as the child index of DestinationHolder, which relies
                    // on the rows in destinationList being in the same order as the holder's
                    // children.
                    var index = destinationList.IndexOf(destination);
                    ScrollRect.ScrollToItem(ScrollRect.content, (RectTransform)DestinationHolder.GetChild(index), 0.2f);
                    break;
                }
            }
        }

        /// <summary>
        /// Prototype trains are shown from the visits they have actually made, other trains from
        /// their scheduled visits.
        /// </summary>
        public void DisplayTrain(Train.Train train)
        {
            if (train.IsPrototype)
            {
                viewable = new PrototypeViewable(train);
            }
            else
            {
                viewable = new TrainViewable(train);
            }
            
            RecreateDestinations();
            
            // Unity cannot start a coroutine on an inactive object, so scrolling is skipped when
            // the list is hidden.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ScrollToHighlighted());
            }
        }

        /// <summary>
        /// SingleLeg is used, so only the contract's single leg is shown.
        /// </summary>
        public void DisplayContract(Contract.Contract contract)
        {
            viewable = new ContractLegViewable(contract.SingleLeg);
            RecreateDestinations();
        }

        /// <summary>
        /// Returns every active row to the pool and forgets the adapter; rows that were hidden by a
        /// rebuild stay under the holder.
        /// </summary>
        public void Clear()
        {
            viewable = null;
            
            foreach (var destination in destinationList)
            {
                destination.ReturnToPool();
            }

            ClearDestinations();
        }

        private readonly List<Destination> destinationList = new List<Destination>();

        private void ClearDestinations()
        {
            if (scrollingCoroutine != null)
            {
                StopCoroutine(scrollingCoroutine);
            }

            destinationList.Clear();
        }

        /// <summary>
        /// Without an adapter or visits the method returns early and the current rows remain. For
        /// the prototype adapter each read of StationVisits builds a new list and resets its focus,
        /// so the check here and the enumeration below see separately built lists.
        /// </summary>
        private void RecreateDestinations()
        {
            if (viewable?.StationVisits == null)
            {
                return;
            }

            ClearDestinations();

            StationToFocus = viewable?.StationToFocus;

            using (var enumerator = viewable.StationVisits.GetEnumerator())
            {
                // Existing children are filled in child order; a child without a Destination is
                // skipped, and once the visits run out the remaining children are deactivated
                // rather than returned to the pool.
                foreach (var child in DestinationHolder)
                {
                    var destination = ((Transform)child).GetComponent<Destination>();
                    if (destination == null)
                    {
                        continue;
                    }

                    // A null visit still advances the enumerator, so it uses up a child slot that
                    // is then hidden.
                    if (enumerator.MoveNext() && enumerator.Current != null)
                    {
                        destination.gameObject.SetActiveWithCheck(true);
                        destination.SetDestination(enumerator.Current);
                        destinationList.Add(destination);
                    }
                    else
                    {
                        destination.gameObject.SetActiveWithCheck(false);
                    }
                }

                // Visits left over after every existing child has been used get new pooled rows
                // parented to the holder.
                while (enumerator.MoveNext())
                {
                    var destination = DestinationLinePrefab.GetPooledInstance<Destination>(DestinationHolder);
                    destination.SetDestination(enumerator.Current);
                    destinationList.Add(destination);
                }
            }

            // The first row hides its left line and the last row its right line; with a single row
            // both are hidden.
            if (destinationList.Count > 0)
            {
                destinationList.First().FirstDestination();
                destinationList.Last().LastDestination();
            }
        }

        /// <summary>
        /// Per-source adapter: StationVisits gives the row viewables, and UpdateHighlight sets
        /// Highlighted on at most one of them.
        /// </summary>
        private interface Viewable
        {
            string Origin { get; }
            IEnumerable<Destination.Viewable> StationVisits { get; }
            string Destination { get; }
            Station StationToFocus { get; }
            bool RecreateOnUpdate { get; }
            bool StopsAtEveryStation { get; }
            void UpdateHighlight();
        }

        /// <summary>
        /// Builds its rows once from the train's scheduled visits, so later schedule changes are
        /// not shown until DisplayTrain is called again.
        /// </summary>
        private class TrainViewable : Viewable
        {
            private readonly Train.Train train;
            private readonly List<Destination.StationVisitViewable> viewables;
            private StationVisit highlighted;

            public TrainViewable(Train.Train train)
            {
                this.train = train;
                viewables = train.ScheduledVisits.Select(visit => new Destination.StationVisitViewable(visit, train, false)).ToList();
            }

            public string Origin => train.Origin;

            public IEnumerable<Destination.Viewable> StationVisits => viewables;

            public Station StationToFocus
            {
                get
                {
                    // The highlight is computed lazily, so the focus station is available even
                    // before the first Update.
                    if (highlighted == null)
                    {
                        UpdateHighlight();
                    }

                    return highlighted?.Station;
                }
            }

            public string Destination => train.Destination;
            public bool RecreateOnUpdate => false;
            public bool StopsAtEveryStation => false;

            public void UpdateHighlight()
            {
                // Returns early when the target is the same visit object, so the flags are only
                // rewritten when the highlight moves.
                var toHighlight = ToHighlight();

                if (ReferenceEquals(highlighted, toHighlight))
                {
                    return;
                }

                if (highlighted != null)
                {
                    // The old and new visits are found with Equals, while the change check above
                    // uses reference identity.
                    viewables.First(visitViewable => visitViewable.StationVisit.Equals(highlighted)).Highlighted =
                        false;
                }

                if (toHighlight != null)
                {
                    var visitViewable = viewables.FirstOrDefault(candidate => candidate.StationVisit.Equals(toHighlight));
                    if (Utils.ObjectUtils.NotNull(visitViewable))
                    {
                        visitViewable.Highlighted = true;
                    }
                }

                // The target is recorded even when no row matches it, which stops the same lookup
                // from repeating each frame.
                highlighted = toHighlight;
            }

            private StationVisit ToHighlight()
            {
                var lastVisited = train.LastVisited;
                // While the train stands at a stop that it has not yet left, the current stop by
                // schedule is highlighted; otherwise the next visit is.
                return lastVisited != null && !lastVisited.Departed
                    ? train.LastStationBySchedule()
                    : train.NextStationVisit();
            }
        }

        /// <summary>
        /// Shows a contract leg as a fixed list: origin, the optional mandatory stop, a placeholder
        /// for urban contracts, then the destination; nothing is ever highlighted.
        /// </summary>
        private class ContractLegViewable : Viewable
        {
            private readonly ContractLeg contractLeg;
            private readonly List<Destination.Viewable> stationVisits;

            public ContractLegViewable(ContractLeg contractLeg)
            {
                this.contractLeg = contractLeg;
                stationVisits = new List<Destination.Viewable>();
                stationVisits.Add(new Destination.ContractedStationVisitViewable(contractLeg.Origin, contractLeg));
                if (contractLeg.MandatoryStop != null)
                {
                    stationVisits.Add(new Destination.ContractedStationVisitViewable(contractLeg.MandatoryStop,
                        contractLeg));
                }

                if (contractLeg.Contract.TrainType == TrainType.URBAN)
                {
                    stationVisits.Add(new Destination.ContractedMultipleStationVisitsViewable(contractLeg.Contract));
                }


                stationVisits.Add(new Destination.ContractedStationVisitViewable(contractLeg.Destination, contractLeg));
            }

            public string Origin => null;

            public IEnumerable<Destination.Viewable> StationVisits => stationVisits;

            public string Destination => null;
            public Station StationToFocus => contractLeg.Origin.Station;
            public bool RecreateOnUpdate => false;
            public bool StopsAtEveryStation => contractLeg.Contract.StopsAtEveryStation;

            public void UpdateHighlight()
            {
            }
        }
        
        /// <summary>
        /// Shows a prototype train as the stops it has actually made, followed by the contracted
        /// stops it has not reached yet in order. Reading StationVisits also chooses the row to
        /// highlight and the station to focus, which UpdateHighlight then applies.
        /// </summary>
        private class PrototypeViewable : Viewable
        {
            private readonly Train.Train train;
            private int realStopCount;
            private bool? lastDeparted;
            private Destination.Viewable highlighted;
            private Destination.Viewable toHighlight;

            public PrototypeViewable(Train.Train train)
            {
                this.train = train;
                
                // Starting from the current count means the first rebuild is driven by the
                // departure state rather than by a count change.
                this.realStopCount = train.ActualVisits.Count;
            }

            public string Origin => null;

            public IEnumerable<Destination.Viewable> StationVisits
            {
                get
                {
                    var viewables =
                        new List<Destination.Viewable>(train.ActualVisits.Select(visit => new Destination.StationVisitViewable(visit, train, false)).ToList());
                    // The focus is cleared on each rebuild; SetFocusHighlight keeps its first
                    // value, so the first row offered below wins.
                    ResetFocusHighlight();
                    // A train still standing at its last actual stop focuses that stop; otherwise
                    // the first pending contracted stop gets the focus.
                    if (train.ActualVisits.Count > 0 && !train.LastVisited.Departed)
                    {
                        SetFocusHighlight(viewables.Last());
                    }

                    var contractLeg = train.ContractLeg;
                    if (contractLeg == null)
                    {
                        return viewables;
                    }

                    var contract = contractLeg.Contract;
                    List<Station> actualStations = train.ActualVisits.Select(visit => visit.Station).ToList();
                    // Origin, mandatory stop and destination are matched in order against the
                    // actual stations, each search starting after the previous match, and every
                    // match is removed from the pending list. For example, with actual stations A,
                    // B, D and a leg from A to D with no mandatory stop, A matches at 0 and D at
                    // 2, so nothing is pending.
                    List<ContractedStationVisit> notActualSoFarVisits = new List<ContractedStationVisit>
                        { contractLeg.Origin, contractLeg.MandatoryStop, contractLeg.Destination };
                    int index = -1;
                    foreach (ContractedStationVisit contractedStation in notActualSoFarVisits.ToList())
                    {
                        if (contractedStation == null)
                        {
                            continue;
                        }

                        // Once the last actual station has been matched, no later contracted stop
                        // can match; with no actual visits, -1 equals Count - 1, so every
                        // contracted stop stays pending.
                        if (index == actualStations.Count - 1)
                        {
                            break;
                        }

                        int nextIndex = actualStations.IndexOf(contractedStation.Station, index + 1);
                        // Matching stops at the first contracted stop that was not visited, so
                        // that stop and all later ones remain pending even if a later one appears
                        // in the actual stations.
                        if (nextIndex == -1)
                        {
                            break;
                        }

                        notActualSoFarVisits.Remove(contractedStation);
                        index = nextIndex;
                    }

                    bool highlightedSet = false;
                    // Null entries, such as a missing mandatory stop, were never removed above and
                    // are skipped here.
                    foreach (ContractedStationVisit contractedNotActualSoFarVisit in notActualSoFarVisits)
                    {
                        if (contractedNotActualSoFarVisit == null)
                        {
                            continue;
                        }

                        viewables.Add(new Destination.ContractedStationVisitViewable(contractedNotActualSoFarVisit,
                            contractLeg));
                        if (!highlightedSet)
                        {
                            SetFocusHighlight(viewables.Last());
                            highlightedSet = true;
                        }
                    }

                    if (contract.TrainType == TrainType.URBAN)
                    {
                        // The urban placeholder goes before the last row, and only when at least
                        // one contracted row was added, so it normally sits just before the
                        // contracted destination.
                        if (viewables.OfType<Destination.ContractedStationVisitViewable>().Any())
                        {
                            viewables.Insert(viewables.Count - 1,
                                new Destination.ContractedMultipleStationVisitsViewable(contract));
                        }
                    }

                    return viewables;
                }
            }

            public string Destination => null;
            public Station StationToFocus { get; private set; }

            /// <summary>
            /// The getter records what it has seen, so it must be read once per frame; it returns
            /// true when the visit count changes or when the departed flag of the last visit
            /// differs from the stored one. For example, arriving at a new stop changes the count
            /// from 3 to 4 and returns true; on the next read the stored departed flag is still the
            /// old one, so it differs from the new stop's false and triggers one more rebuild.
            /// </summary>
            public bool RecreateOnUpdate
            {
                get
                {
                    if (realStopCount == train.ActualVisits.Count)
                    {
                        // With no visits and nothing recorded yet, nothing has changed.
                        if (train.ActualVisits.Count == 0 && lastDeparted == null)
                        {
                            return false;
                        }

                        if (train.ActualVisits.Count > 0 && lastDeparted == train.LastVisited.Departed)
                        {
                            return false;
                        }

                        lastDeparted = train.ActualVisits.Count > 0 && train.LastVisited.Departed;
                    }

                    realStopCount = train.ActualVisits.Count;
                    return true;
                }
            }

            public bool StopsAtEveryStation => train.ContractLeg?.Contract.StopsAtEveryStation ?? false;

            public void UpdateHighlight()
            {
                // Moves the Highlighted flag from the previously applied viewable to the one
                // chosen during the last rebuild.
                if (ReferenceEquals(highlighted, toHighlight))
                {
                    return;
                }

                if (highlighted != null)
                {
                    highlighted.Highlighted = false;
                }

                if (toHighlight != null)
                {
                    toHighlight.Highlighted = true;
                }

                highlighted = toHighlight;
            }

            private void ResetFocusHighlight()
            {
                StationToFocus = null;
                toHighlight = null;
            }

            /// <summary>
            /// Each value is set only while empty, so the first caller after ResetFocusHighlight
            /// decides both the focus station and the highlight.
            /// </summary>
            private void SetFocusHighlight(Destination.Viewable toHighlight)
            {
                if (StationToFocus == null)
                {
                    StationToFocus = toHighlight.Station;
                }

                if (this.toHighlight == null)
                {
                    this.toHighlight = toHighlight;
                }
            }
        }
    }
}

/*
 * Finds and keeps a passenger's route between two stations as a list of train sections, each a
 * ride on one train from a boarding visit to a leaving visit. Recalculate searches the timetables,
 * with Hop objects chaining back to the start and a priority queue keyed by arrival minute
 * choosing the next hop. ProcessDestination turns the first qualifying hop at the destination into
 * sections and splices them onto the kept part of the old route. Train filters are cached per
 * station for one search and destroyed at its end. The contract and schedule handlers decide
 * whether a change invalidates the route and restart the search mid-journey, while the nested
 * Saved classes store the route by train reference and visit index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using Game.Contract;

namespace Game.TransportDemand {
    public class Itinerary {
        public Station Origin { get; }
        public Station Destination { get; }
        public List<Section> Sections { get; } = new List<Section>();
        /// <summary>
        /// When set, the destination counts only at the last visit of an IC or REG train on its
        /// final contract leg; see ProcessDestination.
        /// </summary>
        public bool LongHaul { get; }

        /// <summary>
        /// One filter per station expanded in the current search; FilterFor fills it and
        /// ClearFilters empties it.
        /// </summary>
        private readonly Dictionary<Station, ITrainRepository.ITrainsFilter> trainFilters
            = new Dictionary<Station, ITrainRepository.ITrainsFilter>();

        /// <summary>
        /// False for an empty route or one that stops short of Destination, as after a search that
        /// found no way through.
        /// </summary>
        public bool Possible => Sections.Count > 0 && Sections.Last().DisembarkAt.Station == Destination;

        public Itinerary(Station origin, Station destination, bool longHaul) {
            Origin = origin;
            Destination = destination;
            LongHaul = longHaul;
        }

        /// <summary>
        /// Departure is when the train leaves the boarding visit, and Arrival is when it reaches
        /// the leaving visit.
        /// </summary>
        public struct Section {
            public readonly Train.Train Train;
            public readonly StationVisit EmbarkAt;
            public readonly StationVisit DisembarkAt;
            public TimeSpan Departure => EmbarkAt.To;
            public TimeSpan Arrival => DisembarkAt.From;

            public Section(Train.Train train, StationVisit embarkAt, StationVisit disembarkAt) {
                Train = train;
                EmbarkAt = embarkAt;
                DisembarkAt = disembarkAt;
            }

            [Serializable]
            public class SavedSection {
                public readonly Train.Train.SavedTrainReference train;
                /// <summary>
                /// Visits are stored as positions in the train's ScheduledVisits; a visit not found
                /// there is stored as -1.
                /// </summary>
                private readonly int embarkAtIdx;
                private readonly int disembarkAtIdx;

                private SavedSection() { }

                public SavedSection(Itinerary.Section section) {
                    train = new Train.Train.SavedTrainReference(section.Train);
                    embarkAtIdx = section.Train.ScheduledVisits.IndexOf(section.EmbarkAt);
                    disembarkAtIdx = section.Train.ScheduledVisits.IndexOf(section.DisembarkAt);
                }

                /// <summary>
                /// Returns null if the train can't be loaded or either index is -1.
                /// </summary>
                public Section? Load() {
                    var t = train?.Load();
                    if (t == null) { return null; }

                    if (embarkAtIdx == -1 || disembarkAtIdx == -1) { return null; }

                    return new Itinerary.Section(
                        t,
                        t.ScheduledVisits[embarkAtIdx],
                        t.ScheduledVisits[disembarkAtIdx]
                    );
                }
            }
        }

        /// <summary>
        /// The first section normally boards at Origin, so starting there discards all existing
        /// sections.
        /// </summary>
        public void Calculate(TimeSpan startingTime) { Recalculate(startingTime, Origin, null); }

        public void Recalculate(TimeSpan startingTime, Station startingStation, Train.Train currentTrain) {
            // Hops arriving more than an hour after startingTime are never queued, so a longer
            // journey leaves the route unfinished.
            var maxArrival = startingTime + TimeSpan.FromHours(1);

            // When the passenger is aboard currentTrain, the scheduled visit matching its latest
            // actual visit is tested as the destination first; a match returns with Sections
            // unchanged, because a hop with no Previous adds no section.
            if (currentTrain?.ActualVisits.Count > 0
                && ProcessDestination(new Hop(0, null, new Section(
                    currentTrain, null, currentTrain.ScheduledVisits[currentTrain.ActualVisits.Count - 1])))) {
                return;
            }

            // Synthetic start hop: a one-second visit at startingStation, 30 seconds after
            // startingTime. It has no Previous, so it never becomes a section itself.
            var start = new Hop(0, null, new Section(currentTrain, null, new StationVisit(
                startingTime + TimeSpan.FromSeconds(30),
                startingTime + TimeSpan.FromSeconds(31),
                startingStation, null, false
            )));

            if (ProcessDestination(start)) { return; }

            // Keeps the sections before the first one that boards at startingStation. Example:
            // A→B, B→C, C→D restarted from B keeps only A→B.
            var existing = Sections.TakeWhile(s => s.EmbarkAt.Station != startingStation).ToList();
            Sections.Clear();
            Sections.AddRange(existing);

            var hopsToCheck = new PriorityQueue<Hop>();
            // Priority is whole minutes, so an arrival at 08:15:40 gets 495.
            hopsToCheck.Add(start, (int)startingTime.TotalMinutes);

            // Earliest arrival at which each station was expanded; a later or equal arrival at the
            // same station is skipped.
            var stationsChecked = new Dictionary<Station, TimeSpan>();

            while (!hopsToCheck.IsEmpty()) {
                var current = hopsToCheck.Dequeue();
                var currentStation = current.Section.DisembarkAt.Station;
                var lastArrival = current.Section.DisembarkAt.From;

                // Tested before the non-stop and already-expanded checks, so a qualifying arrival
                // ends the search wherever it occurs.
                if (ProcessDestination(current)) {
                    ClearFilters();
                    return;
                }

                // A train that only passes through allows no change, so no onward trains are
                // looked up there.
                if (current.Section.DisembarkAt.NonStop) { continue; }

                if (stationsChecked.TryGetValue(currentStation, out var checkedTime) && checkedTime <= lastArrival) {
                    continue;
                }

                stationsChecked[currentStation] = lastArrival;

                foreach (var (train, stopFromCurrent) in FilterFor(currentStation)
                             .Get(currentStation, current.Section.Arrival, maxArrival)) {
                    if (train.TrainType == TrainType.FREIGHT) { continue; }
                    if (stopFromCurrent.NonStop) { continue; }

                    var visitedScheduledVisit = false;

                    // Skips the train's visits up to and including the boarding visit, matched by
                    // reference, then queues one hop to every later visit that arrives by
                    // maxArrival.
                    foreach (var scheduleStop in train.ScheduledVisits) {
                        if (!visitedScheduledVisit) {
                            if (!ReferenceEquals(scheduleStop, stopFromCurrent)) { continue; }
                            if (ReferenceEquals(scheduleStop, stopFromCurrent)) {
                                visitedScheduledVisit = true;
                                continue;
                            }
                        }

                        if (scheduleStop.From > maxArrival) { continue; }
                        hopsToCheck.Add(new Hop(
                            current.ordinal + 1,
                            current,
                            new Section(train, stopFromCurrent, scheduleStop)
                        ), (int)scheduleStop.From.TotalMinutes);
                    }
                }
            }

            // Filters are made per station during the search and released once it ends.
            ClearFilters();
        }

        /// <summary>
        /// Accepts a hop only at Destination under the long-haul or non-stop rule, then walks the
        /// Previous chain back to just after the start hop and appends the rides in order. Returns
        /// false and changes nothing otherwise.
        /// </summary>
        private bool ProcessDestination(Hop current) {
            if (current.Section.DisembarkAt.Station != Destination) { return false; }

            // With no train, as for the start hop, the type test fails and a long-haul route is
            // refused.
            if (LongHaul && !(current.Section.Train?.ContractLeg.Contract.TrainType is TrainType.IC or TrainType.REG &&
                current.Section.Train.ScheduledVisits.Last() == current.Section.DisembarkAt &&
                current.Section.Train.ContractLeg.Next == null)) { return false; }

            if (!LongHaul && current.Section.DisembarkAt.NonStop) { return false; }

            var reversed = new List<Section>();

            var runner = current;

            while (runner.Previous != null) {
                reversed.Add(runner.Section);
                runner = runner.Previous;
            }

            reversed.Reverse();

            // If the kept part ends on the same train as the first new ride, the two merge.
            // Example: kept T1 A→B plus new T1 B→C and T2 C→D becomes T1 A→C and T2 C→D.
            if (Sections.Count > 0 && reversed.Count > 0 && Sections.Last().Train == reversed.First().Train) {
                Sections[Sections.Count - 1] = new Section(
                    Sections.Last().Train,
                    Sections.Last().EmbarkAt,
                    reversed.First().DisembarkAt
                );

                reversed.RemoveAt(0);
            }

            Sections.AddRange(reversed);

            return true;
        }

        private class Hop {
            /// <summary>
            /// Number of rides since the start hop, which has 0.
            /// </summary>
            public readonly int ordinal;
            public readonly Hop Previous;
            public readonly Section Section;

            public Hop(int ordinal, Hop previous, Section section) {
                Previous = previous;
                Section = section;
                this.ordinal = ordinal;
            }

            /// <summary>
            /// True if this hop or any earlier hop in the chain leaves a train at the station.
            /// </summary>
            public bool StationEnRoute(Station station) {
                if (Section.DisembarkAt.Station == station) { return true; }

                return Previous != null && Previous.StationEnRoute(station);
            }
        }

        private ITrainRepository.ITrainsFilter FilterFor(Station currentStation) {
            if (!trainFilters.ContainsKey(currentStation)) {
                trainFilters[currentStation] = Ctx.Deps.TrainRepository.ProvideTrainsFilter();
            }

            return trainFilters[currentStation];
        }

        private void ClearFilters() {
            foreach (var filter in trainFilters.Values) {
                filter.OnDestroy();
            }

            trainFilters.Clear();
        }

        /// <summary>
        /// Section is a struct, so the list holds copies, but the trains and visits inside are the
        /// same objects.
        /// </summary>
        public Itinerary Clone() {
            var clone = new Itinerary(Origin, Destination, LongHaul);
            clone.Sections.AddRange(Sections);
            return clone;
        }

        public void OnContractAccepted(TimeSpan startTime, int recalculateFromSectionIdx, Train.Train currentTrain) {
            // Only an impossible route is retried; a possible one is kept as it is.
            if (Possible) { return; }

            RecalculateOnTheWay(startTime, recalculateFromSectionIdx, currentTrain);
        }

        public void OnTrainScheduleChanged(
            TimeSpan startTime, int recalculateFromSectionIdx, Train.Train currentTrain,
            Train.Train updatedTrain, IEnumerable<StationVisit> updatedVisits
        ) {
            // A null train or contract leg counts as inactive and is ignored.
            if (updatedTrain?.ContractLeg?.Contract.IsActive != true) { return; }

            if (!Possible) {
                RecalculateOnTheWay(startTime, recalculateFromSectionIdx, currentTrain);
                return;
            }

            // A possible route is recalculated only if a section from recalculateFromSectionIdx on
            // rides the changed train and boards or leaves at one of the changed visits, compared
            // by reference.
            for (var secIdx = recalculateFromSectionIdx; secIdx < Sections.Count; secIdx++) {
                var section = Sections[secIdx];
                if (!ReferenceEquals(section.Train, updatedTrain)) { continue; }
                if (updatedVisits.All(v => !ReferenceEquals(v, section.EmbarkAt)
                                           && !ReferenceEquals(v, section.DisembarkAt))) { continue; }

                RecalculateOnTheWay(startTime, recalculateFromSectionIdx, currentTrain);

                return;
            }
        }

        public void OnContractRejected(TimeSpan startTime, int recalculateFromSectionIdx, Train.Train currentTrain) {
            if (!Possible) { return; }

            for (var secIdx = recalculateFromSectionIdx; secIdx < Sections.Count; secIdx++) {
                // The first such section whose train has no contract leg triggers a single
                // recalculation.
                if (Sections[secIdx].Train.ContractLeg != null) { continue; }

                RecalculateOnTheWay(startTime, recalculateFromSectionIdx, currentTrain);

                break;
            }
        }

        /// <summary>
        /// Index 0 restarts at Origin. With no current train, the search restarts where the
        /// previous section left the passenger. Aboard a train, it starts where section
        /// recalculateFromSectionIdx ends, at that section's arrival; for example, index 2 restarts
        /// at Sections[2]'s leaving station at Sections[2].Arrival.
        /// </summary>
        private void RecalculateOnTheWay(TimeSpan startTime, int recalculateFromSectionIdx, Train.Train currentTrain) {
            TimeSpan newStart;
            Station newOrigin;

            if (recalculateFromSectionIdx == 0) {
                newOrigin = Origin;
                newStart = startTime;
            } else if (currentTrain == null) {
                newOrigin = Sections[recalculateFromSectionIdx - 1].DisembarkAt.Station;
                newStart = startTime;
            } else {
                newOrigin = Sections[recalculateFromSectionIdx].DisembarkAt.Station;
                newStart = Sections[recalculateFromSectionIdx].Arrival;
            }

            Recalculate(newStart, newOrigin, currentTrain);
        }

        [Serializable]
        public class SavedItinerary {
            /// <summary>
            /// Set when a null itinerary was saved, so Load returns null.
            /// </summary>
            private bool isNullReference;
            private SavedStationReference origin;
            private SavedStationReference destination;
            private bool longHaul;
            private List<Section.SavedSection> sections;

            private SavedItinerary() { }

            public SavedItinerary(Itinerary itinerary) {
                if (itinerary == null) {
                    isNullReference = true;
                    return;
                }

                origin = new SavedStationReference(itinerary.Origin);
                destination = new SavedStationReference(itinerary.Destination);
                longHaul = itinerary.LongHaul;
                sections = itinerary.Sections.Select(section => new Section.SavedSection(section)).ToList();
            }

            public Itinerary Load() {
                if (isNullReference) { return null; }

                var itinerary = new Itinerary(origin.Load(), destination?.Load(), longHaul);
                var loaded = sections.Select(s => s.Load()).ToList();

                // One section that fails to load discards the whole itinerary.
                if (loaded.Any(s => !s.HasValue)) { return null; }

                itinerary.Sections.AddRange(loaded.OfType<Section>().ToList());

                return itinerary;
            }
        }
    }
}

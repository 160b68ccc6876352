/*
 * Builds a Train through chained calls. The constructor fixes the reporting number and spawn time,
 * and each stop, pass or transit call works from a running clock, appending a StationVisit or
 * moving the clock on. Vehicle and speed calls fill in the consist and top speed, and Build
 * creates the Train from whatever has been gathered. ForContractLeg turns the result into a
 * contract prototype and replaces the schedule with the leg's schedule. TextRefTrain is a separate
 * two-step helper: visits name stations by single characters, CheckRefs reports unknown stations
 * or platforms, ResolveRefs turns them into scheduled visits, and ConstructVehicles derives a
 * consist from a TrainType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Schedule
{
    public class TrainBuilder
    {
        /// <summary>
        /// 160 km/h as metres per second, about 44.44.
        /// </summary>
        public static readonly float DEFAULT_MAX_SPEED = 160 / 3.6f;

        private readonly string reportingNumber;
        private List<StationVisit> Stations = new List<StationVisit>();
        private List<Vehicle> Vehicles = new List<Vehicle>();
        private bool firstStation = true;
        /// <summary>
        /// Running schedule clock, starting at the spawn time; stops and transits move it forward,
        /// passes do not.
        /// </summary>
        private System.TimeSpan time;
        private float maxSpeed;

        private string? origin;
        private string? destination;

        private bool prototype;
        private bool stableAtTerminus;

        private ContractLeg? contractLeg;

        private int? ordinalInContract;

        public TrainBuilder(
            string reportingNumber,
            System.TimeSpan spawnTime)
        {
            this.reportingNumber = reportingNumber;
            time = spawnTime;
            maxSpeed = DEFAULT_MAX_SPEED;
        }

        /// <summary>
        /// Arrival is the current clock and departure is the clock plus duration. For example, at
        /// 10:00 with 2 minutes the visit runs 10:00 to 10:02, and the next call starts from 10:02.
        /// </summary>
        private TrainBuilder WithStop(Station station,
            int trackNumber,
            System.TimeSpan duration,
            bool terminus)
        {
            // stop always halts train
            var arrival = time;
            time += duration;

            // Track numbers of zero or less give no track.
            Track? track = StationTrack(station, trackNumber);
            StationVisit stationVisit;
            if (firstStation)
            {
                stationVisit = new StationVisit(arrival,
                    time,
                    station,
                    track,
                    terminus);
                firstStation = false;
            }
            else
            {
                stationVisit = new StationVisit(arrival,
                    time,
                    station,
                    track,
                    terminus);
            }

            Stations.Add(stationVisit);
            return this;
        }

        public TrainBuilder WithStop(
            Station station,
            int trackNumber,
            System.TimeSpan duration)
        {
            return WithStop(station, trackNumber, duration, false);
        }

        public TrainBuilder WithStop(Station station,
            int trackNumber)
        {
            return WithStop(station,
                trackNumber,
                TrainController.DefaultStopDuration);
        }

        private TrainBuilder WithTerminus(Station station,
            int trackNumber,
            System.TimeSpan duration)
        {
            return WithStop(station, trackNumber, duration, true);
        }

        public TrainBuilder WithTerminus(Station station,
            int trackNumber)
        {
            return WithStop(station,
                trackNumber,
                TrainController.DefaultStopDuration,
                true);
        }

        /// <summary>
        /// A pass records one time and leaves the clock unchanged.
        /// </summary>
        public TrainBuilder WithPass(
            Station station,
            int trackNumber)
        {
            Track? track = StationTrack(station, trackNumber);
            StationVisit stationVisit;
            if (firstStation)
            {
                stationVisit =
                    new StationVisit(time, station, track);
                firstStation = false;
            }
            else
            {
                stationVisit =
                    new StationVisit(time, station, track);
            }

            Stations.Add(stationVisit);
            return this;
        }

        /// <summary>
        /// Needs ForContractLeg first. The visits are appended after the leg's schedule copied
        /// there, and -1 asks for no particular track.
        /// </summary>
        public TrainBuilder WithContractedStationVisit(ContractedStationVisit visit)
        {
            if (contractLeg == null)
            {
                throw new Exception(
                    "WithContractedStationVisit can be called only after " +
                    "PrototypeForContract call.");
            }

            if (visit.NonStop)
            {
                return WithPass(visit.Station, -1);
            }

            if (visit.IsTerminus)
            {
                return WithTerminus(visit.Station,
                    -1,
                    visit.Duration);
            }

            return WithStop(visit.Station, -1, visit.Duration);
        }

        /// <summary>
        /// Only moves the clock, for running time between visits.
        /// </summary>
        public TrainBuilder WithTransit(
            System.TimeSpan duration)
        {
            time += duration;
            return this;
        }

        public TrainBuilder Origin(string station)
        {
            origin = station;
            return this;
        }

        public TrainBuilder Destination(string station)
        {
            destination = station;
            return this;
        }

        /// <summary>
        /// Vehicles are appended in call order, so the order of Having* calls is the order of the
        /// consist.
        /// </summary>
        public TrainBuilder HavingPassengerCars(int count)
        {
            for (var i = 0; i < count; i++) Vehicles.Add(new PassengerCar());

            return this;
        }

        public TrainBuilder HavingCargoCars(int count)
        {
            for (var i = 0; i < count; i++) Vehicles.Add(new CargoCar());

            return this;
        }

        public TrainBuilder HavingLocomotive()
        {
            Vehicles.Add(new Locomotive());
            return this;
        }

        /// <summary>
        /// The given list is used directly, so later Having* calls add to the caller's list.
        /// </summary>
        public TrainBuilder HavingVehicles(List<Vehicle> vehicles)
        {
            Vehicles = vehicles;
            return this;
        }

        /// <param name="speedKmph">km/h</param>
        public TrainBuilder HavingMaxSpeed(int speedKmph)
        {
            // For example, 120 km/h becomes about 33.33.
            maxSpeed = speedKmph / 3.6f;
            return this;
        }

        /// <summary>
        /// Marks the train as a prototype and keeps it at its terminus for the two KEEP reuse
        /// modes. The ordinal starts at 0, and all visits added so far are discarded in favour of
        /// the leg's schedule. The clock is not reset.
        /// </summary>
        public TrainBuilder ForContractLeg(ContractLeg contractLeg)
        {
            prototype = true;
            this.contractLeg = contractLeg;
            stableAtTerminus = contractLeg.ReuseMode ==
                               ReuseMode.ARRIVE_KEEP ||
                               contractLeg.ReuseMode ==
                               ReuseMode.REUSE_KEEP;
            ordinalInContract = 0;

            Stations.Clear();
            Stations.AddRange(contractLeg.Schedule);
            return this;
        }

        /// <summary>
        /// Zero or negative numbers give null. An unknown positive number logs a warning and falls
        /// back to the station's first track, or to null if the station has none.
        /// </summary>
        private static Track? StationTrack(Station station,
            int trackNumber)
        {
            Track? track = null;
            if (trackNumber > 0)
            {
                if (!station.Tracks.ContainsKey(trackNumber))
                {
                    Debug.LogWarning(
                        "Wrong track number [" + trackNumber +
                        "] for station: " + station.Name);

                    return station.Tracks.Values.FirstOrDefault();
                }

                track = station.Tracks[
                    trackNumber];
            }

            return track;
        }

        /// <summary>
        /// Nothing is checked here; a train with no visits or vehicles is built as well.
        /// </summary>
        public Train.Train Build()
        {
            Train.Train train = new Train.Train(
                null,
                reportingNumber,
                maxSpeed,
                Stations,
                Vehicles,
                prototype,
                contractLeg)
            {
                Destination = destination,
                Origin = origin,
                OrdinalInContract = ordinalInContract,
                StableAtTerminus = stableAtTerminus,
            };


            return train;
        }

        public class TextRefTrain
        {
            public Train.Train Train;
            private bool referenced;

            public List<TextRefStationVisit> StationVisits =
                new List<TextRefStationVisit>();

            /// <summary>
            /// Starts with an empty schedule and no vehicles; the speed is given in km/h and stored
            /// divided by 3.6.
            /// </summary>
            public TextRefTrain(string reportingNumber, int maxSpeed,
                TrainType trainType)
            {
                Train = new Train.Train(
                    null,
                    reportingNumber,
                    (float)maxSpeed / 3.6f,
                    new List<StationVisit>(),
                    new List<Vehicle>(),
                    false,
                    null
                );
                Train.TrainType = trainType;
            }

            public void WithStop(char stationRef,
                int? platformNum,
                TimeSpan from,
                TimeSpan duration,
                bool terminus = false)
            {
                // Zero duration records a pass at a single time, and the terminus flag is then
                // dropped; otherwise the stop runs from from to from + duration.
                if (duration == TimeSpan.Zero)
                {
                    StationVisits.Add(
                        new TextRefStationVisit(stationRef, platformNum,
                            from));
                }
                else
                {
                    StationVisits.Add(
                        new TextRefStationVisit(stationRef, platformNum, from,
                            from + duration, terminus));
                }
            }

            [CanBeNull]
            public List<InvalidReference>? CheckRefs()
            {
                List<InvalidReference> invalidReferences =
                    new List<InvalidReference>();
                foreach (TextRefStationVisit textRefStationVisit in
                         StationVisits)
                {
                    Station referencedStation = null;
                    try
                    {
                        referencedStation = Ctx.Deps.StationRepository
                            .GetStationByRef(
                                textRefStationVisit.StationRef);
                    }
                    catch (KeyNotFoundException e)
                    {
                        invalidReferences.Add(
                            new InvalidReference(this.Train)
                            {
                                MissingStation =
                                    textRefStationVisit.StationRef.ToString(),
                            }
                        );
                        continue;
                    }

                    if (textRefStationVisit.PlatformNum is >= 0 &&
                        !referencedStation.Tracks.ContainsKey(
                            (int)textRefStationVisit.PlatformNum))
                    {
                        invalidReferences.Add(
                            new InvalidReference(this.Train)
                            {
                                MissingPlatform =
                                    $"{textRefStationVisit.StationRef}#" +
                                    $"{textRefStationVisit.PlatformNum}",
                            }
                        );
                    }
                }

                return invalidReferences;
            }

            /// <summary>
            /// Meant for use after CheckRefs finds no blockers: an unknown station reference makes
            /// GetStationByRef throw KeyNotFoundException, as caught in CheckRefs. Platform numbers
            /// go through StationTrack, so zero gives no track and an unknown one falls back to the
            /// first track. Each call adds the visits to the same Train again.
            /// </summary>
            public Train.Train ResolveRefs()
            {
                foreach (TextRefStationVisit textRefStationVisit in
                         StationVisits)
                {
                    Station station = Ctx.Deps.StationRepository
                        .GetStationByRef(
                            textRefStationVisit.StationRef);

                    Track? track = null;
                    if (textRefStationVisit.PlatformNum.HasValue)
                    {
                        track = StationTrack(station,
                            textRefStationVisit.PlatformNum.Value);
                    }

                    Train.AddScheduledVisit(new StationVisit(
                        textRefStationVisit.IncompleteStationVisit.From,
                        textRefStationVisit.IncompleteStationVisit.To,
                        station,
                        track,
                        textRefStationVisit.IncompleteStationVisit.Terminus));
                }

                return Train;
            }

            public class TextRefStationVisit
            {
                /// <summary>
                /// Holds times and terminus only; station and track stay null until ResolveRefs
                /// builds a full visit from it.
                /// </summary>
                public readonly StationVisit IncompleteStationVisit;

                public readonly char StationRef;
                public readonly int? PlatformNum;

                public TextRefStationVisit(
                    char stationRef,
                    int? platformNum,
                    TimeSpan from,
                    TimeSpan to,
                    bool terminus)
                {
                    IncompleteStationVisit = new StationVisit(
                        from,
                        to,
                        null,
                        null,
                        terminus);
                    StationRef = stationRef;
                    PlatformNum = platformNum;
                }

                public TextRefStationVisit(
                    char stationRef,
                    int? platformNum,
                    TimeSpan at)
                {
                    IncompleteStationVisit = new StationVisit(
                        at,
                        null,
                        null);
                    StationRef = stationRef;
                    PlatformNum = platformNum;
                }
            }

            public class InvalidReference
            {
                public readonly Train.Train Train;
                public string MissingStation;
                public string MissingPlatform;
                public bool Duplicate;

                /// <summary>
                /// Only a missing station or platform blocks; Duplicate does not count.
                /// </summary>
                public bool Blocker =>
                    MissingStation != null || MissingPlatform != null;

                public InvalidReference(Train.Train train)
                {
                    Train = train;
                }
            }
        }

        /// <summary>
        /// Order is a locomotive, then cargo cars, then passenger cars, plus a trailing locomotive
        /// for bidirectional types. For example, 2 cargo cars, no passenger cars and bidirectional
        /// give Locomotive, Cargo, Cargo, Locomotive.
        /// </summary>
        public static List<Vehicle> ConstructVehicles(TrainType trainType)
        {
            List<Vehicle> vehicles = new List<Vehicle>();
            vehicles.Add(new Locomotive());
            for (int i = 0; i < TrainTypeConfig.CargoCars(trainType); i++)
            {
                vehicles.Add(new CargoCar());
            }

            for (int i = 0; i < TrainTypeConfig.PassengerCars(trainType); i++)
            {
                vehicles.Add(new PassengerCar());
            }

            if (TrainTypeConfig.Bidirectional(trainType))
            {
                vehicles.Add(new Locomotive());
            }

            return vehicles;
        }
    }
}

/*
 * Builds the game's scripted trains, one static factory method per route. Each method chains a
 * TrainBuilder through an ordered list of stops, passes and transit times, then sets speed and
 * cars, and returns the built train. Station references and origin or destination names sit in
 * static fields that Setup fills from a level's station dictionary, so Setup has to run before any
 * factory method. Until then, and for any station name the level lacks, the field is null and that
 * null is handed to the builder. Transit durations are shared constants used in both directions of
 * a route, so changing one changes every train that uses it.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Level
{
    /// <summary>
    /// Shared utility class for creating trains used in the game.
    /// </summary>
    public static class TrainLibray
    {
        /// <summary>
        /// Segment transit times, each also used for the reverse direction: 3 and 4 minutes, so an
        /// East End to West End run carries 4 + 3 = 7 minutes of transit.
        /// </summary>
        private static readonly TimeSpan west2CentralDuration = new TimeSpan(0, 3, 0);
        private static readonly TimeSpan central2EastDuration = new TimeSpan(0, 4, 0);
        /// <summary>
        /// Segments of the Minestown, Great Dam, Iron Falls line; a full run over both adds 4 + 6 =
        /// 10 minutes of transit.
        /// </summary>
        private static readonly TimeSpan minestownToGreatDam = TimeSpan.FromMinutes(4);
        private static readonly TimeSpan greatDamToIronFalls = TimeSpan.FromMinutes(6);

        /// <summary>
        /// Filled by Setup; each stays null until Setup runs, or if the level's dictionary has no
        /// entry under the matching name.
        /// </summary>
        private static Station eastEnd;
        private static Station central;
        private static Station westEnd;
        private static Station minestown;
        private static Station greatDam;
        private static Station ironFalls;
        private static Station coachYard;
        private static Station industrial;
        private static Station dejvice;
        private static Station bubny;
        private static Station holesovice;
        private static Station docks;

        /// <summary>
        /// Used in both directions between Coach Yard and Central, and for the leg from Central to
        /// Iron Falls.
        /// </summary>
        private static readonly TimeSpan coachYard2CentralDuration = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan central2IronFallsDuration = TimeSpan.FromMinutes(4);

        /// <summary>
        /// Transit times around Dejvice; each shuttle uses one constant for both its outbound and
        /// return leg, so a round trip carries 3 + 3 = 6 minutes of transit.
        /// </summary>
        private static readonly TimeSpan dejvice2BubnyDuration = TimeSpan.FromMinutes(3);
        private static readonly TimeSpan dejvice2HolesoviceDuration = TimeSpan.FromMinutes(3);
        private static readonly TimeSpan portToBubnyDuration = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Names passed to Origin and Destination rather than to stops, so they need no station
        /// lookup, but they stay null until Setup assigns them.
        /// </summary>
        private static string manchester;
        private static string liverpool;
        private static string redmouth;

        /// <summary>
        /// Call this once the level's stations exist and before any factory method. Calling it
        /// again with another dictionary rebinds all twelve station fields, and a name missing from
        /// that dictionary leaves its field null instead of throwing.
        /// </summary>
        public static void Setup(IReadOnlyDictionary<string, Station> stations)
        {
            eastEnd = StationOrNull(stations, "East End");
            central = StationOrNull(stations, "Central");
            westEnd = StationOrNull(stations, "West End");
            minestown = StationOrNull(stations, "Minestown");
            greatDam = StationOrNull(stations, "Great Dam");
            ironFalls = StationOrNull(stations, "Iron Falls");
            coachYard = StationOrNull(stations, "Coach Yard");
            // Looked up by this full name; a level whose dictionary uses a different key leaves
            // industrial null.
            industrial = StationOrNull(stations, "Industrial spur - Mines");

            dejvice = StationOrNull(stations, "Dejvice");
            bubny = StationOrNull(stations, "Bubny");
            holesovice = StationOrNull(stations, "Holesovice");
            docks = StationOrNull(stations, "Docks");

            manchester = "Manchester";
            redmouth = "Redmouth";
            liverpool = "Liverpool";
        }

        /// <summary>
        /// Checks ContainsKey before using the indexer, so a missing name yields null instead of
        /// the KeyNotFoundException that standard dictionary indexers throw.
        /// </summary>
        private static Station StationOrNull(IReadOnlyDictionary<string, Station> stations, string name)
        {
            return stations.ContainsKey(name) ? stations[name] : null;
        }

        /// <summary>
        /// Freight run with a stop at each end and a fixed 23-minute transit; the reverse run below
        /// uses 18 minutes, so the two directions take different times.
        /// </summary>
        public static global::Game.Train.Train IndustrialToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(industrial, -1)
                .WithTransit(new TimeSpan(0, 23, 0))
                .WithStop(coachYard, -1)
                .HavingLocomotive()
                .HavingCargoCars(3)
                .Build();
        }

        public static global::Game.Train.Train CoachYardToIndustrial(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(coachYard, -1)
                .WithTransit(new TimeSpan(0, 18, 0))
                .WithStop(industrial, -1)
                .HavingLocomotive()
                .HavingCargoCars(3)
                .Build();
        }

        /// <summary>
        /// Through train: both end stations are passes and Central is the only stop, with 4 + 3 = 7
        /// minutes of transit. Origin and Destination label where it comes from and goes to by name
        /// only.
        /// </summary>
        public static global::Game.Train.Train EastToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .Origin(manchester)
                .WithPass(eastEnd, -1)
                .WithTransit(central2EastDuration)
                .WithStop(central, -1)
                .WithTransit(west2CentralDuration)
                .WithPass(westEnd, -1)
                .Destination(liverpool)
                .HavingLocomotive()
                .HavingPassengerCars(4)
                .Build();
        }

        /// <summary>
        /// Mirror of EastToWest with the segments in reverse order and the integer argument 2 at
        /// every station instead of -1.
        /// </summary>
        public static global::Game.Train.Train WestToEast(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .Origin(liverpool)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 2)
                .WithTransit(central2EastDuration)
                .WithPass(eastEnd, 2)
                .Destination(manchester)
                .HavingLocomotive()
                .HavingPassengerCars(4)
                .Build();
        }

        /// <summary>
        /// Short shuttle with a stop at each end, speed capped at 100 and two passenger cars; the
        /// next three methods follow the same pattern.
        /// </summary>
        public static global::Game.Train.Train CentralToEast(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(central, 3)
                .WithTransit(central2EastDuration)
                .WithStop(eastEnd, 2)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Unlike CentralToEast, its first stop takes an extra one-minute TimeSpan, and it ends
        /// with WithTerminus rather than WithStop.
        /// </summary>
        public static global::Game.Train.Train EastToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(eastEnd, 1, TimeSpan.FromMinutes(1))
                .WithTransit(central2EastDuration)
                .WithTerminus(central, 3)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Same shape as CentralToEast but over the 3-minute west segment.
        /// </summary>
        public static global::Game.Train.Train CentralToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(central, 4)
                .WithTransit(west2CentralDuration)
                .WithStop(westEnd, 1)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        public static global::Game.Train.Train WestToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(westEnd, 2, TimeSpan.FromMinutes(1))
                .WithTransit(west2CentralDuration)
                .WithTerminus(central, 4)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Runs Iron Falls, Great Dam, Minestown with 6 + 4 = 10 minutes of transit and ends at a
        /// terminus; the next method runs the same line forward.
        /// </summary>
        public static global::Game.Train.Train IronFallsToMinestown(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(ironFalls, 2, TimeSpan.FromMinutes(1))
                .WithTransit(greatDamToIronFalls)
                .WithStop(greatDam, -1)
                .WithTransit(minestownToGreatDam)
                .WithTerminus(minestown, -1)
                .HavingMaxSpeed(80)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        public static global::Game.Train.Train MinestownToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(minestown, 1, TimeSpan.FromMinutes(1))
                .WithTransit(minestownToGreatDam)
                .WithStop(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithTerminus(ironFalls, 2)
                .HavingMaxSpeed(80)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Passes the coach yard, then stops at Central and Iron Falls with 1 + 4 = 5 minutes of
        /// transit, and names redmouth as destination. HavingLocomotive is called both before and
        /// after the passenger cars.
        /// </summary>
        public static global::Game.Train.Train CoachYardToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(coachYard, -1)
                .WithTransit(coachYard2CentralDuration)
                .WithStop(central, 4)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, -1)
                .Destination(redmouth)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Ends by passing the coach yard rather than stopping there; transit is 4 + 1 = 5 minutes.
        /// </summary>
        public static global::Game.Train.Train EastToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(eastEnd, -1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 5)
                .WithTransit(coachYard2CentralDuration)
                .WithPass(coachYard, -1)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .Build();
        }

        /// <summary>
        /// The Central stop takes a 5-minute TimeSpan argument, longer than the one-minute values
        /// the other methods pass.
        /// </summary>
        public static global::Game.Train.Train EastToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(eastEnd, -1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 4, TimeSpan.FromMinutes(5))
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, -1)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Freight that passes all three stations; its single transit is the 6-minute Great Dam to
        /// Iron Falls segment, and it continues to redmouth.
        /// </summary>
        public static global::Game.Train.Train IndustrialToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(industrial, -1)
                .WithPass(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithPass(ironFalls, -1)
                .Destination(redmouth)
                .HavingLocomotive()
                .HavingCargoCars(4)
                .Build();
        }

        /// <summary>
        /// Comes in from the west and takes the Central to Iron Falls branch: 3 + 4 = 7 minutes of
        /// transit, stopping at Central with the integer argument 6.
        /// </summary>
        public static global::Game.Train.Train WestToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 6)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, -1)
                .Destination(redmouth)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Round trip that starts and ends at Dejvice, speed capped at 120, with HavingLocomotive
        /// called before and after the cars, just like the Holesovice shuttle below.
        /// </summary>
        public static global::Game.Train.Train DejviceBubnyDejvice(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(dejvice, 2, TimeSpan.FromMinutes(1))
                .WithTransit(dejvice2BubnyDuration)
                .WithStop(bubny, 2, TimeSpan.FromMinutes(1))
                .WithTransit(dejvice2BubnyDuration)
                .WithStop(dejvice, 1)
                .HavingMaxSpeed(120)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        public static global::Game.Train.Train DejviceHolesoviceDejvice(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(dejvice, 2, TimeSpan.FromMinutes(1))
                .WithTransit(dejvice2HolesoviceDuration)
                .WithStop(holesovice, 2, TimeSpan.FromMinutes(1))
                .WithTransit(dejvice2HolesoviceDuration)
                .WithStop(dejvice, 1)
                .HavingMaxSpeed(120)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Reaches Docks after the 3-minute constant and a further 2-minute transit, with no stop
        /// in between.
        /// </summary>
        public static global::Game.Train.Train DejviceToDocks(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(dejvice, 2, TimeSpan.FromMinutes(1))
                .WithTransit(dejvice2BubnyDuration)
                .WithTransit(TimeSpan.FromMinutes(2))
                .WithStop(docks, 1, TimeSpan.FromMinutes(1))
                .HavingMaxSpeed(120)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Freight run from the Docks pass to the Dejvice pass over transits of 3, 2 and 2 minutes,
        /// speed capped at 80, with the cargo cars added before the locomotive.
        /// </summary>
        public static global::Game.Train.Train PortToDejvice(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(docks, -1)
                .WithTransit(dejvice2BubnyDuration)
                .WithTransit(TimeSpan.FromMinutes(2))
                .WithTransit(portToBubnyDuration)
                .WithPass(dejvice, -1)
                .HavingMaxSpeed(80)
                .HavingCargoCars(5)
                .HavingLocomotive()
                .Build();
        }
    }
}

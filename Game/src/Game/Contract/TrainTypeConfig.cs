/*
 * Maps each TrainType to fixed gameplay settings: a localized name and prefix, an icon glyph, car
 * counts, a default top speed, a reservation factor, a direction flag and an award allowance. The
 * last two methods check a built train against these defaults. One rebuilds the reference vehicle
 * list with TrainBuilder and compares it; the other compares the top speed. Every method is static
 * and keeps no state. A type not listed in a switch falls to that switch's default branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Schedule;
using JetBrains.Annotations;

namespace Game.Contract
{
    public static class TrainTypeConfig
    {
        [Pure]
        public static string Name(TrainType type)
        {
            // This goes through the global Context, so it works only once that context and its
            // localization controller are set up.
            return Context.Ctx.Deps.LocalizationController.LocalizeTrainType(type);
        }
        
        [Pure]
        public static string Prefix(TrainType type)
        {
            return Context.Ctx.Deps.LocalizationController.LocalizeTrainTypePrefix(type);
        }

        [Pure]
        public static string Icon(TrainType trainType)
        {
            // IC and URBAN share one glyph and FREIGHT has its own; every other type uses the
            // default glyph.
            switch (trainType)
            {
                case TrainType.IC:
                case TrainType.URBAN:
                    return "\uF325";
                case TrainType.FREIGHT:
                    return "\uF107";
                default:
                    return "\uF106";
            }
        }

        [Pure]
        public static int CargoCars(TrainType type)
        {
            // Only FREIGHT has cargo cars; the listed passenger types and any unlisted type all
            // get 0.
            switch (type)
            {
                case TrainType.FREIGHT:
                    return 4;
                case TrainType.IC:
                case TrainType.REG:
                case TrainType.COMMUTER:
                case TrainType.URBAN:
                    return 0;
                default:
                    return 0;
            }
        }

        [Pure]
        public static int PassengerCars(TrainType type)
        {
            // Only the passenger types get passenger cars, from 5 for IC down to 1 for URBAN;
            // FREIGHT and any unlisted type get 0.
            switch (type)
            {
                case TrainType.FREIGHT:
                    return 0;
                case TrainType.IC:
                    return 5;
                case TrainType.REG:
                    return 4;
                case TrainType.COMMUTER:
                    return 3;
                case TrainType.URBAN:
                    return 1;
                default:
                    return 0;
            }
        }

        public static int DefaultMaxSpeed(TrainType type) {
            switch (type) {
                case TrainType.FREIGHT:
                    return 80;
                case TrainType.IC:
                    return 200;
                case TrainType.REG:
                    return 160;
                case TrainType.COMMUTER:
                    return 120;
                case TrainType.URBAN:
                    return 100;
                // An unlisted type gets 0, and MaxSpeedMatchesType then accepts only a speed of
                // exactly 0 for it.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Multiple of doubling-block reserved duration which should be reserved, depending on train type.
        /// </summary>
        public static double DurationFactor(TrainType type)
        {
            // For example, a 10 minute doubling-block reservation becomes 16.3 minutes for IC and
            // stays 10 minutes for every other type.
            if (type == TrainType.IC) return 1.63;
            return 1.0;
        }

        public static bool Bidirectional(TrainType type)
        {
            // Only COMMUTER and URBAN trains count as able to run in both directions.
            return type == TrainType.COMMUTER || type == TrainType.URBAN;
        }
        
        public static TimeSpan AwardAllowance(TrainType type) {
            // COMMUTER and URBAN get 2 minutes, FREIGHT gets 10, and IC, REG and any other type
            // get 1.
            switch (type) {
                case TrainType.COMMUTER:
                case TrainType.URBAN:
                    return TimeSpan.FromMinutes(2.0);
                case TrainType.FREIGHT:
                    return TimeSpan.FromMinutes(10.0);
                default:
                    return TimeSpan.FromMinutes(1.0);
            }
        }

        public static bool VehiclesMatchType(List<Train.Vehicle> vehicles, TrainType trainType)
        {
            // The vehicles' characters are compared in order, so the same vehicles in another
            // order, or with one car more or fewer, do not match.
            var expectedChars = TrainBuilder.ConstructVehicles(trainType).Select(vehicle => vehicle.GetChar());
            var actualChars = vehicles.Select(v => v.GetChar());
            return expectedChars.SequenceEqual(actualChars);
        }

        public static bool MaxSpeedMatchesType(float maxSpeed, TrainType trainType)
        {
            // This is an exact float comparison: a REG train at 160 matches and one at 159.9 does
            // not.
            return maxSpeed == DefaultMaxSpeed(trainType);
        }
    }
}

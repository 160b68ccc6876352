/*
 * Fires a train-breakdown incident by sending one malfunction command at a fixed severity. CanFire
 * gates on a count of finished contracts and on at least one eligible train existing. Fire then
 * rebuilds the eligible list from the trains on board, narrows it to moving trains if any exist,
 * sorts by Uuid and draws the target with the context's random source. Fire re-collects the list
 * rather than reusing anything from CanFire, so a train that became ineligible in between is never
 * picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Multiplayer.Commands.Game;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// The `TrainBreakdown` incident module: sends one `MalfunctionHappenedCommand` for an
    /// eligible train, preferring currently-moving trains, ordered by `Uuid` and picked at random.
    /// </summary>
    public class CleanBreakdownModule : IIncidentModule
    {
        private const float CleanBreakdownSeverity = 0.5f;

        public RandomIncidentTypes Type => RandomIncidentTypes.TrainBreakdown;

        public bool CanFire()
        {
            // With no balance profile the threshold falls back to 5, so the incident needs at
            // least five finished contracts.
            int minFulfilled = Ctx.Deps.MaintenanceBalanceProfile?.BreakdownMinFulfilledContracts ?? 5;
            if (FulfilledContractCount() < minFulfilled)
            {
                return false;
            }
            return AnyEligible();
        }

        public void Fire(IncidentFireContext ctx)
        {
            List<Train.Train> eligible = CollectEligible();
            if (eligible.Count == 0)
            {
                return;
            }
            // Keeps only trains with a positive CurrentSpeed; if none are moving, the whole
            // eligible list is used instead.
            List<Train.Train> parked = eligible.Where(t => t.CurrentSpeed > 0f).ToList();
            List<Train.Train> pool = parked.Count > 0 ? parked : eligible;
            // Ordinal Uuid order makes the draw depend only on the random source, not on board
            // list order; with 3 moving trains out of 5 eligible, Next(3) picks among the sorted
            // 3.
            pool.Sort((a, b) => String.CompareOrdinal(a.Uuid, b.Uuid));
            var rng = ctx.NewRandom();
            Train.Train target = pool[rng.Next(pool.Count)];
            Ctx.Deps.CommandController.SendCommand(new MalfunctionHappenedCommand
            {
                Type = DisruptionType.TrainBreakdown,
                AffectedTrain = target,
                Severity = CleanBreakdownSeverity
            });
        }

        public void TickResolution(TimeSpan now)
        {
        }

        private static bool AnyEligible()
        {
            List<Train.Train> trains = Ctx.Deps.GameControllers?.TrainSpawnController?.TrainsOnBoard;
            if (trains == null)
            {
                return false;
            }
            for (int i = 0; i < trains.Count; i++)
            {
                if (IsEligible(trains[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private static List<Train.Train> CollectEligible()
        {
            var result = new List<Train.Train>();
            List<Train.Train> trains = Ctx.Deps.GameControllers?.TrainSpawnController?.TrainsOnBoard;
            if (trains == null)
            {
                return result;
            }
            for (int i = 0; i < trains.Count; i++)
            {
                Train.Train train = trains[i];
                if (IsEligible(train))
                {
                    result.Add(train);
                }
            }
            return result;
        }

        /// <summary>
        /// Excludes null, disposed, service, already broken-down and towed trains, plus trains
        /// whose contract is still in TRIAL status.
        /// </summary>
        private static bool IsEligible(Train.Train train)
        {
            if (train == null)
            {
                return false;
            }
            if (train.Disposed)
            {
                return false;
            }
            if (train.IsServiceLoco)
            {
                return false;
            }
            if (train.IsBrokenDown)
            {
                return false;
            }
            if (train.UnderTow)
            {
                return false;
            }
            if (train.ContractLeg?.Contract?.Status == ContractStatus.TRIAL)
            {
                return false;
            }
            return true;
        }

        private static int FulfilledContractCount()
        {
            IContractController contracts = Ctx.Deps.ContractController;
            if (contracts == null)
            {
                return 0;
            }
            // PURGED contracts count toward the threshold along with FULFILLED ones.
            return contracts.Contracts.Count(c => c.Status == ContractStatus.FULFILLED || c.Status == ContractStatus.PURGED);
        }
    }
}

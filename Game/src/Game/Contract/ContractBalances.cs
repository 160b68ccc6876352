/*
 * Tallies, per train type, how active contract legs move trains into and out of one station, split
 * into border and stabling counts. InitFrom zeroes every counter, adds one per leg ending here,
 * then subtracts one per leg starting here. A zero count means arrivals and departures match. The
 * stabling-balance flag is recomputed after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Contract
{
    using Game.Railroad;

    public class ContractBalances
    {
        private readonly Station station;
        public bool IsStablingBalanced { get; private set; }

        private readonly Dictionary<TrainType, int> 
            border = new Dictionary<TrainType, int>();

        public IReadOnlyDictionary<TrainType, int> Border => border;

        private readonly Dictionary<TrainType, int> 
            stabling = new Dictionary<TrainType, int>();

        public IReadOnlyDictionary<TrainType, int> Stabling => stabling;

        public ContractBalances(Station station)
        {
            this.station = station;
            Init();
        }

        public void InitFrom(List<Contract> contracts)
        {
            Init();
            
            /* Increase requested Border and Stabling Counter */
            contracts
                .SelectMany(c => c.Legs)
                .Where(c => Equals(c.Destination?.Station, station) && c.Contract.IsActive)
                .ForEach(IncreaseBy);
            
            /* Decrease available Border and Stabling Counter */
            contracts
                .SelectMany(c => c.Legs)
                .Where(c => Equals(c.Origin?.Station, station) && c.Contract.IsActive)
                .ForEach(DecreaseBy);
        }

        public void Init()
        {
            // A zero is written for every enum value so the later increments, decrements and
            // lookups always find their key; an empty contract list leaves all counts zero and the
            // flag true.
            foreach (TrainType trainType in Enum.GetValues(typeof(TrainType)))
            {
                border[trainType] = 0;
                stabling[trainType] = 0;
            }

            IsStablingBalanced = true;
        }

        private void IncreaseBy(ContractLeg contractLeg)
        {
            Contract contract = contractLeg.Contract;

            // Arriving keep legs count toward stabling, and every other arriving leg toward
            // border.
            if (contractLeg.IsKeepType) stabling[contract.TrainType]++;
            else border[contract.TrainType]++;
            
            UpdateIsStablingBalanced();
        }

        private void DecreaseBy(ContractLeg contractLeg)
        {
            Contract contract = contractLeg.Contract;

            if (contractLeg.IsReuseType) stabling[contract.TrainType]--;
            else border[contract.TrainType]--;
            
            UpdateIsStablingBalanced();
        }

        private void UpdateIsStablingBalanced()
        {
            // Only commuter and IC stabling counts decide the flag. For example, one arriving IC
            // keep leg and one departing IC reuse leg give 1, then 0, so the flag ends true.
            IsStablingBalanced = new[] { TrainType.COMMUTER, TrainType.IC }
                .Select(tt => stabling[tt])
                .All(value => value == 0);
        }
    }
}

/*
 * Keeps one cycle's money and research-point tallies for scoring, in a form that MessagePack and
 * Json.NET can persist under short keys. The Adjust and Increase methods add to the running
 * totals, and the Increase methods also record the train behind each change. The computed turnover
 * and ScorePoints properties are marked to be left out of MessagePack output.
 * RecalculatePotentialMaxRewards looks at every train and contract known to the shared context,
 * keeps those whose relevant time falls in this balance's cycle according to InCycle, and stores
 * the summed research awards as the potential maxima.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Train;
using MessagePack;
using Newtonsoft.Json;

namespace Game.Score
{
    [Serializable]
    public class CycleBalance
    {
        /// <summary>
        /// Ordinal of the cycle this balance covers; InCycle compares it with the time controller's
        /// current ordinal to place the cycle in game time.
        /// </summary>
        [Key("cyc")]
        [JsonProperty("cyc")]
        public int Cycle { get; protected set; }
        [Key("rew")]
        [JsonProperty("rew")]
        public int Rewards { get; protected set; }
        [Key("pen")]
        [JsonProperty("pen")]
        public int Penalties { get; protected set; }
        [Key("b")]
        [JsonProperty("b")]
        public int Building { get; protected set; }
        [Key("bd")]
        [JsonProperty("bd")]
        public int Bulldozing { get; protected set; }
        [Key("u")]
        [JsonProperty("u")] 
        public int Upkeep { get; protected set; }

        /// <summary>
        /// Values are summed as stored, so penalty and upkeep amounts recorded through their Adjust
        /// methods, which subtract, lower this total. For example, rewards 100, AdjustPenalties(20)
        /// and AdjustUpKeep(30) give 100 - 20 - 30 = 50.
        /// </summary>
        [IgnoreMember]
        public int OperationalTurnover
        {
            get { return Rewards + Penalties + Upkeep; }
        }
        [IgnoreMember]
        public int ConstructionTurnover
        {
            get { return Building + Bulldozing; }
        }
        [IgnoreMember]
        public int Total
        {
            get { return OperationalTurnover + ConstructionTurnover; }
        }
        /// <summary>
        /// Reads 0 unless both primary and secondary points are set, which can be the case for an
        /// instance made by the parameterless constructor; tertiary points are not part of this
        /// sum.
        /// </summary>
        [IgnoreMember]
        public int ScorePoints => (PrimaryPoints != null && SecondaryPoints != null) ? PrimaryPoints.Value + SecondaryPoints.Value : 0;
        
        [Key("pp")]
        [JsonProperty("ppp")]
        public int? PrimaryPoints { get; protected set; }
        
        [Key("spp")]
        [JsonProperty("spp")]
        public int? SecondaryPoints { get; protected set; }
        
        [Key("tpp")]
        [JsonProperty("tpp")]
        public int? TertiaryPoints { get; protected set; }
        
        [Key("ppm")]
        [JsonProperty("ppm")]
        public int? PrimaryPointsMissed { get; protected set; }
        
        [Key("spm")]
        [JsonProperty("spm")]
        public int? SecondaryPointsMissed { get; protected set; }
        
        [Key("tpm")]
        [JsonProperty("tpm")]
        public int? TertiaryPointsMissed { get; protected set; }
        
        /// <summary>
        /// The constructor leaves the three potential maxima null, so they stay null until
        /// RecalculatePotentialMaxRewards runs.
        /// </summary>
        [Key("pm")]
        [JsonProperty("pm")]
        public int? PrimaryPointsPotentialMax { get; protected set; }
        
        [Key("sm")]
        [JsonProperty("sm")]
        public int? SecondaryPointsPotentialMax { get; protected set; }
        
        [Key("tm")]
        [JsonProperty("tm")]
        public int? TertiaryPointsPotentialMax { get; protected set; }


        /// <summary>
        /// Trains that have added points or missed points in this cycle; Clone copies the set, and
        /// FixAffectingTrains restores it if it is null.
        /// </summary>
        [Key("t")]
        [JsonProperty("t")]
        private HashSet<Train.Train.SavedTrainReference> affectingTrains = new();

        /// <summary>
        /// Only code inside this class can call this constructor, and it leaves every points value
        /// null.
        /// </summary>
        private CycleBalance() { }

        /// <summary>
        /// Starts all earned and missed points at 0, so the nullable += in the Increase methods can
        /// add to them.
        /// </summary>
        public CycleBalance(int cycle, int rewards = 0, int penalties = 0, int building = 0, int bulldozing = 0, int upkeep = 0)
        {
            Cycle = cycle;
            Rewards = rewards;
            Penalties = penalties;
            Building = building;
            Bulldozing = bulldozing;
            Upkeep = upkeep;
            PrimaryPoints = 0;
            SecondaryPoints = 0;
            TertiaryPoints = 0;
            PrimaryPointsMissed = 0;
            SecondaryPointsMissed = 0;
            TertiaryPointsMissed = 0;
        }
        
        
        public void AdjustRewards(int amount)
        {
            Rewards += amount;
        }

        /// <summary>
        /// Subtracts, so a positive penalty amount is stored as a negative contribution to
        /// OperationalTurnover; building and upkeep follow the same rule.
        /// </summary>
        public void AdjustPenalties(int amount)
        {
            Penalties -= amount;
        }

        public void AdjustBuilding(int amount)
        {
            Building -= amount;
        }

        public void AdjustBulldozing(int amount)
        {
            Bulldozing += amount;
        }

        /// <summary>
        /// Each Increase method adds to one counter and records the train; whether a repeat train
        /// adds a second entry depends on how SavedTrainReference defines equality.
        /// </summary>
        public void IncreasePrimaryPoints(int amount, Train.Train train)
        {
            PrimaryPoints += amount;
            affectingTrains.Add(new Train.Train.SavedTrainReference(train));
        }
        public void IncreaseSecondaryPoints(int amount, Train.Train train)
        {
            SecondaryPoints += amount;
            affectingTrains.Add(new Train.Train.SavedTrainReference(train));
        }
        public void IncreaseTertiaryPoints(int amount, Train.Train train)
        {
            TertiaryPoints += amount;
            affectingTrains.Add(new Train.Train.SavedTrainReference(train));
        }
        public void IncreasePrimaryPointsMissed(int amount, Train.Train train)
        {
            // Without this, adding to a null value with lifted += would leave it null; the
            // secondary and tertiary missed counters have no such step.
            PrimaryPointsMissed ??= 0;
            PrimaryPointsMissed += amount;
            affectingTrains.Add(new Train.Train.SavedTrainReference(train));
        }
        public void IncreaseSecondaryPointsMissed(int amount, Train.Train train)
        {
            SecondaryPointsMissed += amount;
            affectingTrains.Add(new Train.Train.SavedTrainReference(train));
        }
        public void IncreaseTertiaryPointsMissed(int amount, Train.Train train)
        {
            TertiaryPointsMissed += amount;
            affectingTrains.Add(new Train.Train.SavedTrainReference(train));
        }
        public void AdjustUpKeep(int amount)
        {
            Upkeep -= amount;
        }


        /// <summary>
        /// Sums the research awards this cycle could still yield, from eligible trains and from
        /// contracts, and writes them to the potential maximum properties.
        /// </summary>
        public void RecalculatePotentialMaxRewards()
        {
            int[] aggregate = Ctx.Deps.TrainRepository.Trains
                .Where((train) =>
                {
                    if (!Ctx.Deps.GameControllers.Wallet.IsEligibleForXPPointsAndPenalties(train))
                    {
                        return false;
                    }
                    // A finished train whose last actual visit has departed is placed in a cycle
                    // by that visit's To time; otherwise the check falls through to the scheduled
                    // visits.
                    if (train.FinishedSchedule)
                    {
                        if (train.ActualVisits.LastOrDefault()?.Departed ?? false)
                        {
                            return InCycle(train.ActualVisits.Last().To);
                        }
                    }
                    if (train.ScheduledVisits.Count == 0)
                    {
                        return false;
                    }
                    return InCycle(train.ScheduledVisits.Last().To);
                })
                .Aggregate(new[] { 0, 0, 0 }, (acc, train) =>
                {
                    Contract.Contract contract = train.ContractLeg.Contract;
                    acc[0] += contract.PrimaryResearchAward;
                    acc[1] += contract.SecondaryResearchAward;
                    return acc;
                });
            
            
            // Seeding with the same array makes this pass add in place, so aggregate holds both
            // sums afterwards. For example, trains giving 3 and 2 primary plus a contract with
            // award 4 over 2 legs give 3 + 2 + 8 = 13.
            Ctx.Deps.ContractController.Contracts.Where((contract) =>
                {
                    if (InCycle(contract.Acceptation))
                    {
                        return true;
                    }

                    // Contracts not accepted in this cycle count only if they are in TRIAL status.
                    if (contract.Status != ContractStatus.TRIAL)
                    {
                        return false;
                    }
                    ContractLeg contractLeg = contract.Legs.Last();
                    // A trial contract whose last leg's prototype has finished and departed is
                    // counted whatever cycle it ended in.
                    if (contractLeg.Prototype.FinishedSchedule && contractLeg.Prototype.ActualVisits.Last().Departed)
                    {
                        return true;
                    }
                    return InCycle(contractLeg.Schedule.LastOrDefault()?.To);
                })
                .Aggregate(aggregate, (acc, contract) =>
                {
                    acc[0] += contract.PrimaryResearchAward * contract.Legs.Count; // ignore reward reduction for legs not yet finished
                    acc[1] += contract.SecondaryResearchAward * contract.Legs.Count; // ignore reward reduction for legs not yet finished
                    return acc;
                });

            PrimaryPointsPotentialMax = aggregate[0];
            SecondaryPointsPotentialMax = aggregate[1];
            TertiaryPointsPotentialMax = aggregate[2];
        }

        /// <summary>
        /// Checks a half-open window [start, start + period), so a time equal to the next cycle's
        /// start falls outside; null is never in the cycle. For example, current ordinal 5 starting
        /// at 100h with a 10h period gives cycle 3 the window 80h to 90h.
        /// </summary>
        public bool InCycle(TimeSpan? time)
        {
            if (time == null)
            {
                return false;
            }
            TimeSpan cycleStart = Ctx.Deps.GameControllers.TimeController.CurrentCycleStart + Ctx.Deps.GameControllers.TimeController.CyclePeriod.Multiply(Cycle - Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal);
            TimeSpan cycleEnd = cycleStart + Ctx.Deps.GameControllers.TimeController.CyclePeriod;
            return cycleStart <= time && time < cycleEnd;
        }

        /// <summary>
        /// Replaces a null set with an empty one; the Increase methods add to the field without a
        /// null check.
        /// </summary>
        public void FixAffectingTrains()
        {
            affectingTrains ??= new HashSet<Train.Train.SavedTrainReference>();
        }

        /// <summary>
        /// Copies every tally and gives the copy its own set, so later adds to one balance's trains
        /// do not show in the other.
        /// </summary>
        public CycleBalance Clone()
        {
            return new CycleBalance(Cycle, Rewards, Penalties, Building, Bulldozing, Upkeep)
            {
                PrimaryPoints = PrimaryPoints,
                SecondaryPoints = SecondaryPoints,
                TertiaryPoints = TertiaryPoints,
                PrimaryPointsMissed = PrimaryPointsMissed,
                SecondaryPointsMissed = SecondaryPointsMissed,
                TertiaryPointsMissed = TertiaryPointsMissed,
                PrimaryPointsPotentialMax = PrimaryPointsPotentialMax,
                SecondaryPointsPotentialMax = SecondaryPointsPotentialMax,
                TertiaryPointsPotentialMax = TertiaryPointsPotentialMax,
                affectingTrains = affectingTrains.ToHashSet()
            };
        }
    }
}

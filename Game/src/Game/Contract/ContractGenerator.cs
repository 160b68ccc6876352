/*
 * Builds randomized rail contracts for a station in two families: green contracts (intercity or
 * commuter) and red contracts (freight, regional or urban). Each public entry point weights the
 * contract kinds by research progress and masks them with the station's own train-type weights. It
 * then draws one kind by roulette wheel and hands off to a builder for that kind. A builder picks
 * stations, creates a Contract with one or two legs, gets a contract number and a route from the
 * injected controller, and prices the legs from the route distance. Any step that finds no
 * station, number or route returns null, and GenerateWithRetries wraps the steps at several
 * levels, so a null result or a wheel failure starts a fresh random attempt.
 */
using Game.Railroad;
using UnityEngine;
using Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Newtonsoft.Json.Linq;

namespace Game.Contract
{
    /// <summary>
    /// Holds no state except maxKnownDistance. All other inputs come from the injected controller
    /// and the Ctx.Deps services (research, station, topology and node repositories, time
    /// controller). These are read on every call, so each generated contract follows the network
    /// and research state at the moment it is built.
    /// </summary>
    public class ContractGenerator
    {
        /// <summary>
        /// Supplies contract numbers and leg routing. Every builder calls both, and a null from
        /// either one rejects the current attempt.
        /// </summary>
        private readonly IContractController contractController; //injection
        /// <summary>
        /// Factor applied to the distance part of freight, intercity and regional pay; at 1 it
        /// leaves those amounts unchanged. Commuter pay does not use it.
        /// </summary>
        private const float DistancePaymentMultiplier = 1f;
        /// <summary>
        /// Weight slot of coal contracts; TrainType has no coal value, so the slot is named here. Its
        /// weight is never set (there is no additional coal mine), so it is never drawn.
        /// </summary>
        private const int CoalTypeIndex = 2;
        /// <summary>
        /// Weight slot of green commuter contracts: the sixth slot, which FilterByStation reads from
        /// the station's COMMUTER weight (TrainType.COMMUTER itself is a lower value).
        /// </summary>
        private const int CommuterTypeIndex = 5;
        /// <summary>
        /// Longest leg distance seen so far among generated green contracts. It starts at 20, only
        /// grows, and sets the range from which RandomGreenContract draws its distance limit.
        /// </summary>
        private float maxKnownDistance = 20f;

        public ContractGenerator(IContractController contractController)
        {
            this.contractController = contractController;
        }
        
        /// <summary>
        /// Returns a single-leg green contract whose leg is no longer than a randomly drawn limit,
        /// or null when ten attempts yield none. Each attempt retries internally as well, so one
        /// call can run many builder passes.
        /// </summary>
        public Contract RandomGreenContract(Station owningStation)
        {            
            // The limit is drawn once, so every retry below is judged against the same value. With
            // maxKnownDistance at 20 the bounds are RoundToInt(6.67) = 7 and 40; once a 30-long
            // contract has been seen they become 10 and 60.
            int maxDistance = Utils.RandomUtils.Random.Next(Mathf.RoundToInt(maxKnownDistance / 3), Mathf.RoundToInt(maxKnownDistance * 2));

            return GenerateWithRetries(() =>
            {
                Contract contract = TryRandomGreen(owningStation);
                if (contract == null)
                {
                    return null;
                }
                // The known maximum is raised even for contracts that are then rejected as too
                // long, which widens the range for later calls.
                float contractDistance =  contract.Legs.Max(leg => leg.RoutingResult.Distance);
                maxKnownDistance = Mathf.Max(maxKnownDistance, contractDistance);
                                
                // The green builders add exactly one leg, so Single holds here; a contract with
                // more legs would make it throw.
                ContractLeg single = contract.Legs.Single();
                if (single.RoutingResult.Distance <= maxDistance)
                {
                    return contract;
                }
                return null;
            });
        }

        /// <summary>
        /// Draws the green kind once per call and then retries only the builder for that kind.
        /// Commuter contracts carry weight 4, and intercity contracts weight 2 once intercity
        /// research is done. A station that accepts both therefore gets commuter with odds 4/6 and
        /// intercity with odds 2/6.
        /// </summary>
        private Contract TryRandomGreen(Station owningStation)
        {
            
            bool additionalCoalMine = false;
            bool hasInterCityContracts = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.IntercityContracts);
            // Six slots in the order FilterByStation expects; the sixth is the commuter slot and
            // starts at 4.
            double[] weights = {0, 0, 0, 0, 0, 4};

            if (hasInterCityContracts)
            {
                weights[(int)TrainType.IC] = 2;
            }
            if (additionalCoalMine)
            {
                weights[CoalTypeIndex] = 2;
            }
            if (hasInterCityContracts && additionalCoalMine)
            {
                weights[CoalTypeIndex] = 1;
                weights[(int) TrainType.IC] = 1;
            }
            // Kinds with no positive weight at the owning station drop to zero here. For example,
            // a station without a commuter weight can only draw intercity.
            weights = FilterByStation(weights, owningStation); 
            // A WheelFailedException from this draw is not caught in this method. It reaches the
            // retry loop in RandomGreenContract, which counts it as a failed attempt.
            int type = RandomUtils.RouletteWheel(weights);

            // type is fixed before this loop, so all ten attempts build the same kind.
            return GenerateWithRetries(() =>
            {
                
                switch (type)
                {
                    case CoalTypeIndex:
                        throw new InvalidOperationException($"Type #{type} not supported");
                    case (int) TrainType.IC:
                        return RandomICContract(owningStation);
                    case CommuterTypeIndex:
                        return RandomCommuterContract(owningStation);
                    default:
                        throw new InvalidOperationException($"Type #{type} not supported");
                }       
            });
        }
        
        /// <summary>
        /// Returns a red contract, or null after ten failed attempts. intermissionStations is
        /// passed unchanged to the regional builder as the set of stations where a regional train
        /// may turn.
        /// </summary>
        public Contract RandomRedContract(Station owningStation, HashSet<Station> intermissionStations)
        {
            return GenerateWithRetries(() =>
            {
                return TryRandomRed(owningStation, intermissionStations);  
            });
        }

        /// <summary>
        /// Weights are freight 2, urban 1 and regional 3, each only after its research. Urban also
        /// needs a coach yard at the owning station. With all three available and allowed by the
        /// station, regional is drawn with odds 3/6, freight 2/6 and urban 1/6.
        /// </summary>
        private Contract TryRandomRed(Station owningStation, ISet<Station> intermissionStations)
        {
            bool hasOneTimeAvailable = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr);
            bool hasUrbanAvailable = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.UrbanContracts);
            bool hasRegionalAvailable = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegionalContracts);

            // All six slots start at zero, so kinds without research are never drawn.
            double[] weights = new double[6];
            if (hasOneTimeAvailable)
            {
                weights[(int) TrainType.FREIGHT] = 2;
            }
 
            // Urban contracts start and end at the owning station's coach yard, so a station
            // without one never offers them.
            if (hasUrbanAvailable && owningStation.CoachYard != null)
            {
                weights[(int) TrainType.URBAN] = 1;   
            } 
            
            if (hasRegionalAvailable)
            {
                weights[(int) TrainType.REG] = 3;   
            }
 

              weights = FilterByStation(weights, owningStation);
               
            
            // As with green contracts, a wheel failure here escapes to the outer retry in
            // RandomRedContract.
            int type = RandomUtils.RouletteWheel(weights);
            return GenerateWithRetries((() =>
            {
                switch (type)
                {
                    case (int) TrainType.FREIGHT: return RandomFreightContract(owningStation);
                    case (int) TrainType.REG: return RandomRegContract(owningStation, intermissionStations);
                    case (int) TrainType.URBAN: return RandomUrbanContract(owningStation);
                    default: throw new InvalidOperationException("Only Reg and Urban supported");
                }
            }));
        }

        /// <summary>
        /// Masks the requested weights by station. A slot keeps its value when the station's weight
        /// for that slot's train type is above zero, and becomes zero otherwise. The station's
        /// weight only decides whether a kind is allowed; it does not change how likely the kind
        /// is.
        /// </summary>
        private static double[] FilterByStation(double[] weights, Station owningStation)
        {
            // The slot order is fixed: freight, two intercity slots, regional, two commuter slots.
            // A train type missing from the station's Weights counts as zero.
            var stationWeights = new[] { TrainType.FREIGHT, TrainType.IC, TrainType.IC, TrainType.REG, TrainType.COMMUTER, TrainType.COMMUTER }
                .Select(trainType => owningStation.Weights.ContainsKey(trainType) ? owningStation.Weights[trainType] : 0);
            // Example: with 2 in an intercity slot and 4 in the sixth slot, a station with
            // intercity weight 3 and no commuter entry keeps the 2 and zeroes the 4. Zip stops at
            // the shorter sequence; both have six entries here.
            IEnumerable<double> emphasizedWeights = weights.Zip(stationWeights, (weightOfType, weightFromStation) => weightFromStation > 0 ? weightOfType : 0);

            return emphasizedWeights.ToArray();
        }

        /// <summary>
        /// Builds a one-off freight contract, routed border to border 70% of the time and border to
        /// station 30%. The owning station takes one role (origin, destination or mandatory stop),
        /// and the other stations are drawn by freight weight. Returns null when any station, the
        /// contract number or the route is missing, so the caller's retry can try again.
        /// </summary>
        private Contract RandomFreightContract(Station owningStation)
        {
            // The wheel index is cast straight to TrainRouting, so index 0 is BORDER2BORDER and
            // index 1 is BORDER2STATION. Reordering the enum would change which routings freight
            // uses.
            TrainRouting trainRouting = (TrainRouting) RandomUtils.RouletteWheel(new double[] { 0.7, 0.3 }); 
            ReuseMode reuseMode = trainRouting switch
            {
                TrainRouting.BORDER2BORDER => ReuseMode.ARRIVE_EXIT,
                TrainRouting.BORDER2STATION => ReuseMode.ARRIVE_DISAPPEAR, // Other options would work, too
                _ => throw new NotImplementedException($"Unknown routing: {trainRouting}")
            };

            // A border-to-border contract always gets a mandatory-stop attempt; a
            // border-to-station contract gets one with 50% chance.
            bool stationIsOriginOrDestination = trainRouting == TrainRouting.BORDER2BORDER || RandomUtils.Random.NextDouble() < 0.5;
            
            // The flag also serves as the mandatory-stop argument here. On a border-to-border run
            // a non-border owner becomes the stop and a border owner an end. On border to station
            // a border owner is the origin, and a non-border owner is the destination or, when the
            // flag is set, possibly the stop.
            var owningStationPosition = OwningStationPosition(owningStation, trainRouting, stationIsOriginOrDestination);
            // Both routings drawn here start at a border, so a random origin is always a border
            // station.
            var originStation = owningStationPosition == StationPosition.Origin ? owningStation : RandomStation(trainRouting == TrainRouting.BORDER2BORDER || trainRouting == TrainRouting.BORDER2STATION, TrainType.FREIGHT);
            var isFirstStopStationIssue = trainRouting == TrainRouting.STATION2BORDER || trainRouting == TrainRouting.STATION2STATION;
            if (originStation == null)
            {
                return null;
            }
            // isFirstStopStationIssue is false for both routings drawn here, so the second
            // argument is always true.
            ContractedStationVisit origin = new ContractedStationVisit(originStation, !isFirstStopStationIssue,  false);
            
            var destinationStation = owningStationPosition == StationPosition.Destination ? owningStation : RandomStation(trainRouting == TrainRouting.BORDER2BORDER || trainRouting == TrainRouting.STATION2BORDER,TrainType.FREIGHT);
            var isLastStopStationIssue = trainRouting == TrainRouting.BORDER2STATION || trainRouting == TrainRouting.STATION2STATION;
            if (destinationStation == null)
            {
                return null;
            }

            // A destination that is a regular station takes a random stop duration from
            // RandomFreightStopDuration; a border destination uses the flag overload instead.
            ContractedStationVisit destination = isLastStopStationIssue?
                new ContractedStationVisit(destinationStation, RandomFreightStopDuration(),  true):
                new ContractedStationVisit(destinationStation, true,  false);
            ContractedStationVisit mandatoryStop = null;
            // A stop is also sought when origin and destination happen to be the same border
            // station, so that such a contract still has somewhere to go.
            if (stationIsOriginOrDestination || originStation.Equals(destinationStation))
            {
                mandatoryStop = GenerateWithRetries(() =>
                {
              
                    // Random stops are drawn among non-border stations by freight weight. Any of
                    // the up to ten tries that lands on the origin or destination is discarded.
                    var mandatoryStopStation = owningStationPosition == StationPosition.MandatoryStop ? owningStation : RandomStation(false,TrainType.FREIGHT);
                    //because we set owningStation also as origin or destination, avoid setting the same station twice
                    
                    if (mandatoryStopStation == null || object.Equals(mandatoryStopStation, originStation) || object.Equals(mandatoryStopStation, destinationStation))
                    {
                        return null;
                    }
                    

                    return new ContractedStationVisit(mandatoryStopStation, RandomFreightStopDuration(),false);

                });   
                // Without a stop, a contract from a station back to itself is rejected. A missing
                // stop on any other contract is allowed, and that contract goes ahead without one.
                if (mandatoryStop == null && originStation.Equals(destinationStation))
                {
                    return null;
                }
            }

            // The number is requested only after all stations are settled, so attempts rejected
            // earlier never request one.
            var contractNumber = contractController.GenerateContractNumber();
            if (contractNumber == null)
            {
                return null;
            }
            // Freight, like every kind here, takes the current cycle period from the time
            // controller.
            Contract contract = new (null, owningStation, TrainType.FREIGHT, contractNumber.Value.ToString(), false,
                Ctx.Deps.GameControllers.TimeController.CyclePeriod, 1, 1, 20);
      
            ContractLeg contractLeg = new (null, contractNumber.Value.ToString(), contract, reuseMode, origin, mandatoryStop, destination, TimeSpan.Zero);
            contract.Legs.Add(contractLeg);
            // Routing runs only once the leg is complete, stop included. A null route rejects the
            // whole attempt.
            contractLeg.RoutingResult = contractController.DetermineRouting(contractLeg);
            if (contractLeg.RoutingResult == null)
            {
                return null;
            }

            // Pay by speed centres on 2000 per distance unit with a spread of 1000, so a 12-long
            // route centres on 24000. Freight sets no delay or platform penalty and gives one
            // secondary research point.
            contractLeg.PaymentPerTrainBySpeed = RandomUtils.GaussianRounded(
                (int)(2000 * contractLeg.RoutingResult.Distance * DistancePaymentMultiplier), 1000);
            contract.DelayPenalization = 0;
            contract.WrongPlatformPenalization = 0;
            contract.PrimaryResearchAward = 0;
            contract.SecondaryResearchAward = 1;

            return contract;
        }

        /// <summary>
        /// Returns a stop length in whole minutes from Next(15, 45). It is used for freight
        /// destinations that are regular stations and for freight mandatory stops.
        /// </summary>
        private TimeSpan RandomFreightStopDuration()
        {
            return TimeSpan.FromMinutes(Utils.RandomUtils.Random.Next(15, 45));
        }

        /// <summary>
        /// Without coach-yard stabling research, only border to border is possible. Otherwise the
        /// wheel index is cast to TrainRouting, so the weights array must list routings in enum
        /// order: border to border, border to station, station to border, station to station.
        /// </summary>
        private TrainRouting GenerateTrainRouting(double[] weights)
        {            
            if (!Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegCoachYardStabling))
            {
                return TrainRouting.BORDER2BORDER;
            }
            return (TrainRouting) RandomUtils.RouletteWheel(weights);
        }
        
        /**
         * IC border2border or border2station or station2border.
         */
        private Contract RandomICContract(Station owningStation)
        {
            // Builds an intercity contract. routing is fixed to border to border, so each attempt
            // picks two different border stations by intercity weight and optionally a non-border
            // mandatory stop. The owning station takes the role OwningStationPosition assigns, and
            // pay, penalties and research points are set after routing succeeds.
            ReuseMode reuseMode;
            ContractedStationVisit origin, destination, mandatoryStop = null;

            TrainRouting routing = TrainRouting.BORDER2BORDER;

            int primaryResearchReward = 1;
            int secondaryResearchReward = 0;
            int paymentMultiplier = 1;

            return GenerateWithRetries(() =>
            {
                // The role is drawn anew on each attempt, so a border owner may be the origin in
                // one attempt and the destination in the next.
                var owningStationPosition = OwningStationPosition(owningStation, routing, routing == TrainRouting.BORDER2BORDER);
                switch (routing)
                {
                    case TrainRouting.BORDER2BORDER:
                        reuseMode = ReuseMode.ARRIVE_EXIT;
                        
                        var originStation = owningStationPosition == StationPosition.Origin ? owningStation : RandomStation(true, TrainType.IC);
                        var destinationStation =  owningStationPosition == StationPosition.Destination ? owningStation : RandomStation(true, TrainType.IC);
                        
                        if (originStation == null)
                        {
                            return null;
                        }

                        // Equal endpoints are rejected, so a border-to-border intercity run always
                        // joins two different borders.
                        if (object.Equals(originStation, destinationStation))
                        {
                            return null;
                        }

                        if (destinationStation == null)
                        {
                            return null;
                        }

                        origin = new ContractedStationVisit(originStation, true, false);
                        destination = new ContractedStationVisit(destinationStation, true, false);
                        Station mandatoryStopStation;

                        if (owningStationPosition == StationPosition.MandatoryStop)
                        {
                            mandatoryStopStation = owningStation;
                        }
                        else
                        {
                            // Index 0 carries weight 6. So with 60% chance the stop is drawn from
                            // all stations by intercity weight, and with 40% chance it is the
                            // station with the highest intercity weight on the direct route
                            // between origin and destination.
                            var includeNeighbour = RandomUtils.RouletteWheel(new double[] { 6, 4 }) == 0;
                           
                            // The route is requested without a stop, so it reflects the path the
                            // train would take anyway.
                            IEnumerable<Station> candidateStops = includeNeighbour? new List<Station>(Ctx.Deps.StationRepository.GetStations()):Ctx.Deps.TopologyRepository.DetermineRouting(originStation, null, destinationStation).Route;
                            // Diagnostic only: it logs the first station lacking an intercity
                            // weight and does not change the result.
                            if (Ctx.Deps.StationRepository.GetStations().Any(station => !station.Weights.ContainsKey(TrainType.IC)))
                            {
                                var wrong = Ctx.Deps.StationRepository.GetStations().First(station =>!station.Weights.ContainsKey(TrainType.IC));
                                Debug.Log("Station without ic weigth" + wrong.Name);
                            }

                            // In 15% of attempts, inactive stations also stay candidates.
                            bool includingInactive = Utils.RandomUtils.Random.NextDouble() < 0.15; 
                            candidateStops = 
                                candidateStops.Where(station => !object.Equals(station, originStation) && !object.Equals(station, destinationStation) && (includingInactive || station.Active));
                            // Border stations and stations without an intercity entry are removed,
                            // so the Weights lookups in the route branch always find their key.
                            candidateStops = candidateStops.Where(station => !station.BorderStation && station.Weights.ContainsKey(TrainType.IC));
                             if(includeNeighbour)
                             {
                                 // RandomStation applies its own activity filter on top of these
                                 // candidates. An inactive station let through above can still
                                 // drop out here unless it neighbours an active one.
                                 mandatoryStopStation = RandomStation(TrainType.IC, station => candidateStops.Contains(station));
                             }
                             else
                             {
                                 // Stations with zero intercity weight are skipped. When none
                                 // remain, the stop stays unset and the contract runs without one.
                                 mandatoryStopStation = candidateStops.OrderByDescending(station => station.Weights[TrainType.IC]).FirstOrDefault(station=>station.Weights[TrainType.IC] > 0);
                             }
                        
                        }

                        if (mandatoryStopStation != null)
                        {                
                            mandatoryStop = new ContractedStationVisit(mandatoryStopStation, false, false);                   
                        }

                        break;
                    case TrainRouting.BORDER2STATION:
                        reuseMode = ReuseMode.ARRIVE_KEEP;
                        Station originBorderStation = owningStationPosition == StationPosition.Origin ? owningStation : RandomStation(true, TrainType.IC);
                        if (originBorderStation == null)
                        {
                            return null;
                        }

                        origin = new ContractedStationVisit(originBorderStation, false, false);

                        var destinationRegularStation =
                            owningStationPosition == StationPosition.Destination ? owningStation : RandomStation(false, TrainType.IC);
                        if (destinationRegularStation == null)
                        {
                            return null;
                        }
                        destination = new ContractedStationVisit(destinationRegularStation, false, true);
                        paymentMultiplier = 2;
                        break;
                    case TrainRouting.STATION2BORDER:
                        reuseMode = ReuseMode.REUSE_EXIT;
                        Station regularOriginStation = owningStationPosition == StationPosition.Origin ? owningStation : RandomStationWithIncomeImbalance(TrainType.IC);
                        if (regularOriginStation == null)
                        {
                            return null;
                        }

                        origin = new ContractedStationVisit(regularOriginStation, false, false);
                        var borderStation = owningStationPosition != StationPosition.Destination ? RandomStation(TrainType.IC,station => station.BorderStation && station.Active) : owningStation;
                        if (borderStation == null)
                        {
                            return null;
                        }

                        destination = new ContractedStationVisit(borderStation, false, false);
                        paymentMultiplier = 2;
                        secondaryResearchReward++;
                        break;
                    default:
                        throw new NotImplementedException("Commuter contract for routing " + routing.ToString());

                }

                // The number is requested after the stations are chosen, so rejected station draws
                // never take one.
                var contractNumber = contractController.GenerateContractNumber();
                            if (contractNumber == null)
                            {
                                return null;
                            }

                            int maxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType.IC);

                            Contract commuterContract = new (null, owningStation, TrainType.IC, contractNumber.Value.ToString(),
                                false, Ctx.Deps.GameControllers.TimeController.CyclePeriod, 5, null,maxSpeed);
                  
                            ContractLeg contractLeg = new (null, contractNumber.Value.ToString(), commuterContract, reuseMode, origin,
                                mandatoryStop, destination, TimeSpan.Zero);
                            commuterContract.Legs.Add(contractLeg);
                            contractLeg.RoutingResult = contractController.DetermineRouting(contractLeg);
                            if (contractLeg.RoutingResult == null)
                            {
                                return null;
                            }

                            // Pay by speed centres on 2600 per distance unit times
                            // paymentMultiplier, with a spread of 1000. For border to border the
                            // multiplier is 1, so a 10-long route centres on 26000.
                            contractLeg.PaymentPerTrainBySpeed = RandomUtils.GaussianRounded(
                                (int) (2600 * contractLeg.RoutingResult.Distance * DistancePaymentMultiplier * paymentMultiplier),
                                1000);
                            
                            commuterContract.PrimaryResearchAward = primaryResearchReward;
                            commuterContract.SecondaryResearchAward = secondaryResearchReward;
                            // Intercity penalties centre on 1000 for a delay and 500 for a wrong
                            // platform, each with a spread of 100.
                            commuterContract.DelayPenalization = RandomUtils.GaussianRounded(1000, 100);
                            commuterContract.WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                            return commuterContract;
            });

                    

        }

        /// <summary>
        /// Builds a commuter contract with routing fixed to border to border and a required
        /// non-border mandatory stop. The owner's role is chosen once, before the retries, so every
        /// attempt keeps it.
        /// </summary>
        private Contract RandomCommuterContract(Station owningStation)
        {
            ReuseMode reuseMode;
            ContractedStationVisit origin, destination, mandatoryStop = null;

            TrainRouting routing = TrainRouting.BORDER2BORDER;
                      // A border owner gets origin or destination; a non-border owner gets the
                      // mandatory stop.
                      var owningStationPosition = OwningStationPosition(owningStation, routing, routing == TrainRouting.BORDER2BORDER);

            int primaryResearchReward = 1;
            int secondaryResearchReward = 0;
            int paymentMultiplier = 1;

            return GenerateWithRetries(() =>
            {
                switch (routing)
                {
                    case TrainRouting.BORDER2BORDER:

                        reuseMode = ReuseMode.ARRIVE_EXIT;
                        // In 70% of attempts the train leaves from and returns to one border
                        // station. A border owner in either role is then used for both ends.
                        if (RandomUtils.Random.NextDouble() < 0.7)
                        {
                            Station station = owningStationPosition switch
                            {
                                StationPosition.Origin => owningStation,
                                StationPosition.Destination => owningStation,
                                _ => RandomStation(true, TrainType.COMMUTER)
                            };
                            // The station can be null when no border station qualifies, and the
                            // attempt is then rejected before the visit is built.
                            if (station == null)
                            {
                                return null;
                            }
                            origin = new ContractedStationVisit(station, false, false);
                            destination = new ContractedStationVisit(station, false, false);
                        }
                        else
                        {
                            // Otherwise origin and destination are drawn separately, and nothing
                            // here stops both draws from landing on the same station.
                            var originStation = owningStationPosition == StationPosition.Origin ? owningStation : RandomStation(true, TrainType.COMMUTER);
                            var destinationStation = owningStationPosition == StationPosition.Destination ? owningStation : RandomStation(true, TrainType.COMMUTER);
                            if (originStation == null || destinationStation == null)
                            {
                                return null;
                            }
                            origin = new ContractedStationVisit(originStation, false, false);
                            destination = new ContractedStationVisit(destinationStation, false, false);
                        }

                        // Unlike an intercity contract, a commuter contract without a stop is
                        // rejected.
                        var mandatoryStopStation = owningStationPosition == StationPosition.MandatoryStop ? owningStation : RandomStation(false, TrainType.COMMUTER);
                        if (mandatoryStopStation == null)
                        {
                            return null;
                        }

                        mandatoryStop = new ContractedStationVisit(mandatoryStopStation, false, false);

                        break;
                    case TrainRouting.BORDER2STATION:
                         reuseMode = ReuseMode.ARRIVE_KEEP;
                        Station originBorderStation = owningStationPosition == StationPosition.Origin ? owningStation : RandomStation(true, TrainType.COMMUTER);
                        if (originBorderStation == null)
                        {
                            return null;
                        }

                        origin = new ContractedStationVisit(originBorderStation, false, false);
                        var destinationRegularStation = owningStationPosition == StationPosition.Destination ? owningStation : RandomStation(false, TrainType.COMMUTER);
                        if (destinationRegularStation == null)
                        {
                            return null;
                        }

                        destination = new ContractedStationVisit(destinationRegularStation, false, true);
                        paymentMultiplier = 2;
                        break;
                    case TrainRouting.STATION2BORDER:
                        reuseMode = ReuseMode.REUSE_EXIT;
                        Station originRegularStation = owningStationPosition == StationPosition.Origin ? owningStation : RandomStationWithIncomeImbalance(TrainType.COMMUTER);
                        if (originRegularStation == null)
                        {
                            return null;
                        }

                        origin = new ContractedStationVisit(originRegularStation, false, false);

                        var borderStation = owningStationPosition != StationPosition.Destination ? RandomStation(TrainType.COMMUTER, station => station.BorderStation && station.Active) : owningStation;
                        if (borderStation == null)
                        {
                            return null;
                        }

                        destination = new ContractedStationVisit(borderStation, false, false);
                        secondaryResearchReward++;
                        paymentMultiplier = 2;
                        break;
                    default:
                        throw new NotImplementedException("Commuter contract for routing " + routing.ToString());
                }

                int maxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType.COMMUTER);

                var contractNumber = contractController.GenerateContractNumber();
                if (contractNumber == null)
                {
                    return null;
                }

                Contract commuter = new (null, owningStation, TrainType.COMMUTER, contractNumber.Value.ToString(),
                    true, Ctx.Deps.GameControllers.TimeController.CyclePeriod, 5, null,maxSpeed);
                ContractLeg contractLeg = new (null, contractNumber.Value.ToString(), commuter, reuseMode, origin, mandatoryStop, destination,
                    TimeSpan.Zero);
                commuter.Legs.Add(contractLeg);
                contractLeg.RoutingResult = contractController.DetermineRouting(contractLeg);

                if (contractLeg.RoutingResult == null)
                {
                    return null;
                }

                // Pay centres on 1000 per distance unit times paymentMultiplier, rounded to an
                // integer, with a spread of 1000. An 8.4-long route with multiplier 1 centres on
                // 8400.
                contractLeg.PaymentPerTrainBySpeed = RandomUtils.GaussianRounded(
                    Mathf.RoundToInt(1000 * contractLeg.RoutingResult.Distance * paymentMultiplier), 1000);
                commuter.DelayPenalization = RandomUtils.GaussianRounded(500, 100);
                commuter.WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                
                commuter.PrimaryResearchAward = primaryResearchReward;
                commuter.SecondaryResearchAward = secondaryResearchReward;
   
                return commuter;
            });

                   
        }

        /**
         * Regional: border2border through an intermission station, where the train turns. The first
         * leg arrives there and keeps the train, the second reuses it after the intermission and
         * exits. With coach yard stabling researched, a train may also run from a border into a
         * station with a coach yard (border2station) or leave a station with a stabled train
         * (station2border), each as a single leg.
         */
        private Contract RandomRegContract(Station owningStation, ISet<Station> intermissionStations)
        {
            // Border to border has weight 4 and the two coach-yard routings weight 1 each, so with
            // stabling researched they come up 4/6, 1/6 and 1/6. Station to station has weight 0
            // and is never drawn.
            TrainRouting routing = GenerateTrainRouting(new double[] { 4, 1, 1, 0 });

            return GenerateWithRetries(() =>
            {
                // A number is requested at the start of every attempt, before any station is
                // drawn.
                var contractNumber = contractController.GenerateContractNumber();
                if (contractNumber == null)
                {
                    return null;
                }

                Contract regional = new (null, owningStation, TrainType.REG, contractNumber.Value.ToString(),
                    false, Ctx.Deps.GameControllers.TimeController.CyclePeriod, 5, null, TrainTypeConfig.DefaultMaxSpeed(TrainType.REG));

                switch (routing)
                {
                    case TrainRouting.BORDER2BORDER:
                    {
                        // A border owner starts the contract; any other owner is the turning
                        // station when it may be one, otherwise a stop on the way there.
                        var originStation = owningStation.BorderStation ? owningStation : RandomStation(true, TrainType.REG);
                        // The turning station must be a non-border station in
                        // intermissionStations. The owner fills that role only when it qualifies.
                        var turnStation = !owningStation.BorderStation && intermissionStations.Contains(owningStation)
                            ? owningStation
                            : RandomStation(TrainType.REG, station => !station.BorderStation && intermissionStations.Contains(station));
                        var destinationStation = RandomStation(true, TrainType.REG);
                        if (originStation == null || turnStation == null || destinationStation == null)
                        {
                            return null;
                        }

                        // The owner becomes a stop on the arrival leg only when it is a non-border
                        // station other than the turning station, for example one not in
                        // intermissionStations.
                        ContractedStationVisit mandatoryStop = !owningStation.BorderStation && !Equals(owningStation, turnStation)
                            ? new ContractedStationVisit(owningStation, false, false)
                            : null;
                        // Intermission of 10 to 30 minutes at the turning station.
                        TimeSpan intermission = TimeSpan.FromMinutes(RandomUtils.Random.Next(10, 31));

                        // Both legs share the contract number, with the suffixes /I and /II. The
                        // intermission is set on the arrival leg only, so only that leg's fixed
                        // part reflects the turning time.
                        ContractLeg arrival = new (null, $"{contractNumber.Value}/I", regional, ReuseMode.ARRIVE_KEEP,
                            new ContractedStationVisit(originStation, false, false), mandatoryStop,
                            new ContractedStationVisit(turnStation, false, true), intermission);
                        ContractLeg departure = new (null, $"{contractNumber.Value}/II", regional, ReuseMode.REUSE_EXIT,
                            new ContractedStationVisit(turnStation, false, false), null,
                            new ContractedStationVisit(destinationStation, false, false), TimeSpan.Zero);
                        // Each leg is routed and priced before it is added. If the departure fails
                        // after the arrival was added, the attempt returns null and that contract
                        // object is dropped.
                        if (!AddRegionalLeg(regional, arrival) || !AddRegionalLeg(regional, departure))
                        {
                            return null;
                        }
                        break;
                    }
                    case TrainRouting.BORDER2STATION:
                    {
                        // A border owner is the origin; otherwise a random border station is
                        // drawn.
                        var originStation = owningStation.BorderStation ? owningStation : RandomStation(true, TrainType.REG);
                        // A non-border owner with a coach yard is the destination; otherwise a
                        // non-border station with a coach yard is drawn.
                        var destinationStation = !owningStation.BorderStation && owningStation.CoachYard != null
                            ? owningStation
                            : RandomStation(TrainType.REG, station => !station.BorderStation && station.CoachYard != null);
                        if (originStation == null || destinationStation == null)
                        {
                            return null;
                        }

                        ContractLeg leg = new (null, contractNumber.Value.ToString(), regional, ReuseMode.ARRIVE_KEEP,
                            new ContractedStationVisit(originStation, false, false), null,
                            new ContractedStationVisit(destinationStation, false, true), TimeSpan.Zero);
                        if (!AddRegionalLeg(regional, leg))
                        {
                            return null;
                        }
                        break;
                    }
                    case TrainRouting.STATION2BORDER:
                    {
                        // The origin always comes from stations with a stabled regional train,
                        // whatever the owner. A border owner becomes the destination.
                        var originStation = RandomStationWithFreeTrain(TrainType.REG);
                        var destinationStation = owningStation.BorderStation ? owningStation : RandomStation(true, TrainType.REG);
                        if (originStation == null || destinationStation == null)
                        {
                            return null;
                        }

                        ContractLeg leg = new (null, contractNumber.Value.ToString(), regional, ReuseMode.REUSE_EXIT,
                            new ContractedStationVisit(originStation, false, false), null,
                            new ContractedStationVisit(destinationStation, false, false), TimeSpan.Zero);
                        if (!AddRegionalLeg(regional, leg))
                        {
                            return null;
                        }
                        break;
                    }
                    default:
                        throw new NotImplementedException("Regional contract for routing " + routing.ToString());
                }

                // Regional penalties and research points are set only after all legs are in place.
                regional.DelayPenalization = RandomUtils.GaussianRounded(1000, 100);
                regional.WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                regional.PrimaryResearchAward = 0;
                regional.SecondaryResearchAward = 1;
                return regional;
            });
        }

        /// <summary>
        /// Routes the leg and prices it: a fixed part of 100 per intermission minute rounded up to
        /// 500, and 850 per distance unit by speed. False when no route exists.
        /// </summary>
        private bool AddRegionalLeg(Contract regional, ContractLeg leg)
        {
            // The leg is routed on its own. A null route returns false and leaves the contract
            // untouched.
            leg.RoutingResult = contractController.DetermineRouting(leg);
            if (leg.RoutingResult == null)
            {
                return false;
            }

            // Example: a 10-minute intermission gives 1000 before the rounding.
            leg.PaymentPerTrainFixed = MathUtils.Ceiling(leg.Intermission.TotalMinutes * 100.0, 500);
            leg.PaymentPerTrainBySpeed = RandomUtils.GaussianRounded(
                (int)(850 * leg.RoutingResult.Distance * DistancePaymentMultiplier), 500);
            // Legs are added only after routing succeeds, so the contract never holds an unrouted
            // leg.
            regional.Legs.Add(leg);
            return true;
        }

        /// <summary>
        /// Builds an urban contract that starts and ends at the owning station, which must have a
        /// coach yard and a positive urban weight. No other station is drawn.
        /// </summary>
        private Contract RandomUrbanContract(Station owningStation)
        {
                        if (owningStation.CoachYard == null)
                        {
                            return null;
                        }

                        // A station without an URBAN key is treated like a zero weight.
                        if (!owningStation.Weights.ContainsKey(TrainType.URBAN) || owningStation.Weights[TrainType.URBAN] == 0)
                        {
                            return null;
                        }
                        // Each attempt builds fresh visits for the same station, so attempts
                        // differ only in the contract number and the random amounts.
                        ReuseMode reuseMode = ReuseMode.REUSE_KEEP;
                        ContractedStationVisit origin, destination, mandatoryStop = null;

 

                        int primaryResearchReward = 0;
                        int secondaryResearchReward = 1;


                        return GenerateWithRetries(() =>
                        {
                            Station station = owningStation;
                            origin = new ContractedStationVisit(station, false, false);
                            destination = new ContractedStationVisit(station, false, true);
                             mandatoryStop = null;

                            int maxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType.URBAN);
                            var contractNumber = contractController.GenerateContractNumber();
                            if (contractNumber == null)
                            {
                                return null;
                            }

                            Contract intercity = new (null, owningStation, TrainType.URBAN, contractNumber.Value.ToString(),
                                true, Ctx.Deps.GameControllers.TimeController.CyclePeriod, 5, null,maxSpeed);
                            ContractLeg contractLeg = new (null, contractNumber.Value.ToString(), intercity, reuseMode, origin, mandatoryStop, destination,
                                TimeSpan.Zero);
                            intercity.Legs.Add(contractLeg);
                            contractLeg.RoutingResult = contractController.DetermineRouting(contractLeg);

                            // Urban pay is a per-station maximum centred on 1500 with a spread of
                            // 800, not a distance-based amount.
                            contractLeg.PaymentPerStationMaximum = RandomUtils.GaussianRounded(1500, 800);
                            intercity.DelayPenalization = RandomUtils.GaussianRounded(500, 100);
                            intercity.WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                            
                            intercity.PrimaryResearchAward = primaryResearchReward;
                            intercity.SecondaryResearchAward = secondaryResearchReward;
    
                            return intercity;
                        });
               
        }

        /// <summary>
        /// Calls the generator up to ten times and returns the first non-null result. A
        /// WheelFailedException counts as a failed attempt, while any other exception propagates.
        /// After ten failures it returns default, which is null for the reference types used here.
        /// Nested uses multiply: one green contract can take up to 10 × 10 × 10 builder passes.
        /// </summary>
        private static T GenerateWithRetries<T>(Func<T> resultGenerator)
        {
            for (var retryNumber = 0; retryNumber < 10; retryNumber++)
            {
                T contract;
                try
                {
                    contract = resultGenerator.Invoke();
                }
                catch (RandomUtils.WheelFailedException e)
                {
                    continue; //skip upon wheel failure
                }

                if (contract != null)
                {
                    return contract;                       
                }

            }
            
            return default;
        }

        /// <summary>
        /// Member order matters, because RandomFreightContract and GenerateTrainRouting cast wheel
        /// indices directly to these values.
        /// </summary>
        private enum TrainRouting
        {
            BORDER2BORDER,
            BORDER2STATION,
            STATION2BORDER,
            STATION2STATION
        }

        /// <summary>
        /// The role the owning station plays in a contract. Builders draw random stations only for
        /// the other roles.
        /// </summary>
        private enum StationPosition
        {
            Origin,
            Destination,
            MandatoryStop
        }

        /** 
         * Find a station of given type, that is active (or adjacent to an active station if including neighbors)
         */
        private Station RandomStation(bool borderStation, TrainType trainType)
        {
            // Draws only among border stations or only among non-border stations, depending on the
            // flag, weighted by the train type.
            return RandomStation(trainType, station => station.BorderStation == borderStation);
        }

        private Station RandomStationWithFreeTrain(TrainType trainType)
        {
            // A station with several coach yards holding trains appears once, since the set
            // removes duplicates.
            HashSet<Station> possible = new(StationsWithFreeTrain(trainType));

            // Set membership becomes the predicate, so the usual activity filter and weights still
            // apply. An empty set returns null without a draw.
            return possible.Count > 0 ? RandomStation(trainType, possible.Contains) : null;
        }

        /// <summary>
        /// A coach yard counts when it holds at least one stabled train of the type; the station it
        /// belongs to is returned.
        /// </summary>
        private static IEnumerable<Station> StationsWithFreeTrain(TrainType trainType)
        {
            return Ctx.Deps.NodeRepository.GetCoachYards()
                .Where(coachYard => coachYard.StabledTrains[trainType].Count > 0)
                .Select(coachYard => coachYard.Station);
        }

        /// <summary>
        /// Used as the origin draw for station-to-border routings, so such contracts start where
        /// stabled trains of the type have been piling up.
        /// </summary>
        private Station RandomStationWithIncomeImbalance(TrainType trainType)
        {
            HashSet<Station> possible = new(StationsWithIncomeImbalance(trainType));

            return possible.Count > 0 ? RandomStation(trainType, possible.Contains) : null;
        }

        private static IEnumerable<Station> StationsWithIncomeImbalance(TrainType trainType)
        {
            return Ctx.Deps.NodeRepository.GetCoachYards()
                .Where(coachYard => coachYard.Station.ContractBalances.Stabling[trainType] > 0) //is larger than 0 when more income than outflow
                .Select(coachYard => coachYard.Station);
        }

        /** 
         * Find a station of given type, that is active (or adjacent to an active station if including neighbors).
         */
        private Station RandomStation(TrainType trainType, Predicate<Station> predicate, bool? includingNeighbours = null, bool inversedWeights = false)
        {
            // Unless the caller decides, 13% of draws also admit inactive stations next to an
            // active one.
            includingNeighbours ??= RandomUtils.Random.NextDouble() < 0.13;
            
            // A station passes when it matches the predicate and is active, or when neighbours are
            // included, the topology has nodes and one of its neighbours is active.
            var candidates = Ctx.Deps.StationRepository.GetStations().Where(s => predicate(s))
                .Where(s => s.Active || ( (bool) includingNeighbours
                        && Ctx.Deps.TopologyRepository.StationsTopology.HasNodes() &&
                        Ctx.Deps.TopologyRepository.StationsTopology.Neighbours(s).Any(s1=>s1.Active)))
                        .ToList();
            if (candidates.Count == 0)
            {
                return null; //Just a fallback if e.g. no border stations exist
            }
            // Each candidate's chance follows its weight for the train type, or 0 when the type is
            // absent. With inversedWeights the reciprocal is used, so low-weight stations become
            // more likely: weights 1 and 4 give odds 1:4 normally and 4:1 when inversed.
            double[] probabilities = candidates.Select(s =>
                !s.Weights.ContainsKey(trainType) ? 0: (inversedWeights ? 1d/s.Weights[trainType] : s.Weights[trainType])).ToArray();
            
            if (probabilities.Length == 0)
            {
                return null; //Fallback if no border station for IC is found 
            }

            try
            {
                // A failed draw returns null instead of throwing, so callers handle it like an
                // empty candidate list.
                return candidates[RandomUtils.RouletteWheel(probabilities)];
            }
            catch (RandomUtils.WheelFailedException e)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Maps the routing, whether the owner is a border station, and whether the contract will
        /// have a mandatory stop to the owner's role. Border owners always sit at an end, and
        /// non-border owners can be the stop only when mandatoryStop is true. Unlisted combinations
        /// throw ArgumentException, for example border to border with a non-border owner and no
        /// stop, or station to station with a border owner.
        /// </summary>
        private static StationPosition OwningStationPosition(Station owningStation, TrainRouting routing, bool mandatoryStop)
        {
            // Drawn on every call, even when the matching case ignores it. It splits the two-way
            // choices evenly, while the three-way station-to-station case draws separately with
            // equal thirds.
            var randomChoice = RandomUtils.Random.NextDouble() < 0.5;

            return (routing, owningStation.BorderStation, mandatoryStop) switch
            {
                (TrainRouting.BORDER2BORDER, true, _) => randomChoice ? StationPosition.Origin : StationPosition.Destination, //Neither origin nor destination can be random in a border2border-contract
                (TrainRouting.BORDER2BORDER, false, true) => StationPosition.MandatoryStop, //Neither origin nor destination can be random in a border2border-contract
                (TrainRouting.BORDER2STATION, true, _) => StationPosition.Origin,
                (TrainRouting.BORDER2STATION, false, false) => StationPosition.Destination,
                (TrainRouting.BORDER2STATION, false, true) => randomChoice ? StationPosition.Destination : StationPosition.MandatoryStop,
                (TrainRouting.STATION2BORDER, true, _) => StationPosition.Destination,
                (TrainRouting.STATION2BORDER, false, false) => StationPosition.Origin,
                (TrainRouting.STATION2BORDER, false, true) => randomChoice ? StationPosition.Origin : StationPosition.MandatoryStop,
                
                (TrainRouting.STATION2STATION, false, false) => randomChoice ? StationPosition.Origin : StationPosition.Destination,
                (TrainRouting.STATION2STATION, false, true) => RandomUtils.Random.Next(3) switch
                {
                    0 => StationPosition.Origin,
                    1 => StationPosition.MandatoryStop,
                    2 => StationPosition.Destination
                },
                _ => throw new ArgumentException($"Invalid combination: {routing} × {nameof(owningStation.BorderStation)}={owningStation.BorderStation} × {nameof(mandatoryStop)}={mandatoryStop}")
            };
        }
    }
}

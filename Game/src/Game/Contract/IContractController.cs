using System;
using System.Collections;
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;
using Game.Topology;
using Game.Train;

namespace Game.Contract
{
    
    /// <summary>
    /// Creates, accepts, routes and schedules train contracts.
    /// </summary>
    public interface IContractController
    {
        /// <summary>
        /// Every contract known to the controller, whatever its status.
        /// </summary>
        List<Contract> Contracts { get; }
        IEnumerable<Contract> ActiveContracts { get; }
        IEnumerable<Contract> OfferedContracts { get; }

        /// <summary>
        /// Upper limit on generated contracts of the red kind.
        /// </summary>
        int maxGeneratedRedContracts { get; }

        /// <summary>
        /// Upper limit on generated contracts of the green kind.
        /// </summary>
        int maxGeneratedGreenContracts { get; }

        /// <summary>
        /// When true, offered contracts are accepted automatically.
        /// </summary>
        bool AutoAccept { get; set; }

        /// Whether to generate new contracts over time. Default: true, but for campaign level there is additional logic evaluating LevelSettings
        bool GenerationEnabled { get; set; }

        /// <summary>
        /// Enables generation of IC contracts; the flags below do the same for their own train
        /// types.
        /// </summary>
        bool ICEnabled { get; set; }
        bool CommuterEnabled { get; set; }
        bool UrbanEnabled { get; set; }
        bool RegionalEnabled { get; set; }
        bool FreightEnabled { get; set; }
        /// <summary>
        /// When set, generated contracts pay at least this much; null means no minimum.
        /// </summary>
        int? MinimumReward { get; set; }
        /// <summary>
        /// When set, generated contracts must visit this station.
        /// </summary>
        Station MandatoryStation { get; set; }
        /// <summary>
        /// Generated contracts that match this predicate are rejected.
        /// </summary>
        Predicate<Contract> ContractRejectionConstraint { get; set; }
        /// <summary>
        /// The generator that creates new contract offers.
        /// </summary>
        ContractGenerator ContractGenerator { get; }
        
        /// <summary>
        /// Outcome of NewCustomContract; any value other than Ok means no contract was created.
        /// </summary>
        public enum CustomContractResult
        {
            Ok,
            ContractNumberConflict,
            SameStation
        }

        /// Number to be assigned to a generated contract instead of random one, empty if no number available
        int? GenerateContractNumber();
        /// <summary>
        /// Fixes the contract's initial schedule; required for contracts created with a status
        /// other than OFFERED.
        /// </summary>
        void AcceptContractConditions(Contract contract);
        /// <summary>
        /// Rejects the contract's conditions; its schedule is not fixed.
        /// </summary>
        void DeclineContractConditions(Contract contract);

        /// <summary>
        /// Create a Contract of given properties and external train prototype.
        ///
        /// If status is OFFERED, calculates the initial schedule and predicts the arrival and departure times at each
        /// visit (expected to be performed by the award UI panel if the contract is to be awarded). Otherwise,
        /// the caller is expected to call <code>AcceptContractConditions()</code> when he wants the initial
        /// schedule to be fixed.
        ///
        /// The contract will be evaluated and included in the earnings automatically.
        /// </summary>
        Contract CreateContractFromPrototype(Train.Train prototype, TrainType trainType, Station owningStation,
            ReuseMode reuseMode, string contractNumber, bool stopsAtEveryStation, TimeSpan period, int mandatoryCount,
            int? maxCount, int paymentPerTrain, int delayPenalization, int wrongPlatformPenalization,
            int? expectedAverageSpeed,
            int primaryResearchPoints = 1, int secondaryResearchPoints = 0, ContractStatus status = ContractStatus.ACCEPTED);
        
        /// Similar to the method above, but now one instance only, the given TimeSpans as departure times,
        /// The train type MUST be GENERAL.
        CustomContractResult NewCustomContract(Station owningStation, TrainType trainType, string contractNumber,
                                               ContractedStationVisit originVisit, ContractedStationVisit destinationVisit);
        
        /// Add corresponding object. Returns true if this succeeded. Can fail e.g. if no path is available between origin and destination.
        /// IMPORTANT: Do not call this method when loading a contract from the editor or the campaign. Use CreateContractFromPrototype instead, which
        ///            gives you the opportunity to connect external prototype train.
        bool AddContract(Contract clone);

        /// Tell the given conductor to return the given contract. 
        void Reject(Contract contract);

        /// <summary>
        /// The main method for determining the shortest path between two stations. Additional considerations for
        /// platform platforms can be obtained via <code>routingResult.AdditionalCost</code> and
        /// <code>routingResult.AdditionalIntermediateStationCost</code>.
        /// </summary>
        DistanceMatrix<Station>.RoutingResult DetermineRouting(ContractLeg contractLeg);

        /// <summary>
        /// Removes all contracts, for example when a level is unloaded.
        /// </summary>
        void Clear();

        /// Removes all conductor presets. When loading scenas, old layout-oblivious presets from recently played
        /// scenas.
        void ClearPresets();

        /// Adds a contract and syncs with corresponding manager:
        ///     - RegionalContractManager for Regional/Freight
        ///     - ECS-TrainContractManager for IC/Urban
        Contract AddWithManagerCheck(Contract contract);

        /// If IC/Urban contract is added dynamically when the game is already running, it might necessary
        /// to fire a new system to initialize the external prototype train
        void EnsureECSTrainWhenNeeded(Contract contract);

        /// Accept the given contract. Pass by reference the train prototype, if the contract was awareded and the
        /// contractType is one-off (e.g. Regional).
        void AcceptContract(Contract contract);

        /// <summary>
        /// Schedules the contract's next instance, one train per leg; null for a rejected contract.
        /// </summary>
        List<Train.Train> ScheduleNextInstance(Contract contract);
        void SkipNextInstance(Contract contract);
        void AddGeneratedContract(Contract contract, Building.Office.ContractOffice office);
        void ReplanPendingInstances(Contract contract);

        IReadOnlyList<ContractWindow> Windows { get; }
        ContractWindow GetWindow(string uuid);
        void UpsertWindow(string uuid, string name, TimeSpan start, TimeSpan end);
        void DeleteWindow(string uuid);
        void CancelPendingInstancesOutsideWindow(Contract contract);
        /// <summary>
        /// Returns false when no schedule could be computed; overrideSpeed replaces the train speed
        /// for this run.
        /// </summary>
        bool RecalculateSchedule(ContractLeg contractLeg, List<StationVisit> waypoints = null, int? overrideSpeed = null);

        /// Removes all mandatory station visits after the last occurrence of mandatory station visit.
        void TrimPostMandatoryInstances(Contract contract);

        /// Looks at Cargo/Passenger offices in the vicinity of offered contracts and commands conductors to assign
        /// themselves according to the contract status.
        IEnumerator AssignOfferedContractsToConductorOffices();

        // PRESET SCHEMA
        // ====================
        // IC/URBAN: Is a list of possible waypoints to be used instead of the location determined by the routing
        // Regional: Ignored.
        void SetWaypointsPreset(ContractLeg contractLeg, List<StationVisit> waypoints);
        /// <summary>
        /// Returns the waypoint preset stored for the leg, in the schema described above.
        /// </summary>
        List<StationVisit> GetWaypointsPreset(ContractLeg contractLeg);

        /// <summary>
        /// Turns existing trains into contracts with the given status.
        /// </summary>
        void MigrateTrainsToContracts(IEnumerable<Train.Train> trainRepositoryTrains, ContractStatus status);
        
        /// Transforms trains from textdata into contracts for the editor
        List<Game.Schedule.TrainBuilder.TextRefTrain.InvalidReference> MigrateTrainsToEditorContracts(IEnumerable<Train.Train> trains);

        /// Performs missing scoring-model lookups, omitting all checks for whether the scoring model
        /// has already been populated with the related research values. Designated variant of the method below.
        void ApplyModeDefaults(Level.ScoringModel scoringModel);

        /// Performs missing scoring-model lookups with a special check on contract.ContractType.
        void ApplyModeDefaults(Level.ScoringModel scoringModel, Contract contract);

        /// Contract changed to use it as trainprototype for ObjectTrainBuilder to create visuals
        Train.Train CreatePrototype(ContractLeg contractLeg);

        /// <summary>
        /// Rejects every regional contract at once.
        /// </summary>
        void RejectRegionalContracts();
        /// <summary>
        /// Creates a filter by station and time window; call OnDestroy when done with it.
        /// </summary>
        IContractsFilter ProvideContractsFilter();

        /// Creates and returns a cloned Contract. Allows to clone the same Contract from prototype multiple times
        Contract CloneContract(Contract contract);

        /// <summary>
        /// Queries contracts by station within a time window.
        /// </summary>
        interface IContractsFilter
        {
            /// <summary>
            /// Returns the contracts at the station between the from and to times.
            /// </summary>
            IEnumerable<Contract> Get(Station station, TimeSpan from, TimeSpan to);

            void OnDestroy();
        }
    }
}

/*
 * Holds the contracts a dispatcher office offers and generates new ones. It collects candidate
 * stations on the calling thread, then runs the generator on a pool thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Building.Office;
using Game.Context;
using Game.Contract;
using Game.Placeables;

namespace Game.Building.DispatcherOffice
{
    public class DispatcherOfficeOfferedContractsPlaceable : OfferedContractsPlaceable
    {
        /// <summary>
        /// The uuid in the group name keeps each office's icons apart from other offices' icons.
        /// </summary>
        protected override string IconGroup => $"DispatcherOffice#{Uuid}";
        /// <summary>
        /// The cap is read from the contract controller on every access, so changes there apply at
        /// once.
        /// </summary>
        public override int MaxContractsNumber => Ctx.Deps.ContractController.maxGeneratedRedContracts;

        public DispatcherOfficeOfferedContractsPlaceable(string uuid,
            DispatcherOfficePlaceable dispatcherOfficePlaceable,
            List<Contract.Contract> contracts = null) : base(uuid, dispatcherOfficePlaceable, contracts)
        { }

        protected override Task<Contract.Contract> GenerateContract()
        {
            // Candidate stations are those assigned to any dispatcher office, plus every station
            // that has a coach yard. The HashSet drops a station that qualifies both ways. For
            // example, with offices at A and B and coach yards at B and C, the set is {A, B, C}.
            var stationsForRegionalContract = Ctx.Deps.PlaceableController.GetPlaceablesOfType<DispatcherOfficePlaceable>()
                .Where(placeable => placeable.UntypedOffice.Station != null)
                .Select(activeOffice => activeOffice.UntypedOffice.Station)
                .Concat(Ctx.Deps.StationRepository.GetStations().Where(station => station.CoachYard != null))
                .ToHashSet();

            // Only the generator call runs on the pool thread. The placeable and station queries
            // above stay on the calling thread.
            return Task.Run(() =>
                Ctx.Deps.ContractController.ContractGenerator.RandomRedContract(Office.Station,
                    stationsForRegionalContract));
        }

        /// <summary>
        /// The saved form only forwards to the base saved contracts class and adds no fields of its
        /// own.
        /// </summary>
        public override SavedPlaceableState GetSavedState() => new SavedDispatcherOfficeOfferedContractsPlaceable(this);
        
        [System.Serializable]
        public class SavedDispatcherOfficeOfferedContractsPlaceable: SavedOfferedContractsPlaceable {
            private SavedDispatcherOfficeOfferedContractsPlaceable() { }
            public SavedDispatcherOfficeOfferedContractsPlaceable(DispatcherOfficeOfferedContractsPlaceable dispatcherOfficeOfferedContractsPlaceable) : base(dispatcherOfficeOfferedContractsPlaceable) { }
        }
    }
}

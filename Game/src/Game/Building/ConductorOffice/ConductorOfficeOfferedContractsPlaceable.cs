/*
 * Holds the list of contracts a conductor office offers, capped at the contract controller's green
 * contract limit. New entries come from the random green contract generator for the office's
 * station. The nested saved class lets the list be written out and restored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Building.Office;
using Game.Context;
using Game.Contract;
using Game.Placeables;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Game.Building.ConductorOffice
{
    public class ConductorOfficeOfferedContractsPlaceable : OfferedContractsPlaceable
    {
        /// <summary>
        /// The icon group key includes the placeable's uuid, so each office keeps its own icon
        /// group.
        /// </summary>
        protected override string IconGroup => "ConductorOffice#" + Uuid;
        /// <summary>
        /// The cap is read from the controller on every access, so changing the limit there applies
        /// at once.
        /// </summary>
        public override int MaxContractsNumber => Ctx.Deps.ContractController.maxGeneratedGreenContracts;
        
        public ConductorOfficeOfferedContractsPlaceable(string uuid, ConductorOfficePlaceable conductorOfficePlaceable, 
            List<Contract.Contract> contracts = null) : base(uuid, conductorOfficePlaceable, contracts)
        {
        }

        protected override Task<Contract.Contract> GenerateContract()
        {
            // Generation runs on a thread pool task through Task.Run, so the generator and
            // Office.Station are read off the main thread.
            return Task.Run(() =>
                Ctx.Deps.ContractController.ContractGenerator.RandomGreenContract(Office.Station));
        }
        
        /// <summary>
        /// Produces the saved form so the offered contracts can be stored with the game.
        /// </summary>
        public override SavedPlaceableState GetSavedState()
        {
            return new SavedConductorOfficeOfferedContractsPlaceable(this);
        }

        [Serializable]
        public class SavedConductorOfficeOfferedContractsPlaceable : SavedOfferedContractsPlaceable
        {
            private SavedConductorOfficeOfferedContractsPlaceable()
            {}

            public SavedConductorOfficeOfferedContractsPlaceable(ConductorOfficeOfferedContractsPlaceable conductorOfficeOfferedContractsPlaceable) : base(conductorOfficeOfferedContractsPlaceable)
            {
            }
        }
    }
}

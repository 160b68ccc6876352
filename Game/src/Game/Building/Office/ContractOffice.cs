/*
 * Base office model that owns a mutable list of contracts. When bulldozed irreversibly, it rejects
 * each non-null contract through the contract controller.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Office
{
    abstract public class ContractOffice : Office
    {
        public List<Contract.Contract> Contracts { get; } = new();
        public abstract bool ContractPossibleByStation { get; }

        protected ContractOffice(Vector2 gridPoint, Station station = null) : base(gridPoint, station)
        {
        }

        public override void OnBulldozedIrreversibly()
        {
            base.OnBulldozedIrreversibly();
            // Iterates a copy so the list can change during the loop. OfferedContractsPlaceable's
            // ContractRejected handler removes contracts from this same list.
            Contracts.ToList().ForEach(contract =>
            {
                if (contract != null)
                    Context.Ctx.Deps.ContractController.Reject(contract);
            });
        }
    }
}

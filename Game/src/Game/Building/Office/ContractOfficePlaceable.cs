/*
 * Placeable for a contract office. On placement it creates one nested OfferedContractsPlaceable
 * through the subclass factory and places it. Its configuration is valid only when the office kind
 * allows contracts by station and a station is attached.
 */
using System.Linq;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Office
{
    abstract public class ContractOfficePlaceable<TOffice> : OfficePlaceable<TOffice>, IContractOfficePlaceable where TOffice : ContractOffice
    {
        public ContractOffice UntypedOffice => (ContractOffice) modelObject;

        public ContractOffice UntypedContractOffice => (ContractOffice) modelObject;

        public override bool IsConfigurationValid => UntypedOffice.ContractPossibleByStation && UntypedOffice.Station != null;

        protected ContractOfficePlaceable(string uuid, TOffice modelObject, string address) : base(uuid, modelObject, address)
        {
        }

        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);

            // Skips creation when one is already nested, so repeated placement never adds a second
            // one. SavedOfferedContractsPlaceable.Load relies on exactly one being present through
            // Single().
            if (NestedPlaceables.OfType<OfferedContractsPlaceable>().Any()) return;

            var placeable = CreateOfferedContractsPlaceable();

            // A subclass may return null, in which case no offered-contracts view is created.
            if (placeable == null) return;

            Context.Ctx.Deps.PlaceableController.PlaceCoroutine(placeable);
            NestedPlaceables.Add(placeable);
        }

        protected abstract OfferedContractsPlaceable CreateOfferedContractsPlaceable();
    }
}

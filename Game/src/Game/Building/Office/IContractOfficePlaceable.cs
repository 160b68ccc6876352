/*
 * An office placeable that also exposes its contract office, untyped.
 */
using Game.Placeables;

namespace Game.Building.Office
{
    public interface IContractOfficePlaceable : IOfficePlaceable
    {
        ContractOffice UntypedContractOffice { get; }
    }
}

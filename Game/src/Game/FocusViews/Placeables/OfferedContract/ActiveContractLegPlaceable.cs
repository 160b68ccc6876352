/*
 * A contract leg placeable that adds nothing to the shared leg drawing and uses it exactly as the
 * base builds it.
 */
using Game.Placeables;

namespace Game.FocusViews.Placeables.OfferedContract
{
    public class ActiveContractLegPlaceable : AbstractContractLegPlaceable
    {
        public ActiveContractLegPlaceable(Contract.ContractLeg contractLeg, bool showAsCurrentDisplayedLeg, PlaceableGroup placeableGroup, bool animate)
            : base(contractLeg, showAsCurrentDisplayedLeg, placeableGroup, animate)
        {
        }
    }
}

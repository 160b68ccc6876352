/*
 * Concrete contract leg placeable that passes the leg, current-leg flag, group and animate flag
 * unchanged to AbstractContractLegPlaceable.
 */
using Game.Contract;

namespace Game.FocusViews.Placeables.OfferedContract
{
    public class ContractLegPlaceable : AbstractContractLegPlaceable
    {
        public ContractLegPlaceable(ContractLeg contractLeg, bool showAsCurrentDisplayedLeg, PlaceableGroup placeableGroup, bool animate) : base(contractLeg, showAsCurrentDisplayedLeg, placeableGroup, animate)
        {
        }
    }
}

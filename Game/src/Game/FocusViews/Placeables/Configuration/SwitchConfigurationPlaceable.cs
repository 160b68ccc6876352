/*
 * Focus-view placeable wrapping a Switch, exposed as Swic, and naming the switch configuration
 * prefab that is drawn on the canvas.
 */
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.FocusViews.Placeables.Configuration
{
    public class SwitchConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public readonly Switch Swic;
        public override bool UsingCanvas => true;

        public SwitchConfigurationPlaceable(Switch sw) : base("Assets/Prefabs/Placeables/Focus Views/Switch Configuration View.prefab")
        {
            Swic = sw;
        }
    }
}

/*
 * Declares a board placeable type that adds no members to BoardPlaceable.
 */
using Game.Placeables.Items;

namespace Game.Shunting.GoToShuntingGroup
{
    public class GoToShuntingGroupShuntingCommandView : BoardPlaceable
    {
    }
}

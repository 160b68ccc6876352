/*
 * Marker board item for detach-loco commands; adds no members.
 */
using Game.Placeables.Items;

namespace Game.Shunting.DetachLoco
{
    public class DetachLocoShuntingCommandView : BoardPlaceable
    {
    }
}

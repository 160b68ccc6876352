/*
 * Marker board item for attach-loco commands; adds no members.
 */
using Game.Placeables.Items;

namespace Game.Shunting.AttachLoco
{
    public class AttachLocoShuntingCommandView : BoardPlaceable
    {
    }
}

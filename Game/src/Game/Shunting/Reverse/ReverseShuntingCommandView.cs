/*
 * Empty board view for the reverse command prefab.
 */
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Shunting.Reverse
{
    public class ReverseShuntingCommandView : BoardPlaceable
    {
    }
}

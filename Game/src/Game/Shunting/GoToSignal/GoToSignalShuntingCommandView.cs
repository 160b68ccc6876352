/*
 * Empty board view for the go-to-signal command prefab.
 */
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Shunting.GoToSignal
{
    public class GoToSignalShuntingCommandView : BoardPlaceable
    {
    }
}

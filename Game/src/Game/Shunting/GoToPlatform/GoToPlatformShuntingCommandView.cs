using Game.Placeables.Items;

namespace Game.Shunting.GoToPlatform
{
    /// <summary>
    /// Prefab view component for the platform order marker.
    /// </summary>
    public class GoToPlatformShuntingCommandView : BoardPlaceable
    {
    }
}

/*
 * Bottom-bar model with no state of its own, which names only the prefab asset its view is built
 * from.
 */
using Game.Hud.Schedule;
using static Game.ResearchController;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class SystemUpgradesBottomBarPlaceable : BottomBarPlaceable
    {
        public SystemUpgradesBottomBarPlaceable() : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/System Upgrades Bottom Bar.prefab")
        {
        }
    }
}

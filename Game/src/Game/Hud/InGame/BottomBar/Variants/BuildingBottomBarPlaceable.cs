/*
 * Model for the building bottom bar. It reports a fixed 330-unit height and asks to be pooled. It
 * turns the buy and bulldoze tools on and off by switching the game controller's game mode and the
 * construction controller's bulldozing state. The view reads InBuyMode, InBuildingMode and
 * ActiveConstructionMode to show which tool is active.
 */
using System.Collections.Generic;
using Game.Building;
using Game.Context;

namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// The placeable that is used for the building bottom bar.
    /// </summary>
    public class BuildingBottomBarPlaceable : BottomBarPlaceable
    {
        
        /// <summary>
        /// The research items that were unlocked recently. They are handed to the building buttons when the bar
        /// is set up and cleared afterwards.
        /// </summary>
        public List<ResearchController.ResearchItem> RecentlyUnlockedItems = new List<ResearchController.ResearchItem>();

        public BuildingBottomBarPlaceable() : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Building Bottom Bar.prefab")
        {
        }

        public override bool ShouldBePooled => true;

        public override float BottomBarHeight => 330f;

        /// <summary>
        /// True only when the game mode is Building and the construction controller is also in
        /// construction mode.
        /// </summary>
        public bool InBuildingMode => Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Building &&
                                      Ctx.Deps.ConstructionController.InConstructionMode;
        
        public bool InBuyMode => Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying;

        public IConstructionController.ConstructionMode ActiveConstructionMode => Ctx.Deps.ConstructionController.ActiveMode;

        /// <summary>
        /// Flips between the Buying and Building game modes, so leaving buy mode always lands in
        /// Building.
        /// </summary>
        public void ToggleBuyTool()
        {
            if (InBuyMode)
            {
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
            }
            else
            {
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Buying;
            }
        }

        /// <summary>
        /// Enters Building game mode first if needed and then toggles bulldozing, so the tool can
        /// be switched on from any mode; the construction mode is read only after that switch.
        /// </summary>
        public void ToggleBulldozeTool()
        {
            if (!InBuildingMode)
            {
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
            }
            
            if (ActiveConstructionMode == IConstructionController.ConstructionMode.Bulldozing)
            {
                Ctx.Deps.ConstructionController.DeactivateBulldozing();
            }
            else
            {
                Ctx.Deps.ConstructionController.ActivateBulldozing();
            }
        }
    }
}

/*
 * Level whose script, on start, activates the whole game board, completes the automatic routing
 * and shunting research, and sets every station to auto-accept.
 */
using Game.Context;
using UnityEngine;

namespace Game.Level
{
    public class UnitTestLevel : Level
    {
        public UnitTestLevel(string levelName)
        {
            LevelScript = new UnitTestLevelScript();
        }

        private class UnitTestLevelScript : LevelScript
        {
            protected override void Start()
            {
                Ctx.Deps.GameBoard.ActivateAll();
                // Research is completed only when a GameController exists, so setups without one
                // still run the board and station steps.
                if (Ctx.Deps.GameController != null)
                {
                    Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.AutomaticRouting, false);
                    Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.Shunting, false);
                }
                Ctx.Deps.StationRepository.GetStations().ForEach(station => station.AutoAccept = true);
            }
        }
    }
}

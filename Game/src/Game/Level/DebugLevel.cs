/*
 * Sets up a debug level: the constructor fills LevelDefinition with fixed settings (endless,
 * economy scoring, confirmed contracts, unrestricted building, no inventory), then attaches a
 * script that activates the whole game board on Start.
 */
using Game.Schedule;
using UnityEngine;
using Game.Context;
using Game.Time;

namespace Game.Level
{
	public class DebugLevel : Level
	{
		public DebugLevel()
		{
			// Unnamed arguments are matched by position, so they must follow the LevelDefinition
			// constructor's parameter order.
			LevelDefinition = new LevelDefinition(
				"debug",
				"debug",
				null,
				0,
				contractsEnabled: true,
				confirmEachContract: true,
				saveLoadPossible: true,
				unrestrictedBuildingEnabled: true,
				endless: true,
				hasInventory: false,
				ScoringModel.Economy,
				0,
				0d,
				0,
				0d,
				0,
				0,
				false,
				null
			);
			LevelScript = new DebugLevelScript();
		}

		private class DebugLevelScript : LevelScript
		{
			protected override void Start()
			{
				// Everything on the board is activated at start.
				Ctx.Deps.GameBoard.ActivateAll();
			}
		}
	}
}

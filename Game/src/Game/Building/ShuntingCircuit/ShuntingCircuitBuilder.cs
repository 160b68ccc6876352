/*
 * Lets a shunting circuit be built only on a grid point that holds an automatic semaphore without
 * a circuit yet. It then creates the circuit bound to that semaphore and wraps it in a placeable.
 */
using Game.Context;
using Game.Board;
using Game.Building.Placeable;
using Game.Placeables.Items;
using Game.Railroad;
using Utils;

namespace Game.Building.ShuntingCircuit
{
	public class ShuntingCircuitBuilder : PlaceableBuilder<ShuntingCircuit, BoardShuntingCircuit, ShuntingCircuitItem>
	{
        private Semaphore semaphore;
		
		protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
		{
			base.EvaluateTopology(out canBuild, out buildingMessage);
			// CreateModelObject uses the semaphore cached by the latest evaluation.
			semaphore = GameBoard.GetObject<BoardSemaphore>(GridPoint)?.Semaphore;

			// Both branches overwrite the base evaluation's result, so only these semaphore checks
			// decide.
			if (semaphore == null || semaphore.Type != Semaphore.SemaphoreType.Auto || GameBoard.GetObject<BoardShuntingCircuit>(GridPoint) != null)
			{
                canBuild = false;
				buildingMessage = LsPointImpossible;
				return;
			}
            buildingMessage = null;
			canBuild = true;
		}
		
		protected override ShuntingCircuit CreateModelObject()
		{
			return new ShuntingCircuit(semaphore);
		}

		protected override BuildablePlaceable<ShuntingCircuit> CreatePlaceable(ShuntingCircuit shuntingCircuit)
		{
			return new ShuntingCircuitPlaceable(null, shuntingCircuit);
		}
	}
}

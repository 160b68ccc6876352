/*
 * Reuses the generic placeable bulldozer for shunting circuits and adds nothing of its own.
 */
using Game.Building.Placeable;

namespace Game.Building.ShuntingCircuit
{
	public class ShuntingCircuitBulldozer : PlaceableBulldozer<Game.Building.ShuntingCircuit.ShuntingCircuit, BoardShuntingCircuit, ShuntingCircuitPlaceable, ShuntingCircuitItem>
	{
	}
}

/*
 * Removes perpetual circuits with the shared placeable logic, but drops every ClearSignalAction
 * from the proposed actions, so the signal under the circuit is kept.
 */
using Game.Board;
using Game.Building.Placeable;
using Game.Placeables;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Building.PerpetualCircuit
{
    public class PerpetualCircuitBulldozer : PlaceableBulldozer<PerpetualCircuit, BoardPerpetualCircuit, PerpetualCircuitPlaceable, PerpetualCircuitItem>
    {
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            return base.EvaluateConstructionActions(gridPoint).Where(a => a is not ClearSignalAction).ToList();
        }
    }
}

using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Building
{
    /// <summary>
    /// Shared construction-state checks for what the interaction paths may select on a construction
    /// node. Only reads <see cref="IConstructible.IsConstructionInProgress"/> /
    /// <see cref="IConstructible.ConstructionState"/>.
    /// </summary>
    public static class ConstructionGate
    {
        /// <summary>
        /// A null modelObject, or one that is not an <see cref="IConstructible"/>, is operational.
        /// </summary>
        public static bool IsOperational(object modelObject)
        {
            // Only an IConstructible with construction in progress counts as not operational.
            return !(modelObject is IConstructible { IsConstructionInProgress: true });
        }

        /// <summary>
        /// True when the model object is an <see cref="IConstructible"/> currently in the
        /// <see cref="ConstructionState.Demolishing"/> state.
        /// </summary>
        public static bool IsBeingDemolished(object modelObject)
        {
            // A null or non-constructible object is never reported as being demolished.
            return modelObject is IConstructible { ConstructionState: ConstructionState.Demolishing };
        }

        /// <summary>
        /// True when the grid point holds a board node that is being demolished.
        /// </summary>
        public static bool IsDemolitionWorkSite(Vector2 gridPoint)
        {
            var gameBoard = Ctx.Deps.GameBoard;
            // With no board, or no objects at that point, the result is false rather than an
            // exception.
            return gameBoard != null
                   && gameBoard.GetObjects<BoardNode>(gridPoint)
                       ?.Any(boardNode => IsBeingDemolished(boardNode.Node)) == true;
        }
    }
}

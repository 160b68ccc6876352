using System.Collections.Generic;
using UnityEngine;

#nullable enable

namespace Game.Building
{
    /// Major stationary infrastructure or buildings are built by construction tools, like Conversion (connectors).
    /// Construction tools must provide a (gray) ghost for visualization purposes.
    public interface IConstructionTool
    {
        /// <summary>
        /// The action run on primary click; null when nothing can be done here.
        /// </summary>
        ConstructionAction? PrimaryAction { get; }
        Board.IFocusable? ToFocus { get; }
        IBoardObject? ToHighlight { get; }
        IBoardObject? Ghost { get; }
        List<ConstructionAction> ConstructionActions { get; }
        Vector2 GridPoint { get; }

        /// Usually aligned with the position of the mouse cursor, but depending on the construction tool this might differ.
        Vector2 VisualizationPoint { get; }

        IConstructionWorker ActingConstructionWorker { get; }
        /// <summary>
        /// Gives the tool the grid point and the bulldozers under the mouse and in the cell before
        /// it evaluates.
        /// </summary>
        void SetContext(Vector2 gridPoint, IList<IBulldozer> mousePointBulldozers, IList<IBulldozer> gridCellBulldozers);
        /// <summary>
        /// Lets the tool refresh its state after an action has run.
        /// </summary>
        void OnConstructionActionExecuted(ConstructionAction constructionAction, ConstructionAction.ExecutionResult result);
        void Clear();
    }
}

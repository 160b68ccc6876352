/*
 * Base MonoBehaviour for builders and bulldozers that sit on a board object and work at a grid
 * point supplied by the derived class. It gives subclasses shortcut access to the dependency
 * context, grid, board, wallet and localized messages, plus helpers that query the board at
 * GridPoint. Derived classes provide selection, reevaluation and the evaluation of construction
 * actions.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building
{
    public abstract class AbstractConstructionWorker<TBoardObject, TBuildingItem> : MonoBehaviour, IConstructionWorker
        where TBoardObject : IBoardObject where TBuildingItem : IBuildingItem
    {
        protected abstract Vector2 GridPoint { get; }

        protected IControllers Deps => Ctx.Deps;
        protected GameGrid GameGrid => Deps.GameGrid;
        protected IGameBoard GameBoard => Deps.GameBoard;
        protected bool InEditor => Deps.CurrentMode == GameMode.Editor;
        protected Score.Wallet CurrencyWallet => Deps.GameControllers.Wallet;

        protected CachedLocalizedString UnsuitableAllocationStateMessage =>
            Deps.LocalizationController.UnsuitableAllocationStateMessage;

        protected CachedLocalizedString LsLocked => Deps.LocalizationController.Locked;
        protected CachedLocalizedString LsInactive => Deps.LocalizationController.LsInactive;
        protected CachedLocalizedString LsPointImpossible => Deps.LocalizationController.LsPointImpossible;
        protected CachedLocalizedString LsConnectionImpossible => Deps.LocalizationController.LsConnectionImpossible;
        protected CachedLocalizedString LsTooShort => Deps.LocalizationController.LsTooShort;
        
        public IBuildingItem BuildingItem => GetBuildingItem();

        /// <summary>
        /// Resolved from GridPoint on each access, so it follows the worker's current position.
        /// </summary>
        protected GridCell GridCell => GameGrid.GetGridCell(GridPoint);

        protected TBoardObject GetOwnBoardObject() => gameObject.GetComponent<TBoardObject>();

        /// <summary>
        /// Null when the own board object's model is not a Point.
        /// </summary>
        protected Point GetOwnPoint() => GetOwnBoardObject().ModelObject as Point;

        /// <summary>
        /// By default the item is looked up by its exact type in the repository, which requires
        /// exactly one registered item of TBuildingItem.
        /// </summary>
        protected virtual TBuildingItem GetBuildingItem() => Ctx.Deps.BuildingItemRepository.GetItem<TBuildingItem>();

        protected IEnumerable<BoardNode> GetBoardNodes() => GameBoard.GetObjects<BoardNode>(GridPoint);

        protected TWantedBoardNode GetBoardNode<TWantedBoardNode>() => GameBoard.GetObject<TWantedBoardNode>(GridPoint);

        /// <summary>
        /// Queries the given point rather than GridPoint and keeps only the model objects of the
        /// requested type.
        /// </summary>
        protected IEnumerable<TModelObject> GetModelObjects<TModelObject>(Vector2 gridPoint) where TModelObject : IModelObject =>
            GameBoard.GetObjects<IBoardObject>(gridPoint)
                .Select(boardObject => boardObject.ModelObject).OfType<TModelObject>();

        /// <summary>
        /// Delegates to the board with this worker's grid cell, letting callers supply how entry
        /// points are found and how the connection and entries are removed.
        /// </summary>
        protected C RemoveConnectionWithEntryPoints<C, P>(System.Func<GridCell, P> entryAccessor,
            System.Action<C> connectionRemover, System.Action<P> entryRemover)
            where C : Connection where P : Point => GameBoard.RemoveConnectionWithEntryPoints(GridCell,
            entryAccessor, connectionRemover, entryRemover);

        /// <summary>
        /// Nodes may be built only where no board object at GridPoint implements
        /// IRailroadNodesProhibitive.
        /// </summary>
        protected bool IsBuildableForNodes() => GameBoard.GetObjects<IRailroadNodesProhibitive>(GridPoint).Count == 0;

        public abstract void Reevaluate();

        public virtual IFocusable Focused => GetOwnBoardObject();
        public abstract void Select();

        public abstract void Deselect();

        public abstract IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint);

        /// <summary>
        /// For each connection that holds node accessories, refreshes the signals of every track
        /// accessory container it holds.
        /// </summary>
        protected static void RefreshSensorImplicitSignals(IEnumerable<Connection> connections) => connections
            .OfType<INodeAccessoryHolder>().SelectMany(holder => holder.TrackAccessoryContainers)
            .ForEach(container => container.RefreshSignals());
    }
}

/*
 * Declares construction control: entering and leaving construction mode, switching between
 * building and bulldozing (including one-off bulldozing), and tracking the current building item,
 * grid point, acting worker and tool. Actions run through Execute, either with the current context
 * or with an explicit worker and grid point, and results come back as ExecutionResult values
 * reported through OnConstructionActionExecuted. Builders are created asynchronously, per building
 * item or per multiplayer player, and are cleared again.
 */
using System;
using System.Threading.Tasks;
using Game.Building.Office;
using Game.Placeables;
using UnityEngine;
using Game.Railroad;
using Utils;

namespace Game.Building
{
    public interface IConstructionController
    {
        /// Bulldozing capabilities are activated or deactivated by calling Activate/DeactivateBulldozing
        ConstructionMode ActiveMode { get; }

        bool InConstructionMode { get; }

        /// <summary>
        /// These are the values that ActiveMode reports.
        /// </summary>
        public enum ConstructionMode
        {
            Building,
            Bulldozing
        }

        IBuildingItem BuildingItem { get; }

        IBuildingItem LastActiveBuildingItem { get; }

        Vector2 GridPoint { get; }

        /// <summary>
        /// All construction workers share the same gridpoint.
        /// </summary>
        IConstructionWorker ActingConstructionWorker { get; }

        IConstructionTool ConstructionTool { get; }

        /// <summary>
        /// A settable predicate over grid point, worker and action that returns a bool.
        /// </summary>
        Func<Vector2, IConstructionWorker, ConstructionAction, bool> BuildingConstraint { get; set; }
        public bool ActionWheelActive { get; }
        
        void EnterConstructionMode();

        void ExitConstructionMode();
        void ToggleActionWheel();
        Task<IBuilder> ActivateBuildingOf(IBuildingItem buildingItem);

        void ActivateBulldozing();
        void ActivateOneOffBulldozing();

        void DeactivateBulldozing();

        void Clear();

        ConstructionAction.ExecutionResult Execute(ConstructionAction constructionAction);
        /// <summary>
        /// notifyTool defaults to true when omitted.
        /// </summary>
        ConstructionAction.ExecutionResult Execute(ConstructionAction constructionAction, IConstructionWorker constructionWorker, Vector2 gridPoint, bool notifyTool = true);
        void OnConstructionActionExecuted(ConstructionAction constructionAction, ConstructionAction.ExecutionResult result, Vector2 gridPoint);

        Task<IBuilder> CreateBuilder(IBuildingItem grabbed);
        bool IsBuildingFromInventory();
        void SetBuiltFromInventory(IModelObject modelObject);
        void ClearBuilder(IBuilder builder);
        /// <summary>
        /// The builder a multiplayer player builds with; made on first use and again when the item changes.
        /// </summary>
        Task<IBuilder> ProvideBuilder(Multiplayer.RailRoutePlayer player, string buildingItemId);
        /// <summary>
        /// Counterpart to ProvideBuilder, keyed by player instead of by builder instance.
        /// </summary>
        void ClearBuilder(Multiplayer.RailRoutePlayer player);
        void ClearConstructionWorkers();
    }
}

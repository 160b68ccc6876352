/*
 * Presents the construction controller's current tool as a cursor placeable: its position, its
 * price and message texts, and its focus, highlight and ghost targets. Every property reads live
 * state through Ctx.Deps on each access, so the values follow tool or mode changes without any
 * refresh call. The base constructor loads the cursor prefab from its addressable path.
 */
using Game.Board;
using Game.Building.Wall;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UIElements.ActionWheel;
using UnityEngine;
using Utils;

namespace Game.Building
{
    public class ConstructionCursorPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        /// <summary>
        /// Scales the grid point to board space; GridPoint must be non-null whenever this is read.
        /// </summary>
        public Vector3 PlacingPosition => GameBoard.ScalePoint(GridPoint!.Value);

        /// <summary>
        /// The active tool's visualization point wins, and the controller's own grid point is used
        /// when there is no tool or the tool gives null.
        /// </summary>
        public Vector2? GridPoint =>
                Ctx.Deps.ConstructionController.ConstructionTool?.VisualizationPoint ??
                Ctx.Deps.ConstructionController.GridPoint;

        public bool IsActionPossible =>
                PrimaryActionEventualResult is { Executable: true };

        public string? TopText
        {
            get
            {
                // A price is shown only outside the editor, with the wallet economy on and the
                // primary action executable.
                if (InEditor || !IsBuildingFromWallet || !IsActionPossible)
                    return null;

                int cost = Ctx.Deps.GameControllers.Wallet.AmountToPay(PrimaryActionEventualResult!.Value.BalanceChange);
                // An amount to pay of zero or less gives null, so free actions show no price text.
                return cost > 0 ? cost.Money() : null;
            }
        }

        public CachedLocalizedString? TopMessage => null;
        public string? BottomText => null;

        /// <summary>
        /// Checks run in order: no primary result gives null, and a non-executable result shows its
        /// own message. An unaffordable executable result shows the no-money text when building
        /// from the wallet, or the no-item text otherwise. An affordable one shows the result's
        /// message.
        /// </summary>
        public CachedLocalizedString? BottomMessage =>
                PrimaryActionEventualResult == null ? null :
                !PrimaryActionEventualResult.Value.Executable ? PrimaryActionEventualResult.Value.Message :
                !Ctx.Deps.GameControllers.Wallet.CanAfford(PrimaryActionEventualResult.Value.BalanceChange) ?
                        IsBuildingFromWallet ? Ctx.Deps.LocalizationController.LsNoMoney : Ctx.Deps.LocalizationController.LsNoItemInInventory :
                PrimaryActionEventualResult.Value.Message;

        public IFocusable? ToFocus => Ctx.Deps.ConstructionController.ConstructionTool?.ToFocus;
        public IBoardObject? ToHighlight => Ctx.Deps.ConstructionController.ConstructionTool?.ToHighlight;
        public IBoardObject? Ghost => Ctx.Deps.ConstructionController.ConstructionTool?.Ghost;

        /// <summary>
        /// Returns a new list on every read, empty when there is no tool, so callers can change it
        /// without touching the tool's own list.
        /// </summary>
        public System.Collections.Generic.List<IExecutableAction> ConstructionActions =>
                Ctx.Deps.ConstructionController.ConstructionTool == null ? new() :
                new(Ctx.Deps.ConstructionController.ConstructionTool.ConstructionActions);

        /// <summary>
        /// Null when there is no tool, no primary action or no eventual result.
        /// </summary>
        private static ConstructionAction.ExecutionResult? PrimaryActionEventualResult
            => Ctx.Deps.ConstructionController.ConstructionTool?.PrimaryAction?.EventualResult;

        private bool InEditor => Ctx.Deps.CurrentMode == GameMode.Editor;

        private bool IsBuildingFromWallet => !InEditor && Ctx.Deps.GameControllers.Wallet.EconomyEnabled;

        public bool ActionWheelActive
            => Ctx.Deps.ConstructionController.ActionWheelActive;

        public bool BulldozeActive =>
                Ctx.Deps.ConstructionController.ActiveMode == IConstructionController.ConstructionMode.Bulldozing;

        /// <summary>
        /// True only when nothing is focused and the tool is a BuildingTool whose HasEmptyHand is
        /// false; any other tool type gives false.
        /// </summary>
        public bool BuildingActive =>
                ToFocus == null && (Ctx.Deps.ConstructionController.ConstructionTool as BuildingTool)?.HasEmptyHand == false;

        public ConstructionCursorPlaceable() : base("Placeables/Construction Cursor.prefab") { }
    }
}

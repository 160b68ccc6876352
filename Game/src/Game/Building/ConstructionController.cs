/*
 * Runs construction on the board: it enters and leaves construction mode, switches between a
 * building tool and a bulldozing tool, tracks the pointer's grid position and executes actions.
 * Pointer and camera moves update GridPoint, and SetContextToTool then pushes that point and the
 * nearby bulldozers into the current tool. Execute is the single path for running an action: it
 * checks an optional building constraint and the wallet, calls ExecuteInternal, charges the
 * wallet, plays sounds, raises events and refreshes the grid display. A separate per-player cache
 * creates and reuses builders for multiplayer players.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Placeables;
using Game.Score;
using Utils;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;
using BalanceChange = Game.Score.Wallet.BalanceChange;

namespace Game.Building
{
    /// <summary>
    /// Core of all construction: controls building, bulldozing, etc.
    /// </summary>
    public class ConstructionController : AbstractController, IConstructionController
    {
        /// <summary>
        /// Raises the mode-changed event only on a real change, so setting the same mode twice
        /// fires it once.
        /// </summary>
        public IConstructionController.ConstructionMode ActiveMode
        {
            get => activeMode;
            private set {
                if (value == activeMode)
                {
                    return;
                }
                activeMode = value;
                Deps.EventManager.TriggerConstructionModeChanged();
            }
        }
        
        private IConstructionController.ConstructionMode activeMode;
        
        public bool InConstructionMode { get; private set; }
        public Vector2 GridPoint { get; private set; }
        public IConstructionWorker ActingConstructionWorker => ConstructionTool?.ActingConstructionWorker;
        public IConstructionTool ConstructionTool { get; private set; }
        /// <summary>
        /// Optional veto checked in Execute: a false result blocks every action except Cancel and
        /// EmptyHand, and a null constraint blocks nothing.
        /// </summary>
        public Func<Vector2, IConstructionWorker, ConstructionAction, bool> BuildingConstraint { get;set; }

        private bool InEditor => Deps.CurrentMode == GameMode.Editor;
        /// <summary>
        /// True outside the editor when the wallet economy is on; Execute uses it to choose between
        /// the no-money and no-item messages.
        /// </summary>
        private bool IsBuildingFromWallet => !InEditor && Deps.GameControllers.Wallet.EconomyEnabled;
        /// <summary>
        /// Like ActiveMode, this fires its changed event only when the value differs.
        /// </summary>
        public IBuildingItem BuildingItem {
            get => buildingItem;
            private set {
                if (value == buildingItem)
                {
                    return;
                }
                buildingItem = value;
                Deps.EventManager.TriggerBuildingItemChanged();
            }
        }

        /// <summary>
        /// Not reset by ClearConstructionWorkers, unlike BuildingItem.
        /// </summary>
        public IBuildingItem LastActiveBuildingItem { get; private set; }
        /// <summary>
        /// Set by ActivateOneOffBulldozing; it makes Execute return to the earlier tool after one
        /// completed bulldoze.
        /// </summary>
        private bool oneOff;
        private IBuildingItem buildingItem;
        public bool ActionWheelActive { get; private set; }

        [SerializeField]
        private CachedLocalizedString lsNoMoney;
        [SerializeField]
        private CachedLocalizedString lsNoItemInInventory;
        [SerializeField]
        private CachedLocalizedString lsBuildingDisabledByStory;
        
        /// <summary>
        /// Raw pointer position in grid space, used for the radius search for bulldozers; GridPoint
        /// holds the snapped and clamped cell.
        /// </summary>
        private Vector2 gridSpacePosition;
        private IBuilder primaryBuilder;
        private Transform builderParent;
        private ConstructionCursorPlaceable constructionCursor;
        /// <summary>
        /// Tool in use when bulldozing began, restored by DeactivateBulldozing.
        /// </summary>
        private IConstructionTool mutedConstructionTool;

        private void Awake()
        {
            builderParent = transform;
        }

        public void EnterConstructionMode()
        {
            // The two handlers attached here must be paired with ExitConstructionMode, which
            // removes the same two handlers.
            ClearGridPosition();
            Deps.InputActions.UIEvents.Point.performed += OnPointerMoved;
            Deps.InputActions.CameraControls.CameraMove.performed += OnPointerMoved;
            constructionCursor = new ConstructionCursorPlaceable();
            Ctx.Deps.PlaceableController.PlaceCoroutine(constructionCursor);

            InConstructionMode = true;
            ActiveMode = IConstructionController.ConstructionMode.Building;
            // Construction starts with an empty-handed building tool; the last call, made with a
            // default callback context, computes the first grid point from the current pointer.
            ConstructionTool = new BuildingTool(null);
            SetContextToTool();
            OnPointerMoved(new InputAction.CallbackContext());
        }

        public void ExitConstructionMode()
        {
            ClearConstructionWorkers();
            ClearGridPosition();
            Deps.InputActions.UIEvents.Point.performed -= OnPointerMoved;
            Deps.InputActions.CameraControls.CameraMove.performed -= OnPointerMoved;
            Deps.GameGrid.Hide();
            constructionCursor?.Destroy();
            ConstructionTool = null;
            InConstructionMode = false;
            ActionWheelActive = false;
        }

        public void ToggleActionWheel()
        {
            ActionWheelActive = !ActionWheelActive;
        }

        public async Task<IBuilder> ActivateBuildingOf(IBuildingItem buildingItem)
        {
            // Existing workers are cleared before the new builder is awaited, and the tool is
            // replaced only after the await completes.
            Deps.GameController.CurrentGameMode = GameController.GameMode.Building;

            ClearConstructionWorkers();
            
            ActiveMode = IConstructionController.ConstructionMode.Building;
            primaryBuilder = await buildingItem.CreateBuilder(builderParent);
            ConstructionTool = new BuildingTool(primaryBuilder);
            ActionWheelActive = false;
            
            BuildingItem = buildingItem;
            LastActiveBuildingItem = buildingItem;

            // In the editor the build button's context panel is shown for the item; in the game
            // any context panel is hidden.
            if (InEditor)
            {
                Deps.UI.ContextPanelController.ShowBuildButtonContextPanel(buildingItem);
            }
            else
            {
                Deps.UI.ContextPanelController.HideContextPanel();
            }
            SetContextToTool();
            RefreshGrid();
            return primaryBuilder;
        }

        public void ActivateBulldozing()
        {
            Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
            
            // Remembers the current tool so DeactivateBulldozing can restore it; the old tool is
            // cleared but kept.
            mutedConstructionTool = ConstructionTool;
            ConstructionTool?.Clear();
            ActiveMode = IConstructionController.ConstructionMode.Bulldozing;
            ConstructionTool = new BulldozingTool();
            ActionWheelActive = false;
            oneOff = false;
            SetContextToTool();
            RefreshGrid();
        }

        public void ActivateOneOffBulldozing()
        {
            ActivateBulldozing();
            // Set after ActivateBulldozing because that call resets oneOff to false.
            oneOff = true;
        }

        public void DeactivateBulldozing()
        {
            ConstructionTool?.Clear();
            ActiveMode = IConstructionController.ConstructionMode.Building;
            ConstructionTool = mutedConstructionTool;
            ActionWheelActive = false;
            oneOff = false;
            SetContextToTool();
            RefreshGrid();
        }


        private void OnPointerMoved(InputAction.CallbackContext _)
        {
            // && binds tighter than ||, so this reads: in the game with the game not loaded, or in
            // the editor with the editor not loaded.
            if (!InEditor && !Deps.GameController.Loaded ||
                 InEditor && !Deps.EditorController.Loaded)
            {
                return; // do not handle this when nothing is loaded
            }

            if (ActionWheelActive ||
                Deps.UI.FullscreenPanelController.FullscreenPanelActive ||
                Deps.MenuController.DisableCameraControls)
            {
                return; // do not interact with board when cursor over UI/menu panel
            }
            
            var positionInWorldPoint = Deps.InputController.GetInteractionPositionInWorldPoint();
            OnPointerMovedTo(positionInWorldPoint);
        }

        public void OnPointerMovedTo(Vector3 worldPosition)
        {
            gridSpacePosition = Deps.GameGrid.ToGridSpace(worldPosition); // original position of pointer in grid space

            // Snapping uses half cells only when the acting worker is an IBuilder that asks for
            // them.
            var gridPoint = Deps.GameGrid.ToGridPoint(worldPosition, (ConstructionTool?.ActingConstructionWorker as IBuilder)?.HalfCell ?? false); // snapped position in grid space
            // Clamps the point into the grid. Example: with 20 columns, x = -1 becomes 0 and x =
            // 25 becomes 19.
            var gridPointX = Math.Min(Deps.GameGrid.ColumnsCount() - 1, Math.Max(0, gridPoint.x));
            var gridPointY = Math.Min(Deps.GameGrid.RowsCount() - 1, Math.Max(0, gridPoint.y));
            GridPoint = new Vector2(gridPointX, gridPointY);

            SetContextToTool();
        }

        private void SetContextToTool()
        {
            // The tool receives the snapped point, the bulldozers within radius 1 of the raw
            // pointer position, and the bulldozers at the snapped point.
            ConstructionTool?.SetContext(GridPoint,
                Deps.GameBoard.GetObjects<IBulldozer>(gridSpacePosition, 1f)
                ,
                Deps.GameBoard.GetObjects<IBulldozer>(GridPoint));
        }

        public void ExecutePrimaryAction()
        {
            // ConstructionTool is read without a null check, so this is only valid while a tool is
            // set.
            if (ConstructionTool.PrimaryAction == null)
            {
                return;
            }

            Execute(ConstructionTool.PrimaryAction);
        }

        public void ExecuteSecondaryAction()
        {
            // Finds the one action bound to the secondary input; SingleOrDefault throws when more
            // than one action matches.
            var action = ConstructionTool.ConstructionActions.SingleOrDefault(action =>
                action?.InputAction == Context.Ctx.Deps.InputActions.GameControls.SecondaryAction);
            if (action == null)
            {
                return;
            }

            Execute(action);
        }

        /// <summary>
        /// The tool's own follow-up of an executed action; a command runs it only for the player
        /// who gave the command.
        /// </summary>
        public void OnConstructionActionExecuted(ConstructionAction constructionAction, ConstructionAction.ExecutionResult result, Vector2 gridPoint)
        {
            ConstructionTool?.OnConstructionActionExecuted(constructionAction, result);
        }

        public ConstructionAction.ExecutionResult Execute(ConstructionAction constructionAction)
        {
            return Execute(constructionAction, ActingConstructionWorker, GridPoint);
        }

        public ConstructionAction.ExecutionResult Execute(ConstructionAction constructionAction, IConstructionWorker constructionWorker, Vector2 gridPoint, bool notifyTool = true)
        {
            // The given point replaces GridPoint, so later sounds, scroll text and tool context
            // use it.
            GridPoint = gridPoint;

            if (constructionAction.ActionType == ConstructionAction.Type.EmptyHand)
            {
                Deps.UI.ContextPanelController.HideContextPanel();
            }

            // Comparing with == false lets the null result of a missing constraint pass, and
            // Cancel and EmptyHand are exempt. A blocked action raises the initiated event with
            // the story message and plays the error sound.
            if (BuildingConstraint?.Invoke(gridPoint, constructionWorker, constructionAction) == false &&  constructionAction.ActionType != ConstructionAction.Type.Cancel && constructionAction.ActionType != ConstructionAction.Type.EmptyHand)
            {
                ConstructionAction.ExecutionResult er =
                    new ConstructionAction.ExecutionResult(false, lsBuildingDisabledByStory, new BalanceChange(0));

                Deps.EventManager.TriggerConstructionActionInitiated(gridPoint, constructionWorker, constructionAction, er);
                if (!constructionAction.ErrorSound.IsNull)
                {
                    RuntimeManager.PlayOneShot(constructionAction.ErrorSound, GameBoard.ScalePoint(gridPoint));
                }
                return er;
            }

            // Affordability is tested against the predicted EventualResult before anything runs,
            // so a refused action leaves the board unchanged.
            if (!Ctx.Deps.GameControllers.Wallet.CanAfford(constructionAction.EventualResult.BalanceChange))
            {
                ConstructionAction.ExecutionResult er =
                    new ConstructionAction.ExecutionResult(false, IsBuildingFromWallet ? lsNoMoney : lsNoItemInInventory, constructionAction.EventualResult.BalanceChange);

                Deps.EventManager.TriggerConstructionActionInitiated(gridPoint, constructionWorker, constructionAction, er);
                if (!constructionAction.ErrorSound.IsNull)
                {
                    RuntimeManager.PlayOneShot(constructionAction.ErrorSound, GameBoard.ScalePoint(gridPoint));
                }
                return er;
            }
            
            // Only from here does the action change anything; the action wheel then closes after
            // any action except the wheel toggle itself.
            var result = constructionAction.ExecuteInternal();

            if (!(constructionAction is ToggleActionWheelAction))
            {
                ActionWheelActive = false;
            }

            if (!result.Executable)
            {
                Deps.EventManager.TriggerConstructionActionInitiated(gridPoint, constructionWorker, constructionAction, result);
                if (!constructionAction.ErrorSound.IsNull)
                {
                    RuntimeManager.PlayOneShot(constructionAction.ErrorSound, GameBoard.ScalePoint(gridPoint));
                }
                return result;
            }

            // Marks the board topology as possibly outdated after any bulldoze and after a build,
            // except at the start of a multi-stage build.
            switch (constructionAction.ActionType)
            {
                case ConstructionAction.Type.Build:
                    if (constructionAction.OperationMode != ConstructionAction.Mode.MultiStageStart)
                    {
                        Deps.GameBoard.Builder.TopologyPossiblyOutdated = true;
                    }
                    
                    break;

                case ConstructionAction.Type.Bulldoze:
                case ConstructionAction.Type.SectionBulldoze:
                    Deps.GameBoard.Builder.TopologyPossiblyOutdated = true;
                    break;
            }

            if (!constructionAction.SuccessSound.IsNull)
            {
                RuntimeManager.PlayOneShot(constructionAction.SuccessSound, GameBoard.ScalePoint(gridPoint));
            }

            // The wallet returns the change it actually applied, and that value, not the action's
            // own, drives the scroll text and the returned result.
            var balanceChange = Ctx.Deps.GameControllers.Wallet.UpdateWallet(result.BalanceChange);
            ShowMoneyAndInventoryChange(balanceChange);

            // Passing notifyTool as false skips the tool's follow-up while the initiated event
            // below is still raised.
            if (notifyTool)
            {
                OnConstructionActionExecuted(constructionAction, result, gridPoint);
            }
            Deps.EventManager.TriggerConstructionActionInitiated(gridPoint, constructionWorker, constructionAction, result);

            // In one-off mode, a plain bulldoze or the finish of a multi-stage operation switches
            // back to the earlier tool.
            if (oneOff && ActiveMode == IConstructionController.ConstructionMode.Bulldozing)
            {
                // 1-off bulldozing operations respond to any action other than multistage operations start
                if (constructionAction.ActionType == ConstructionAction.Type.Bulldoze || constructionAction.OperationMode == ConstructionAction.Mode.MultiStageFinish)
                {
                    DeactivateBulldozing();
                }
            }
            
            RefreshGrid();

            // The returned result drops Subject and carries the applied balance change.
            return new ConstructionAction.ExecutionResult(
                true, result.Message, balanceChange,
                result.ConstructionPlace
            );
        }

        public Task<IBuilder> CreateBuilder(IBuildingItem buildingItem)
        {
            return buildingItem.CreateBuilder(builderParent);
        }

        private void ShowMoneyAndInventoryChange(BalanceChange change)
        {
            // Nothing is shown in the editor or for an empty change, and a change that mixes money
            // with inventory is only logged.
            if (InEditor || change.IsEmpty)
            {
                return;
            }

            if (change.IsMixingMoneyWithInventory)
            {
                Debug.LogError("Mixed money and inventory change not supported");
                return;
            }

            // Inventory text is styled as an alert when the change is purely negative and as
            // positive otherwise; money text always uses the default style, with colouring from
            // the formatter.
            var type = change.IsPurelyNegative ? ScrollText.Type.Alert : ScrollText.Type.Positive;
            if (change.IsInventoryChange)
            {
                ScrollText.ShowText(change.InventoryChangeToString().ReplaceHighlight(), GridPoint, type);
            }
            else
            {
                ScrollText.ShowMoneyText(FormattingUtils.FormatBalanceChangeColored(change), GridPoint, ScrollText.Type.Default);
            }

        }

        private void RefreshGrid()
        {
            switch (ActiveMode)
            {
                // The building grid shows only while the tool is a BuildingTool holding something;
                // an empty hand or any other tool falls to the default and hides the grid.
                case IConstructionController.ConstructionMode.Building when (ConstructionTool as BuildingTool)?.HasEmptyHand == false:
                    Deps.GameGrid.ShowForBuilding();
                    break;
                
                case IConstructionController.ConstructionMode.Bulldozing:
                    Deps.GameGrid.ShowForBulldozing();
                    break;

                default:
                    Deps.GameGrid.Hide();
                    break;
            }
        }

        /// <summary>
        /// Sets the BuiltFromInventory parameter of given IModelobject depending on configuration - being built in inventory mode or not.
        /// </summary>
        public void SetBuiltFromInventory(IModelObject modelObject)
        {
            modelObject.BuiltFromInventory = IsBuildingFromInventory();
        }

        /// <summary>
        /// Checks whether building is restricted using inventory = building for free.
        /// </summary>
        public bool IsBuildingFromInventory()
        {
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                // model of editor reports unrestricted building to allow safe use of drivers during testing, but this is a free building anyway => don't report like that in such a case
                return false;
            }
            // Unrestricted levels and levels without an inventory also return false, so only a
            // level that has an inventory and restricts building counts as building from
            // inventory.
            if (Deps.LevelController.CurrentLevel.LevelDefinition.UnrestrictedBuildingEnabled)
            {
                return false;
            }
            if (!Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes all instances of constructorers from the board.
        /// </summary>
        public void Clear()
        {
            ClearConstructionWorkers();
            // Besides clearing the workers, drops the building constraint so later actions are no
            // longer vetoed.
            BuildingConstraint = null;
        }

        private void ClearGridPosition()
        {
            GridPoint = Vector2.zero;
            gridSpacePosition = Vector2.zero;
        }
        
        public void ClearConstructionWorkers()
        {
            // ActiveMode and LastActiveBuildingItem stay unchanged; resetting BuildingItem raises
            // its changed event if an item was set.
            ClearBuilder(primaryBuilder);
            primaryBuilder = null;
            ConstructionTool?.Clear();
            ConstructionTool = null;
            mutedConstructionTool = null;
            BuildingItem = null;
            oneOff = false;
        }

        /// <summary>
        /// Builders created for individual players, kept apart from primaryBuilder, with at most
        /// one per player.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Multiplayer.RailRoutePlayer, IBuilder> playerBuilders = new();

        public async Task<IBuilder> ProvideBuilder(Multiplayer.RailRoutePlayer player, string buildingItemId)
        {
            // Reuses the player's builder when it was made for the same item id. Otherwise the old
            // builder is cleared before the lookup, so an unknown id leaves the player without a
            // builder and returns null.
            if (playerBuilders.TryGetValue(player, out var builder) && builder.BuildingItem?.Id == buildingItemId)
            {
                return builder;
            }

            ClearBuilder(player);
            var buildingItem = Deps.BuildingItemRepository.GetItem(buildingItemId);
            if (buildingItem == null)
            {
                return null;
            }

            builder = await CreateBuilder(buildingItem);
            playerBuilders[player] = builder;
            return builder;
        }

        public void ClearBuilder(Multiplayer.RailRoutePlayer player)
        {
            if (playerBuilders.Remove(player, out var builder))
            {
                ClearBuilder(builder);
            }
        }

        /// <summary>
        /// Tear-down runs in order: deselect, finish building, hide the ghost, then destroy the
        /// builder's GameObject after a one-second delay. If this was the primary builder, that
        /// reference is cleared too.
        /// </summary>
        public void ClearBuilder(IBuilder builder)
        {
            if (builder == null)
            {
                return;
            }
            builder.Deselect();
            builder.OnBuildingFinished();
            builder.Ghost.HideGhost(default, false);
            Destroy((builder as MonoBehaviour)?.gameObject, 1);
            if (builder == primaryBuilder)
            {
                primaryBuilder = null;
            }
        }

    }
}

/*
 * Connects the buy and bulldoze tool buttons of the building bottom bar to the
 * BuildingBottomBarPlaceable and keeps their on/off state in step with the game. SetPlaceable
 * hands the recently unlocked research items to the building buttons. The tool visuals refresh
 * after each click and whenever the construction mode, interaction mode or build mode events fire.
 * A secondary action on empty space leaves buy mode.
 */
using Game.Building;
using Game.Context;
using Game.Placeables;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class BuildingBottomBarView : BottomBarView
    {
        [Header("Ui Elements")] 
        [SerializeField] private ToggleButton buyToolButton;
        [SerializeField] private ToggleButton bulldozeToolButton;

        [SerializeField] private BuildingButtonsView buildingButtonsView;

        public ToggleButton BuyToolButton => buyToolButton;

        private BuildingBottomBarPlaceable buildingBottomBarPlaceable;
        
        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            // A model of any other type gives null here and the next line throws, so this view
            // needs a BuildingBottomBarPlaceable.
            buildingBottomBarPlaceable = model as BuildingBottomBarPlaceable;
            buildingButtonsView.SetupBuildingButtons(buildingBottomBarPlaceable.RecentlyUnlockedItems);
            // Cleared once the buttons are set up, so the same items are not passed again on the
            // next SetPlaceable.
            buildingBottomBarPlaceable.RecentlyUnlockedItems.Clear();
            UpdateActiveToolVisuals();
        }

        protected override void Awake()
        {
            base.Awake();

            Ctx.Deps.EventManager.ConstructionModeChanged += UpdateActiveToolVisuals;

            Ctx.Deps.EventManager.InteractionModeChanged += UpdateActiveToolVisuals;

            Ctx.Deps.EventManager.BuildModeOn += UpdateActiveToolVisuals;

            Ctx.Deps.EventManager.EmptySecondaryAction += OnEmptySecondaryAction;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Ctx.Deps.EventManager.ConstructionModeChanged -= UpdateActiveToolVisuals;

            Ctx.Deps.EventManager.InteractionModeChanged -= UpdateActiveToolVisuals;

            Ctx.Deps.EventManager.BuildModeOn -= UpdateActiveToolVisuals;

            Ctx.Deps.EventManager.EmptySecondaryAction -= OnEmptySecondaryAction;
        }

        private void UpdateActiveToolVisuals()
        {
            // The handlers stay subscribed until OnDestroy, so they can fire while the bar is
            // hidden; an inactive view skips the update.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // The buy tool shows only in Play mode, on levels with unrestricted building that are
            // not rush-hour levels; this line reads CurrentLevel, which must be set.
            buyToolButton.gameObject.SetActiveWithCheck(Ctx.Deps.CurrentMode == GameMode.Play && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.UnrestrictedBuildingEnabled && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != Game.Level.ScoringModel.RushHour);
            buyToolButton.SetIsOnWithoutNotify(buildingBottomBarPlaceable.InBuyMode);
            // Bulldoze shows as on only while building mode and bulldozing are both active.
            bulldozeToolButton.SetIsOnWithoutNotify(buildingBottomBarPlaceable.InBuildingMode && buildingBottomBarPlaceable.ActiveConstructionMode == IConstructionController.ConstructionMode.Bulldozing);
        }

        private void OnEmptySecondaryAction()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            // Only buy mode reacts here, and ToggleBuyTool then switches to Building.
            if(Ctx.Deps.GameController.CurrentGameMode != GameController.GameMode.Buying)
            {
                return;
            }

            buildingBottomBarPlaceable.ToggleBuyTool();
            UpdateActiveToolVisuals();
        }

        public BuildButton GetBuildButton(IBuildingItem buildingItem)
        {
            return buildingButtonsView.GetButtonFor(buildingItem);
        }

        public void BuyToolClicked()
        {
            buildingBottomBarPlaceable.ToggleBuyTool();
            UpdateActiveToolVisuals();
        }

        public void BulldozeToolClicked()
        {
            buildingBottomBarPlaceable.ToggleBulldozeTool();
            UpdateActiveToolVisuals();
        }
    }
}

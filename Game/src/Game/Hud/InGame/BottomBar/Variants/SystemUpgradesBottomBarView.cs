/*
 * Bottom-bar view that refreshes the available-stations display when it receives its placeable and
 * again whenever research completes. It subscribes to that event in Awake and unsubscribes in
 * OnDestroy.
 */
using Game.Context;
using Game.Hud.SystemUpgrades;
using Game.Placeables;
using UnityEngine;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class SystemUpgradesBottomBarView : BottomBarView
    {
        [Header("Ui Elements")]
        [SerializeField] private AvailableStationsDisplay availableStationsDisplay;

        SystemUpgradesBottomBarPlaceable systemUpgradesBottomBarPlaceable;        

        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            // This uses as, so a placeable of another type leaves the field null without throwing.
            systemUpgradesBottomBarPlaceable = model as SystemUpgradesBottomBarPlaceable;

            // The refresh is skipped before the game has loaded; the ResearchCompleted handler can
            // still refresh the display later.
            if (!Ctx.Deps.GameController.Loaded) {
                return;
            }

            availableStationsDisplay.UpdateDisplay();
        }

        protected override void Awake()
        {
            base.Awake();
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            availableStationsDisplay.UpdateDisplay();
        }
    }
}

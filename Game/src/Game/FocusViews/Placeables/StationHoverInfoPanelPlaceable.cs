/*
 * Shows a station's info panel on a canvas while the station is hovered. When placed, the panel is
 * pivoted at its bottom centre and its model scales with zoom. ConvertToInfoPanel turns the hover
 * panel into a standing info panel. That panel is anchored at the initial board position with a
 * top-centre pivot and has its scale frozen at the current size. Its owner depends on whether a
 * focus view is active.
 */
using Game.Building;
using Game.Context;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class StationHoverInfoPanelPlaceable : InfoPanelPlaceable, IFocusViewCollisionDynamicPlaceable
    {
        private readonly Station station;
        private readonly bool alignFromBottomInsteadOfTop;
        private readonly InfoPanelModel.PanelLocation panelLocation;
        private readonly Vector3 initialPosition;
        private readonly bool timeOffsetDisabled;

        public override bool UsingCanvas => true;

        public StationHoverInfoPanelPlaceable(Station station, Vector3 initialPosition,
            bool alignFromBottomInsteadOfTop = false,
            InfoPanelModel.PanelLocation panelLocation = InfoPanelModel.PanelLocation.Preferred,
            bool timeOffsetDisabled = false)
            : base("Assets/Prefabs/UI/New Blocks/In Game/Info Panels/Station Info Panel.prefab")
        {
            this.station = station;
            this.alignFromBottomInsteadOfTop = alignFromBottomInsteadOfTop;
            this.panelLocation = panelLocation;
            this.initialPosition = initialPosition;
            this.timeOffsetDisabled = timeOffsetDisabled;
        }

        public override void ConvertToInfoPanel(InfoPanelModel.PanelLocation newLocation = InfoPanelModel.PanelLocation.Board)
        {
            var infoPanel = (StationInfoPanelModel) Model;
            infoPanel.SetUseScaleToZoom(false);
            // Switches off zoom scaling and feeds the current local scale to the slider, so the
            // converted panel keeps the size it showed on hover.
            infoPanel.PanelScaleSliderChanged(BoardPlaceable.transform.localScale.x);
            GameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);

            // The converted panel aligns from the bottom whatever flag the constructor got; that
            // flag reaches only the model built in CreateModel.
            infoPanel.AlignFromBottomInsteadOfTop = true;
            infoPanel.PositionOnBoard = initialPosition;
            // Becomes owned by the focus view while one is active, otherwise by the user.
            infoPanel.Ownership = Context.Ctx.Deps.FocusViewController.IsFocusViewActive()
                ? InfoPanelModel.PanelOwnership.FocusView
                : InfoPanelModel.PanelOwnership.User;

            if (timeOffsetDisabled)
            {
                infoPanel.RemoveTimeOffsetRestriction();
            }


            // The base conversion runs last, after all model settings are in place.
            base.ConvertToInfoPanel(newLocation);
        }

        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);
            // Pivot at bottom centre, so the hover panel extends upward from the placed position.
            gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
        }

        protected override InfoPanelModel CreateModel()
        {
            // The model always starts with User ownership; ConvertToInfoPanel may change it later.
            var model = new StationInfoPanelModel(station, panelLocation, InfoPanelModel.PanelOwnership.User,
                !timeOffsetDisabled, null, null, null,
                alignFromBottomInsteadOfTop);
            model.SetUseScaleToZoom(true);
            return model;
        }
    }
}

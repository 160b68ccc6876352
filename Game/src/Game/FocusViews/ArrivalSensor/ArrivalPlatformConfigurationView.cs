/*
 * Unity view for one arrival platform entry: it binds to an ArrivalPlatformConfigurationPlaceable,
 * paints its border and indicators from that placeable's state on Refresh, and turns pointer
 * enter, exit and click into Highlight, ClearHighlight and PlatformClicked calls.
 */
using FMODUnity;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.FocusViews.ArrivalSensor
{
    public class ArrivalPlatformConfigurationView : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField]
        private Image border;
        [SerializeField]
        private GameObject defaultIndicator;
        [SerializeField]
        private GameObject anyPassIndicator;

        private ArrivalPlatformConfigurationPlaceable placeable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws if a different placeable type is bound, so this view must only be
            // paired with ArrivalPlatformConfigurationPlaceable.
            this.placeable = (ArrivalPlatformConfigurationPlaceable)placeable;
        }

        public override void Refresh()
        {
            base.Refresh();

            // The border follows hovering, because the placeable's Highlighted setter triggers
            // this refresh.
            border.color = placeable.Highlighted ? Ctx.Deps.Colors.HighlightedColor : Ctx.Deps.Colors.ContentPanelBorderColor;
            defaultIndicator.SetActiveWithCheck(placeable.Default);
            anyPassIndicator.SetActiveWithCheck(placeable.Passing);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            placeable.Highlight();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            placeable.ClearHighlight();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            placeable.PlatformClicked();
        }
    }
}

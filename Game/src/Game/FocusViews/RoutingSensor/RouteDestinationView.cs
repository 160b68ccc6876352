/*
 * Canvas view for a RouteDestinationPlaceable. Reachable destinations show an add-station toggle
 * and unreachable ones show only a remove button, and every click or pointer event is passed
 * straight to the placeable.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.FocusViews.RoutingSensor
{
    public class RouteDestinationView : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler
    {
        private RouteDestinationPlaceable placeable;

        [SerializeField]
        private ToggleButton AddStationButton;

        [SerializeField]
        private NormalButton RemoveButton;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            this.placeable = (RouteDestinationPlaceable) placeable;
            // Exactly one of the two buttons is visible, chosen once when the placeable is set.
            AddStationButton.gameObject.SetActive(this.placeable.Reachable);
            RemoveButton.gameObject.SetActive(!this.placeable.Reachable);
        }

        public override void Refresh()
        {
            // Called through the placeable's AddingStations setter, so the toggle mirrors the
            // model without user input.
            AddStationButton.SetIsOnWithoutNotify(placeable.AddingStations);
        }

        public void AddClicked()
        {
            placeable.AddClicked(AddStationButton.IsOn);
        }

        public void RemoveClicked()
        {
            placeable.RemoveClicked();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            placeable.HighlightPath();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            placeable.ClearHighlight();
        }
    }
}

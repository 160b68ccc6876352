/*
 * Canvas view for one configurable route. It sends hover enter and exit to the route placeable so
 * it can toggle its highlight, and forwards button clicks to the placeable's SelectClicked. A
 * reachable route shows a toggle that sets RelayTo. An unreachable one shows only a remove button,
 * which clears RelayTo.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Building.RelaySensor.FocusView
{
	public class ConfigurableRouteView : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private UIElements.ToggleButton SelectButton;
		[SerializeField] private UIElements.NormalButton RemoveButton;

		private ConfigurableRoutePlaceable placeable;

		public override void SetPlaceable(IPlaceable placeable)
		{
			base.SetPlaceable(placeable);
			this.placeable = (ConfigurableRoutePlaceable) placeable;

			SelectButton.gameObject.SetActive(this.placeable.Reachable);
			RemoveButton.gameObject.SetActive(!this.placeable.Reachable);
		}

		public override void Refresh()
		{
			// Syncs the toggle without notifying listeners, so a refresh does not fire
			// SelectClicked again.
			SelectButton.SetIsOnWithoutNotify(placeable.Chosen);
		}

		public void SelectClicked()
		{
			placeable.SelectClicked(SelectButton.IsOn);
		}

		public void RemoveClicked()
		{
			// Same as switching the toggle off; for an unreachable route this clears RelayTo and
			// destroys the placeable.
			placeable.SelectClicked(false);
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

/*
 * Wraps a navigable UI element as a Selectable and forwards select, deselect, submit and cancel to
 * one of several component types picked by elementToNavigate. Before forwarding, it fires its own
 * UnityEvents. Submit and cancel come from shared input actions rather than the event system, so
 * every instance filters them down to the one that is currently selected. Awake makes the
 * subscriptions and OnDestroy removes them. Directional lookups prefer an explicit override, then
 * a per-direction block, then Unity's normal navigation. isHighlighted records selection and hover
 * so that tab switches can cancel the element that was active.
 */
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UIElements
{
	public class NavigationUI : Selectable
	{
		/// <summary>
		/// Chooses which serialized component field receives forwarded calls. That field must be
		/// assigned, except for MapItem, whose two fields are both null-checked.
		/// </summary>
		public UIElementType elementToNavigate;

		/// <summary>
		/// A non-null explicit target in a direction wins even when that direction's prevent flag
		/// is set.
		/// </summary>
		[Header("(Optional) Explicit navigation override")]
		[SerializeField] private Selectable explicitSelectableOnUp;

		[SerializeField] private Selectable explicitSelectableOnDown;
		[SerializeField] private Selectable explicitSelectableOnLeft;
		[SerializeField] private Selectable explicitSelectableOnRight;
		/// <summary>
		/// A prevent flag makes the lookup return null when no explicit target is set, so
		/// navigation stops at this element in that direction.
		/// </summary>
		[SerializeField] private bool preventNavigationUp;
		[SerializeField] private bool preventNavigationDown;
		[SerializeField] private bool preventNavigationLeft;
		[SerializeField] private bool preventNavigationRight;

		[Header("Components to select")]
		[SerializeField] private CustomButton customButton;

		[SerializeField] private SortingButton sortingButton;
		[SerializeField] private MapItemBase<LevelDefinition> mapItemLevel;
		[SerializeField] private MapItemBase<StorageController.SaveFile> mapItemSave;
		[SerializeField] private TextButton textButton;
		[SerializeField] private ObjectButton objectButton;

		[Header("Events")]
		[SerializeField]
		private UnityEvent onSelect;

		[SerializeField] private UnityEvent onDeselect;
		[SerializeField] private UnityEvent onSubmit;
		[SerializeField] private UnityEvent onCancel;

		/// <summary>
		/// Set true by select, submit and pointer enter, and false by deselect, cancel and pointer
		/// exit. DeselectItem reads it on tab switches.
		/// </summary>
		private bool isHighlighted;

		protected override void Awake()
		{
			base.Awake();
			// Every NavigationUI subscribes to the same actions, so each handler has to work out
			// whether it is the intended receiver.
			Ctx.Deps.InputActions.UIEvents.Submit.performed += OnSubmit;
			Ctx.Deps.InputActions.UIEvents.Cancel.performed += OnCancel;

			Ctx.Deps.EventManager.ResumeNavigation += OnResumeNavigation;
			Ctx.Deps.EventManager.MenuTabSwitched += DeselectItem;
			Ctx.Deps.EventManager.MenuSubTabSwitched += DeselectItem;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// These unsubscriptions mirror Awake, so shared delegates stop calling into destroyed
			// elements.
			Ctx.Deps.InputActions.UIEvents.Submit.performed -= OnSubmit;
			Ctx.Deps.InputActions.UIEvents.Cancel.performed -= OnCancel;

			Ctx.Deps.EventManager.ResumeNavigation -= OnResumeNavigation;
			Ctx.Deps.EventManager.MenuTabSwitched -= DeselectItem;
			Ctx.Deps.EventManager.MenuSubTabSwitched -= DeselectItem;
		}

		public override Selectable FindSelectableOnUp()
		{
			// With no explicit target: if the flag is set the result is null, otherwise it is
			// whatever the base Selectable navigation finds.
			return explicitSelectableOnUp ?? (preventNavigationUp ? null : base.FindSelectableOnUp());
		}

		public override Selectable FindSelectableOnDown()
		{
			return explicitSelectableOnDown ?? (preventNavigationDown ? null : base.FindSelectableOnDown());
		}

		public override Selectable FindSelectableOnLeft()
		{
			return explicitSelectableOnLeft ?? (preventNavigationLeft ? null : base.FindSelectableOnLeft());
		}

		public override Selectable FindSelectableOnRight()
		{
			return explicitSelectableOnRight ?? (preventNavigationRight ? null : base.FindSelectableOnRight());
		}

		private void OnResumeNavigation(GameObject gameObjectToSelect)
		{
			// activeSelf checks only this object's own flag, not whether its parents are active.
			if (!gameObject.activeSelf)
				return;

			if (gameObjectToSelect != null && gameObjectToSelect == gameObject)
				OnSelect(null);
		}

		private void OnSubmit(InputAction.CallbackContext callbackContext)
		{
			if (!gameObject.activeSelf)
				return;

			// Only the element the event system has selected acts on the shared submit action.
			if (EventSystem.current.currentSelectedGameObject != gameObject)
				return;

			// Submit is blocked while navigation is not possible, but cancel has no such check.
			if (!Ctx.Deps.InputController.NavigationPossible)
				return;

			// The element's own event fires first, then the wrapped component's handler runs.
			onSubmit.Invoke();

			isHighlighted = true;

			switch (elementToNavigate)
			{
				case UIElementType.CustomButton:
					customButton.OnSubmit(callbackContext);
					break;

				case UIElementType.SortingButton:
					sortingButton.OnSubmit(callbackContext);
					break;

				case UIElementType.MapItem:
					// Both map item fields are tried, so whichever one is assigned receives the
					// call.
					mapItemLevel?.OnSubmit(callbackContext);
					mapItemSave?.OnSubmit(callbackContext);
					break;

				case UIElementType.TextButton:
					textButton.OnSubmit(callbackContext);
					break;

				case UIElementType.ObjectButton:
					objectButton.OnSubmit(callbackContext);
					break;

				case UIElementType.EventsOnly:
					break;
			}
        }

		private void OnCancel(InputAction.CallbackContext callbackContext)
		{
			if (!gameObject.activeSelf)
				return;

			if (EventSystem.current.currentSelectedGameObject != gameObject)
				return;

			// The cancel path also runs for DeselectItem, which passes an empty callback context.
			onCancel.Invoke();
			isHighlighted = false;

			switch (elementToNavigate)
			{
				case UIElementType.CustomButton:
					customButton.OnCancel(callbackContext);
					break;

				case UIElementType.SortingButton:
					sortingButton.OnCancel(callbackContext);
					break;

				case UIElementType.MapItem:
					mapItemLevel?.OnCancel(callbackContext);
					mapItemSave?.OnCancel(callbackContext);
					break;

				case UIElementType.TextButton:
					textButton.OnCancel(callbackContext);
					break;

				case UIElementType.ObjectButton:
					objectButton.OnCancel(callbackContext);
					break;

				case UIElementType.EventsOnly:
					break;
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			// When navigation is not possible, even base.OnSelect is skipped, so no visual
			// selection state or onSelect event happens.
			if (!Ctx.Deps.InputController.NavigationPossible)
				return;

			base.OnSelect(eventData);
			onSelect.Invoke();
			isHighlighted = true;

			// A mouse selection still fires onSelect and sets isHighlighted, but the wrapped
			// component does not receive it.
			if (eventData is ExtendedPointerEventData extendedPointerEventData && extendedPointerEventData.device.name == "Mouse")
				return;

			switch (elementToNavigate)
			{
				case UIElementType.CustomButton:
					customButton.OnSelect(eventData);
					break;

				case UIElementType.SortingButton:
					sortingButton.OnSelect(eventData);
					break;

				case UIElementType.MapItem:
					mapItemLevel?.OnSelect(eventData);
					mapItemSave?.OnSelect(eventData);
					break;

				case UIElementType.TextButton:
					textButton.OnSelect(eventData);
					break;
				case UIElementType.ObjectButton:
					objectButton.OnSelect(eventData);
					break;
				case UIElementType.EventsOnly:
					break;
			}
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			// Deselect is always processed, whether or not navigation is currently possible.
			base.OnDeselect(eventData);
			isHighlighted = false;
			onDeselect.Invoke();

			switch (elementToNavigate)
			{
				case UIElementType.CustomButton:
					customButton.OnDeselect(eventData);
					break;

				case UIElementType.SortingButton:
					sortingButton.OnDeselect(eventData);
					break;

				case UIElementType.MapItem:
					mapItemLevel?.OnDeselect(eventData);
					mapItemSave?.OnDeselect(eventData);
					break;

				case UIElementType.TextButton:
					textButton.OnDeselect(eventData);
					break;
				case UIElementType.ObjectButton:
					objectButton.OnDeselect(eventData);
					break;
				case UIElementType.EventsOnly:
					break;
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			isHighlighted = true;
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			isHighlighted = false;
		}

		/// <summary>
		/// Runs on menu tab and sub-tab switches. Because OnCancel also requires this object to be
		/// the current selection, an element that is only hovered does nothing.
		/// </summary>
		private void DeselectItem()
		{
			if (!gameObject.activeSelf)
				return;

			if (isHighlighted)
				OnCancel(new InputAction.CallbackContext());
		}

		/// <summary>
		/// Only the four cardinal directions are stored. MoveDirection.None changes nothing.
		/// </summary>
		public void SetExplicitNavigationOverride(Selectable selectionOverride, MoveDirection direction)
		{
			switch (direction)
			{
				case MoveDirection.Left:
					explicitSelectableOnLeft = selectionOverride;
					break;
				case MoveDirection.Right:
					explicitSelectableOnRight = selectionOverride;
					break;
				case MoveDirection.Up:
					explicitSelectableOnUp = selectionOverride;
					break;
				case MoveDirection.Down:
					explicitSelectableOnDown = selectionOverride;
					break;
			}
		}
		/// <summary>
		/// The default of None clears all four overrides at once.
		/// </summary>
		public void ResetExplicitNavigationOverride(MoveDirection direction = MoveDirection.None)
		{
			switch (direction)
			{
				case MoveDirection.Left:
					explicitSelectableOnLeft = null;
					break;
				case MoveDirection.Right:
					explicitSelectableOnRight = null;
					break;
				case MoveDirection.Up:
					explicitSelectableOnUp = null;
					break;
				case MoveDirection.Down:
					explicitSelectableOnDown = null;
					break;
				case MoveDirection.None:
					explicitSelectableOnLeft = null;
					explicitSelectableOnRight = null;
					explicitSelectableOnUp = null;
					explicitSelectableOnDown = null;
					break;
			}
		}
	}
}

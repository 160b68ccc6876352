/*
 * Contract for navigable UI items: submit and cancel arrive as input-action callbacks, while
 * select and deselect arrive as event-system events.
 */
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UIElements
{
    public interface INavigationItem
    {
        public void OnSubmit(InputAction.CallbackContext callbackContext);
        public void OnCancel(InputAction.CallbackContext callbackContext);
        public void OnSelect(BaseEventData eventData);
        public void OnDeselect(BaseEventData eventData);
    }
}

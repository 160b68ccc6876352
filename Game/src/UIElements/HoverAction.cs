/*
 * Turns the event system's pointer enter and exit callbacks into three UnityEvents that can be
 * assigned in the inspector. While the pointer stays over the object, the hovering event fires on
 * every UI update tick.
 */
using UnityEngine;
using Game.Configuration;
using Game.Context;
using Game.Controller;
using static Game.Context.Ctx;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UIElements
{
    [System.Serializable] public class AssignableEvent : UnityEvent { }

    public class HoverAction : AbstractUiView, IPointerEnterHandler, IPointerExitHandler
    {
        public AssignableEvent OnPointerEnterAction;
        public AssignableEvent OnPointerExitAction;
        public AssignableEvent OnPointerHoveringAction;

        private bool pointerOverObject = false;

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEnterAction.Invoke();
            pointerOverObject = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnPointerExitAction.Invoke();
            pointerOverObject = false;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            // The flag is set only after the enter event has run, so the first hovering call comes
            // on the next update after entry. It stops as soon as exit clears the flag.
            if (pointerOverObject)
            {
                OnPointerHoveringAction.Invoke();
            }
        }
    }
}

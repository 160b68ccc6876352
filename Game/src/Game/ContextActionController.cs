/*
 * Shows configure hints on the context-action cursor while the pointer is over an interactable
 * that has a configuration. Awake builds two context actions, for the Configure and
 * ConfigureAlternative inputs, both labelled with the keybind_Configure string, and hover events
 * register or unregister them. Registration only reaches the cursor once Clear has created one,
 * and only while cursor hints are enabled in player settings; otherwise calls are dropped.
 */
using System.Collections;
using Game.Board;
using Game.Hud.ContextActions;
using Game.Hud.InGame;
using Game.Hud.InGame.BottomBar;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game
{
    public class ContextActionController : Controller.AbstractController, IContextActionController
    {
        private ContextActionsCursorPlaceable contextActionsCursor;
        private ContextAction interactableConfigureAction;
        private ContextAction interactableConfigureAlternativeAction;
        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake and removed in OnDestroy, so hover events are handled for the
            // component's whole lifetime, even while it is disabled.
            Deps.EventManager.InteractableElementHovered += InteractableElementHovered;
            interactableConfigureAction = new ContextAction(
                InputActionReference.Create(Deps.InputActions.GameControls.Configure),
                new CachedLocalizedString(
                    Deps.LocalizationController.UiTableReference, 
                    "keybind_Configure"),false
            );
            interactableConfigureAlternativeAction= new ContextAction(
                InputActionReference.Create(Deps.InputActions.GameControls.ConfigureAlternative),
                new CachedLocalizedString(
                    Deps.LocalizationController.UiTableReference, 
                    "keybind_Configure"),false
            );
        }

        private void OnDestroy()
        {
            contextActionsCursor?.Destroy();
            Deps.EventManager.InteractableElementHovered -= InteractableElementHovered;
        }

        private void InteractableElementHovered(IInteractable interactable)
        {
            // A null interactable means nothing is hovered, so both hints are withdrawn.
            if (interactable is null) {
                UnregisterContextAction(interactableConfigureAction);
                UnregisterContextAction(interactableConfigureAlternativeAction);
                return;
            }

            // No hints are added while a focus view is open or for interactables without a
            // configuration.
            if (Deps.FocusViewController.IsFocusViewActive()) return;
            if (!interactable.HasConfiguration)
                return;

            RegisterContextAction(interactableConfigureAction);

            // A negative binding index means the alternative action has no binding in the current
            // control scheme, so its hint is left out.
            if(interactableConfigureAlternativeAction.InputActionReference.action.GetBindingIndex(Deps.InputController.CurrentControlScheme) >= 0)
                RegisterContextAction(interactableConfigureAlternativeAction);
        }

        public void RegisterContextAction(ContextAction contextAction)
        {
            // Actions registered while hints are off or before a cursor exists are not queued, so
            // they do not appear later.
            if(!PlayerSettings.GetCursorHintsEnabled() || contextActionsCursor == null) 
                return;
            contextActionsCursor.RegisterContextAction(contextAction);
        }
    
        public void UnregisterContextAction(ContextAction contextAction)
        {
            if(contextActionsCursor == null) return;
            contextActionsCursor.UnregisterContextAction(contextAction);
        }

        public void Clear()
        {
            // With the field null, Register and Unregister calls do nothing until the delayed
            // coroutine assigns the new cursor.
            contextActionsCursor?.Destroy();
            contextActionsCursor = null;
            StartCoroutine(PlaceContextActionCursorDelayed());

        }

        /// <summary>
        /// Places a new context action cursor at the end of the frame instead of right away,
        /// so that context actions unregistered in the meantime are not left behind.
        /// </summary>
        private IEnumerator PlaceContextActionCursorDelayed()
        {
            yield return new WaitForEndOfFrame();
            contextActionsCursor = new ContextActionsCursorPlaceable();
            // The new cursor is assigned before placement starts, so registrations reach it from
            // this point on.
            Deps.PlaceableController.PlaceCoroutine(contextActionsCursor);
        }
    }
}

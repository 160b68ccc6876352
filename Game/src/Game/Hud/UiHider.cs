/*
 * Toggles the visibility of the HUD from two input actions: one for the whole UI and one for the
 * bottom panel. Both actions are ignored while an input box has focus. Hiding fades the two canvas
 * groups out and blocks interaction and raycasts on them, on the extra listed groups and on child
 * raycasters. Showing reverses all of this. allUIShown holds the requested state, so the fades can
 * be reapplied after a tween-kill event. Separately, the modal-focus methods switch a listed set
 * of canvases and their raycasters off and back on.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Hud {
    public class UiHider : MonoBehaviour {
        /// <summary>
        /// Requested state of the full-UI toggle; it is independent of the bottom panel.
        /// </summary>
        bool allUIShown = true;

        [SerializeField, Header("Visibility toggle elements")]
        private CanvasGroup canvasOldScale;
        [SerializeField]
        private CanvasGroup canvasNewScale;
        [SerializeField]
        private List<CanvasGroup> interactionDisabledWhenHidden;

        [SerializeField, Header("UI Elements")]
        private Panels.VisibilityPanel bottomUI;

        [SerializeField]
        private List<ToggledElementsForFocus> toggledCanvassesForModalFocus;
        /// <summary>
        /// A canvas and its raycaster, switched off together while a focused modal is open.
        /// </summary>
        [Serializable]
        struct ToggledElementsForFocus {
            public Canvas canvas;
            public GraphicRaycaster graphicRaycaster;
        }

        void OnEnable() {
            // Each subscription here is removed in OnDisable, so handlers do not pile up across
            // enable cycles.
            Ctx.Deps.InputActions.UiControls.HideUi.performed += ToggleAllUi;
            Ctx.Deps.InputActions.UiControls.HideBottomUi.performed += ToggleBottomUi;
            Ctx.Deps.EventManager.TweensKilled += OnTweensKilled;
        }

        void OnDisable() {
            Ctx.Deps.InputActions.UiControls.HideUi.performed -= ToggleAllUi;
            Ctx.Deps.InputActions.UiControls.HideBottomUi.performed -= ToggleBottomUi;
            Ctx.Deps.EventManager.TweensKilled -= OnTweensKilled;
        }

        void ToggleAllUi(InputAction.CallbackContext obj) {
            // Key presses are ignored while typing in an input box.
            if (InputControl.InputController.IsInputBoxFocused())
                return;
            if (allUIShown) {
                HideAllUI();
            } else {
                ShowAllUI();
            }
        }

        void ToggleBottomUi(InputAction.CallbackContext obj) {
            if (InputControl.InputController.IsInputBoxFocused())
                return;
            if (bottomUI.IsShown()) {
                HideBottom();
            } else {
                ShowBottom();
            }
        }

        void OnTweensKilled() {
            // Restarts the fade toward the current state, so a fade whose tween was killed does
            // not stay half transparent.
            if (allUIShown)
                ShowAllUI();
            else
                HideAllUI();
        }

        public void HideAllUI() {
            canvasOldScale.DOFade(0, 0.3f).Play();
            // Interaction and raycasts go off immediately, while the alpha fades out over 0.3
            // seconds.
            canvasOldScale.interactable = canvasOldScale.blocksRaycasts = false;
            canvasNewScale.DOFade(0, 0.3f).Play();
            canvasNewScale.interactable = canvasNewScale.blocksRaycasts = false;
            interactionDisabledWhenHidden.ForEach(item => item.interactable = item.blocksRaycasts = false);
            allUIShown = false;
            DisableRaycastsAllUI();
        }

        public void ShowAllUI() {
            canvasOldScale.DOFade(1, 0.3f).Play();
            canvasOldScale.interactable = canvasOldScale.blocksRaycasts = true;
            canvasNewScale.DOFade(1, 0.3f).Play();
            canvasNewScale.interactable = canvasNewScale.blocksRaycasts = true;
            // A group is only made interactive again if it is fully opaque. Example: a group at
            // alpha 0.5 stays non-interactive and lets raycasts through.
            interactionDisabledWhenHidden.ForEach(item => item.interactable = item.blocksRaycasts = item.alpha == 1);
            allUIShown = true;
            EnableRaycastsAllUI();
        }

        public void HideBottom() {
            bottomUI.Hide();
        }

        public void ShowBottom() {
            bottomUI.Show();
        }

        public void EnableModalFocus() {
            toggledCanvassesForModalFocus.ForEach(toggledElement => {
                toggledElement.canvas.enabled = false;
                toggledElement.graphicRaycaster.enabled = false;
            });
        }

        public void DisableModalFocus() {
            // Restores the canvases only when no focused modal remains open.
            if (Ctx.Deps.UI.ModalDialog.ModalsWithFocusOpen())
                return;
            toggledCanvassesForModalFocus.ForEach(toggledElement => {
                toggledElement.canvas.enabled = true;
                toggledElement.graphicRaycaster.enabled = true;
            });
        }

        void DisableRaycastsAllUI() {
            // GetComponentsInChildren without includeInactive skips raycasters on inactive
            // objects, so those are left untouched.
            foreach (var gr in GetComponentsInChildren<GraphicRaycaster>())
                gr.enabled = false;
        }

        void EnableRaycastsAllUI() {
            foreach (var gr in GetComponentsInChildren<GraphicRaycaster>())
                gr.enabled = true;
        }
    }
}

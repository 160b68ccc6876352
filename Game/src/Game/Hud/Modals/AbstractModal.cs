/*
 * Base behaviour for modal dialogs. Show pauses time if asked, places the canvas above or below
 * the main menu, plays a sound and activates the content. It also hands input navigation to the
 * modal and starts coroutines that hide other UI, add an overlay and mute button shortcuts for a
 * frame. Hide gives navigation back, plays the close sound and runs DestroyLate. DestroyLate
 * resumes time when no other modal stays open, then at the end of the frame hides content and
 * overlay, restores UI and controls and destroys the object. Board clears and main menu visibility
 * changes arrive as events, subscribed only while the component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Game.Hud.Modals
{
    public abstract class AbstractModal : MonoBehaviour
    {
        public GameObject Content;
        public Selectable FirstSelected;
        public Canvas Canvas;

        [Space]
        public EventReference OpenSound;
        public EventReference CloseSound;
        [Space]
        public OverlayController.OverlayType OverlayType;
        public bool ShownOverMainMenu;
        public bool PreventsEscape;
        public bool ClosableWithEscape;
        public bool PreventsClosingMainMenu;
        public bool MultipleInstancesPossible;
        public bool HideOtherUIForFocus = false;
        public bool NoNavigationOnlyKeybinds = false;

        [Space]
        [SerializeField] private bool useCustomSortingOrder = false;
        /// <summary>
        /// Used only while the main menu is hidden or the modal is not set to show over it; it
        /// defaults to the under-menu order.
        /// </summary>
        [SerializeField] private int customSortingOrder = UnderMenuSortingOrder;

        public bool PauseTimeWhenShown = true;

        /// <summary>
        /// Object that had focus when the modal opened, restored in Hide; it is never cleared, so
        /// if nothing was selected at a later Show the previous value is reused.
        /// </summary>
        private GameObject selectedBeforeModal;
        /// <summary>
        /// Buttons whose assigned-action listening was switched off while opening and switched back
        /// on a frame later; Hide switches them off again.
        /// </summary>
        private List<CustomButton> buttonsWithListenersEnabled = new List<CustomButton>();

        /// <summary>
        /// A higher sorting order draws the canvas on top, so OverMenuSortingOrder places a modal
        /// above the main menu and UnderMenuSortingOrder below it.
        /// </summary>
        protected const int UnderMenuSortingOrder = 13;
        protected const int OverMenuSortingOrder = 25;

        protected virtual void Awake()
        {
            // The modal starts hidden; Show activates the content, and IsShown and the escape
            // checks read its active state.
            Content.SetActive(false);
            if (FirstSelected == null)
                Debug.LogWarning("FirstSelected not assigned, navigation will most likely not focus on modal");
            // Falls back to a Canvas on the same object when none is assigned.
            if (Canvas == null)
                Canvas = GetComponent<Canvas>();
        }

        protected virtual void OnEnable()
        {
            // Subscribed on enable and removed on disable, so a disabled or destroyed modal
            // receives no board or menu events.
            Game.Context.Ctx.Deps.EventManager.BoardCleared += BoardCleared;
            Game.Context.Ctx.Deps.EventManager.MainMenuVisibilityChanged += OnMainMenuVisibilityChanged;
        }

        protected virtual void OnDisable()
        {
            Game.Context.Ctx.Deps.EventManager.BoardCleared -= BoardCleared;
            Game.Context.Ctx.Deps.EventManager.MainMenuVisibilityChanged -= OnMainMenuVisibilityChanged;
        }

        protected virtual void BoardCleared()
        {
            // Clearing the board tears down any open modal the same way closing does. Every modal
            // closes together, so time is resumed here rather than waiting for the others to hide.
            Game.Context.Ctx.Deps.GameControllers?.TimeController.ResumeTime();
            StartCoroutine(DestroyLate());
        }

        protected virtual void OnMainMenuVisibilityChanged(bool shown)
        {
            if (shown)
            {
                // With the menu visible only ShownOverMainMenu modals go above it; once it hides,
                // the custom order applies again if enabled.
                Canvas.sortingOrder = ShownOverMainMenu ? OverMenuSortingOrder : UnderMenuSortingOrder;
            } else {
                Canvas.sortingOrder = useCustomSortingOrder ? customSortingOrder : UnderMenuSortingOrder;
            }
        }

        public virtual void Show()
        {
            if (PauseTimeWhenShown)
                Game.Context.Ctx.Deps.GameControllers?.TimeController.PauseTime();
            Canvas.overrideSorting = true;
            // Reads as a nested choice: ShownOverMainMenu with the menu shown gives 25, otherwise
            // the custom order if enabled, else 13. Example: ShownOverMainMenu true, menu hidden
            // and no custom order gives 13.
            Canvas.sortingOrder = ShownOverMainMenu && Game.Context.Ctx.Deps.MenuController.MainMenuShown ? OverMenuSortingOrder : useCustomSortingOrder ? customSortingOrder : UnderMenuSortingOrder;
            // Runs as a coroutine so that hiding the system upgrades panel can take a frame before
            // modal focus is enabled.
            StartCoroutine(HideUIAndSetOverlayDelayed());
            // The open sound plays only when an event is assigned.
            if (!OpenSound.IsNull)
            {
                RuntimeManager.PlayOneShot(OpenSound);
            }

            gameObject.SetActive(true);
            Content.SetActive(true);
            // Keeps the modal's shortcut buttons from listening during the frame it opens in.
            StartCoroutine(EnableButtonListenersAfterShow());
            // The focus to restore on Hide comes from the event system's current selection first,
            // then from the input controller's last selection.
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                selectedBeforeModal = EventSystem.current.currentSelectedGameObject;
            }
            else if (Game.Context.Ctx.Deps.InputController.LastSelected != null)
            {
                selectedBeforeModal = Game.Context.Ctx.Deps.InputController.LastSelected;
            }
            Debug.Log("Selected before: " + selectedBeforeModal?.name + " changing selection: " + EventSystem.current.alreadySelecting);

            // Without a FirstSelected the navigation state is left as it was.
            if (FirstSelected == null)
                return;
            if (!FirstSelected.enabled)
                Debug.LogWarning("First selected is not enabled");

            // Keybind-only modals mark navigation as blocked and select nothing; all others enable
            // modal navigation and focus FirstSelected.
            if (NoNavigationOnlyKeybinds)
            {
                Game.Context.Ctx.Deps.InputController.ModalPreventingNavigation = true;
                Game.Context.Ctx.Deps.InputController.SetNavigationIfActive(null);
            }
            else
            {
                Game.Context.Ctx.Deps.InputController.EnableNavigationForModal();
                Game.Context.Ctx.Deps.InputController.SetNavigationIfActive(FirstSelected.gameObject);
            }
        }

        public virtual void Hide()
        {
            // Stops the shortcut listeners before teardown and clears the navigation block from
            // Show, whether or not this modal set it.
            buttonsWithListenersEnabled.ForEach(button => button.ListenToAssignedAction = false);

            Game.Context.Ctx.Deps.InputController.ModalPreventingNavigation = false;
            Game.Context.Ctx.Deps.InputController.StashHighlighter();
            Game.Context.Ctx.Deps.InputController.DisableNavigationForModal();
            Game.Context.Ctx.Deps.InputController.SetNavigationIfActive(selectedBeforeModal);

            RuntimeManager.PlayOneShot(CloseSound);
            StartCoroutine(DestroyLate());
        }

        private IEnumerator HideUIAndSetOverlayDelayed()
        {
            if (HideOtherUIForFocus)
            {
                Game.Context.Ctx.Deps.InputController.DisableControls();
                // When the upgrades panel is open it is hidden first, and one frame passes before
                // modal focus is enabled.
                if (Game.Context.Ctx.Deps.MenuController.SystemUpgradesShown)
                {
                    Game.Context.Ctx.Deps.MenuController.HideSystemUpgrades();
                    yield return null;
                }
                Game.Context.Ctx.Deps.UI.UiHider.EnableModalFocus();
            }
            // The fade overlay is told whether the modal sits over the main menu; any other
            // overlay type shows nothing.
            switch (OverlayType)
            {
                case OverlayController.OverlayType.Fade:
                    Game.Context.Ctx.Deps.OverlayController.ShowOverlay(ShownOverMainMenu);
                    break;
                case OverlayController.OverlayType.Blur:
                    Game.Context.Ctx.Deps.OverlayController.ShowBlurOverlay();
                    break;
            }
        }

        private IEnumerator EnableButtonListenersAfterShow()
        {
            buttonsWithListenersEnabled = new List<CustomButton>();
            // Includes inactive children. Only buttons that were already listening are collected,
            // muted for one frame and then unmuted, so buttons set not to listen stay off.
            GetComponentsInChildren<CustomButton>(true).ToList().ForEach(button =>
            {
                if (button.ListenToAssignedAction)
                {
                    buttonsWithListenersEnabled.Add(button);
                    button.ListenToAssignedAction = false;
                }
            });

            yield return null;

            buttonsWithListenersEnabled.ForEach(button => button.ListenToAssignedAction = true);
        }

        public IEnumerator DestroyLate()
        {
            // resumes time only when no other modal will remain open when this is closed
            if (!Game.Context.Ctx.Deps.UI.ModalDialog.AnyOtherModalOpen(this))
            {
                Game.Context.Ctx.Deps.GameControllers?.TimeController.ResumeTime();
            }

            // Waits until the frame ends before hiding content and overlays; time was already
            // handled above.
            yield return new WaitForEndOfFrame();
            Content.SetActive(false);
            switch (OverlayType)
            {
                case OverlayController.OverlayType.Fade:
                    Game.Context.Ctx.Deps.OverlayController.HideOverlay();
                    break;
                case OverlayController.OverlayType.Blur:
                    Game.Context.Ctx.Deps.OverlayController.HideBlurOverlay();
                    break;
            }

            // Undoes the focus mode and control lock applied in HideUIAndSetOverlayDelayed.
            if (HideOtherUIForFocus)
            {
                Game.Context.Ctx.Deps.UI.UiHider.DisableModalFocus();
                Game.Context.Ctx.Deps.InputController.EnableControls();
            }
            // Destroys the whole GameObject unless its content is active at this point.
            if (!IsShown())
            {
                Destroy(gameObject);
            }
        }

        public bool IsBlockingEscape()
        {
            // Escape is blocked only while the content is active.
            return Content.activeSelf && PreventsEscape;
        }

        public bool IsShown() => Content.activeSelf;

        public bool CanBeClosedWithEscape()
        {
            return Content.activeSelf && ClosableWithEscape;
        }

        public void ShakeModal()
        {
            // DOComplete finishes any running tween on the transform first so shakes do not stack;
            // the shake lasts 0.5 s with strength 10, vibrato 10, randomness 90, no snapping and
            // fading out.
            transform.DOComplete();
            transform.DOShakePosition(0.5f, 10, 10, 90, false, true).Play();
        }
    }
}

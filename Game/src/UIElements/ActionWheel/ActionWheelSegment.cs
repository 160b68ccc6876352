/*
 * One wedge of the action wheel. SetAction stores an action and three callbacks, and passes the
 * action and click callback on to its ConstructionActionView. Unity pointer events then highlight
 * the wedge and forward hover, exit and click to the stored callbacks. Because of
 * ExecuteInEditMode, Awake and OnDisable also run in the editor.
 */
using DG.Tweening;
using FMODUnity;
using Game.Building;
using Game.Hud.ContextActions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIElements.ActionWheel
{
    [ExecuteInEditMode]
    public class ActionWheelSegment : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] protected Game.Configuration.ColorsProfile DefaultColors;

        [SerializeField] protected Image Background;
        [SerializeField] protected TextMeshProUGUI Icon;
        [SerializeField] protected Image Bar;
        [SerializeField] protected KeybindIcon keybindIcon;
        [SerializeField] protected ConstructionActionView constructionActionView;

        [SerializeField] protected EventReference HoverSound;
        [SerializeField] protected EventReference ClickSound;

        /// <summary>
        /// All three callbacks stay null until SetAction runs; only the exit path checks for null.
        /// </summary>
        private ConstructionActionView.ConstructionActionCallback clickCallback;
        private MouseEnterCallback mouseEnterCallback;
        private MouseExitCallback mouseExitCallback;
        private IExecutableAction action;

        private void Awake()
        {
            // Pointer hits register only where the sprite's alpha is at least 0.8, so the
            // transparent parts of the wedge's rectangle do not catch hovers or clicks.
            Background.alphaHitTestMinimumThreshold = 0.8f;
            Bar.enabled = false;
            Background.color = Game.Context.Ctx.Deps.Colors.ContentPanelColor;
            Icon.color = Game.Context.Ctx.Deps.Colors.ContentDefaultColor;
        }

        private void OnDisable()
        {
            // Resets the highlight and hides the wheel's panels when a segment is turned off while
            // hovered, for instance when Refresh hides unused segments.
            OnPointerExit(null);
        }

        public void SetAction(IExecutableAction action, ConstructionActionView.ConstructionActionCallback clickCallback, MouseEnterCallback mouseEnterCallback, MouseExitCallback mouseExitCallback)
        {
            this.clickCallback = clickCallback;
            this.mouseEnterCallback = mouseEnterCallback;
            this.mouseExitCallback = mouseExitCallback;
            this.action = action;

            // This changes the shared action object itself: a primary-action binding is cleared so
            // that no keybind icon is shown for it.
            if (action.InputAction == Game.Context.Ctx.Deps.InputActions.GameControls.PrimaryAction)
            {
                action.InputAction = null;
            }

            constructionActionView.SetAction(action, clickCallback);

            if (action.FontIcon != null)
            {
                Icon.text = action.FontIcon;
                Icon.gameObject.SetActive(true);
            }
            else
            {
                Icon.gameObject.SetActive(false);
            }

            // The keybind icon shows only when a non-primary binding remains after the clearing
            // above.
            keybindIcon.gameObject.SetActive(action.InputAction != null && action.InputAction != Game.Context.Ctx.Deps.InputActions.GameControls.PrimaryAction);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Background.color = Game.Context.Ctx.Deps.Colors.SurfaceMetalColor;
            Icon.color = Game.Context.Ctx.Deps.Colors.HighlightedColor;
            Bar.enabled = true;
            // Finishes any running punch so that rapid re-hovers restart from the rest scale.
            transform.DOComplete();
            transform.DOPunchScale(new Vector3(.02f, .02f, .02f), 0.1f, 10, 1).Play();

            mouseEnterCallback.Invoke(action);
            RuntimeManager.PlayOneShot(HoverSound, transform.position);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Background.color = Game.Context.Ctx.Deps.Colors.ContentPanelColor;
            Icon.color = Game.Context.Ctx.Deps.Colors.ContentDefaultColor;
            Bar.enabled = false;

            mouseExitCallback?.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            RuntimeManager.PlayOneShot(ClickSound, transform.position);
            // Passes the action held by the view, which SetAction gave the same object. The view
            // goes along too, so a failure can animate on it.
            clickCallback.Invoke(constructionActionView.ConstructionAction, constructionActionView);
        }

        public delegate void MouseEnterCallback(IExecutableAction action);

        public delegate void MouseExitCallback();
    }
}

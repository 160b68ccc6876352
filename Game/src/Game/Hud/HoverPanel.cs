/*
 * Shows a tooltip panel near the pointer that holds either text or a custom content object. Each
 * Show call hides whatever is shown, records the caller, and starts a coroutine. Unless the call
 * is immediate, that coroutine waits 0.4 s, then fills and activates the panel and positions it
 * after a frame. While the panel is active, Update keeps it following the pointer, clamped inside
 * the canvas. HideMessage stops the stored coroutine and destroys any custom content.
 */
using System;
using System.Collections;
using Game.Context;
using Game.Hud.Menu;
using UIElements;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using Cursor = UnityEngine.Cursor;

namespace Game.Hud
{
    /// <summary>
    /// Displays information messages and tips with appropriate styling
    /// </summary>
    public class HoverPanel : MonoBehaviour
    {
        [Header("UI Elements")] [SerializeField]
        private RectTransform rectTransform;

        [SerializeField] private RectTransform canvasRectTransform;
        [SerializeField] private GameObject panel;
        [SerializeField] private GameObject customContentHolder;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Canvas hoverPanelCanvas;

        [SerializeField] private GameObject keybindHint;
        [SerializeField] private KeybindIcon keybindIcon;
        
        /// <summary>
        /// Holder object
        /// </summary>
        public object Caller { get; private set; }

        private const float WaitTime = 0.4f;
        private const int Border = 10;
        private readonly Vector2 offset = new Vector2(50, 50);
        /// <summary>
        /// Kept so HideMessage can stop a pending show before it fires.
        /// </summary>
        private IEnumerator coroutine;

        private void Awake()
        {
            HideMessage();
        }

        public void Update()
        {
            if (!panel.activeSelf) return;

            SetCorrectPosition();
        }

        public void SetInputAction(InputActionReference inputActionReference)
        {
            keybindIcon.ShownInputAction = inputActionReference;
        }

        public void ShowMessage(string message, object caller)
        {
            HideAndShow(SetText(message), caller);
        }

        /// <summary>
        /// Like ShowMessage, but without the hover wait: the text shows at once.
        /// </summary>
        public void ShowMessageImmediate(string message, object caller)
        {
            HideAndShow(SetTextNow(message, TimeSpan.Zero), caller);
        }

        public void ShowCustomContent(GameObject gameObject, object caller)
        {
            HideAndShow(SetPanel(gameObject), caller);
        }

        private void HideAndShow(IEnumerator coroutine, object caller)
        {
            // An iterator method never returns null, so the current message and its coroutine are
            // always cleared before the new one starts.
            if (coroutine != null) HideMessage();
            Caller = caller;
            this.coroutine = coroutine;
            StartCoroutine(coroutine);
        }

        private IEnumerator SetPanel(GameObject customPanel)
        {
            // Parented right away, before the wait, so a hide during the wait destroys it together
            // with the holder's other children.
            customPanel.transform.SetParent(customContentHolder.transform, false);

            yield return new WaitForSeconds(WaitTime);

            yield return ShowPanel(TimeSpan.Zero);
        }

        private IEnumerator SetText(string message)
        {
            yield return new WaitForSeconds(WaitTime);

            yield return SetTextNow(message, TimeSpan.Zero);
        }

        private IEnumerator SetTextNow(string message, TimeSpan hideAfter)
        {
            text.text = message;
            yield return ShowPanel(hideAfter);
        }

        private IEnumerator ShowPanel(TimeSpan hideAfter)
        {
            panel.SetActive(true);
            keybindHint.SetActive(Context.Ctx.Deps.InputController.HasKeybind(keybindIcon.ShownInputAction, Context.Ctx.Deps.InputController.CurrentControlScheme));
            hoverPanelCanvas.sortingOrder = 500;
            // Parks the panel at (-100, -100) and waits for the end of the frame, so the layout
            // can size it before SetCorrectPosition reads its width and height.
            transform.position = new Vector3(-100f, -100f, 0f);
            yield return new WaitForEndOfFrame();
            SetCorrectPosition();

            // A zero delay means the panel stays until HideMessage is called.
            if (hideAfter == TimeSpan.Zero) yield break;

            // The cast drops fractions, so 2.7 s waits 2 s.
            yield return new WaitForSeconds((int) hideAfter.TotalSeconds);
            HideMessage();
        }
        
        private void SetCorrectPosition()
        {
            // Converts the pointer's screen position into the canvas's local space, then shifts
            // the panel 50 units left and down from it.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, Context.Ctx.Deps.InputController.GetInteractionPosition(), null, out var movePos);
            transform.localPosition = movePos - offset;
            
            var anchoredPosition = rectTransform.anchoredPosition;
            // Keeps a 10-unit margin: with a canvas width of 1920, a panel width of 300 and x at
            // 1700, 1700 + 300 + 10 exceeds 1920, so x becomes 1610.
            if (anchoredPosition.x + rectTransform.rect.width + Border > canvasRectTransform.rect.width)
            {
                anchoredPosition.x = canvasRectTransform.rect.width - rectTransform.rect.width - Border;
            }
            else if (anchoredPosition.x < Border)
            {
                anchoredPosition.x = Border;
            }
            
            // y grows downward as a negative value; if the panel would pass the canvas bottom, it
            // is flipped above the pointer by its height plus 75 (1.5 × offset.y).
            if (anchoredPosition.y - rectTransform.rect.height - Border < -canvasRectTransform.rect.height)
            {
                anchoredPosition.y = anchoredPosition.y + rectTransform.rect.height + offset.y*1.5f;
            }
            else if (anchoredPosition.y > -Border)
            {
                anchoredPosition.y = -Border;
            }
            
            rectTransform.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// Hides the panel, destroys all child objects
        /// </summary>
        public void HideMessage()
        {
            if (coroutine != null) StopCoroutine(coroutine);
            coroutine = null;
            panel.SetActive(false);
            keybindHint.SetActive(false);
            text.text = "";
            foreach (Transform t in customContentHolder.transform)
            {
                Destroy(t.gameObject);
            }
        }
    }
}

/*
 * Shows tooltip content in the shared HoverPanel when the pointer enters. OnPointerEnter tries
 * ContentProvider first, then AsyncContentProvider awaited in a coroutine, then
 * DynamicLocalizedText with optional parameters, then Text. Text results pass through
 * TooltipAppender before ShowMessage. LocalizedText is not read directly: Awake subscribes to its
 * StringChanged event, which copies each new string into Text. The panel is hidden on pointer
 * exit; on disable and destroy it is hidden only when this tooltip is its caller, or on destroy
 * also when it has no caller.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using Utils;

namespace Game.Hud
{
    /// <summary>
    /// Everything that has tooltip functionality requires this script
    /// Text of tooltip can be assigned of multiple ways, the Tooltip class already tries to detect it automatically
    /// 1) Text - fastest - not suitable for localization and not good for dynamically generated texts
    /// 2) LocalizedText - only for localization
    /// 3) DynamicLocalizedText - only for localization where parameters are beneficial
    /// 4) ContentProvider - allows complex tooltip content from custom GameObject
    /// </summary>
    public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private IEnumerator coroutine;

        [Header("Text")]
        [TextArea] public string Text;
        public LocalizedString LocalizedText;
        public CachedLocalizedString DynamicLocalizedText;
        /// <summary>
        /// Passed to FillLocalizedStringOnce only when non-null.
        /// </summary>
        public object[] LocalizationParameters;
        [Header("Rich Content")]
        public StringFunction TooltipAppender;
        [Header("Keybind")]
        public InputActionReference InputAction;

        public delegate GameObject ContentCreator();

        public delegate Task<GameObject> AsyncContentCreator();
        
        public ContentCreator ContentProvider;

        public AsyncContentCreator AsyncContentProvider;

        public delegate void StringFunction(string messageToAppend, Action<string> resultHandler);
        
        /// <summary>
        /// When true, InputAction is handed to the panel as is on every pointer enter.
        /// </summary>
        public bool ShowKeybind = true;

        private bool eventAttached;

        [HideInInspector]
        public HoverPanel HoverPanel;
        
        public string TooltipText { get => Text; set => Text = value; }

        /// <summary>
        /// Subscribes only when LocalizedText is set and not empty. eventAttached records this so
        /// OnDestroy unsubscribes exactly once.
        /// </summary>
        private void Awake() {
            if (LocalizedText == null || LocalizedText.IsEmpty) {
                return;
            }

            LocalizedText.StringChanged += UpdateSelectingText;
            eventAttached = true;
        }

        private void OnEnable()
        {
            // Clearing the cached panel first forces a fresh lookup from Ctx.Deps.UI each time the
            // tooltip is enabled.
            HoverPanel = null;
            EnsureHoverPanel();
        }

        private void OnDisable()
        {
            // Hides only when the panel is showing this tooltip, so disabling one tooltip does not
            // close another's message.
            if (HoverPanel != null && HoverPanel.Caller == this)
            {
                HoverPanel.HideMessage();
            }
        }

        private void OnDestroy()
        {
            if (eventAttached) {
                LocalizedText.StringChanged -= UpdateSelectingText;
                eventAttached = false;
            }
            if (HoverPanel == null)
            {
                return;
            }
            if (HoverPanel.Caller != null && this != HoverPanel.Caller)
            {
                return;
            }
            HoverPanel.HideMessage();
        }

        private void EnsureHoverPanel()
        {
            if (HoverPanel != null)
            {
                return;
            }
            HoverPanel = Ctx.Deps.UI.HoverPanel;
        }

        private void UpdateSelectingText(string value) {
            // Updates arriving while this object itself is inactive are dropped, so Text keeps its
            // previous value.
            if (!gameObject.activeSelf) {
                return;
            }
            Text = value;
        }
        
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            EnsureHoverPanel();
            if (HoverPanel == null)
            {
                return;
            }

            // Bind button to keybind
            if (ShowKeybind)
            {
                HoverPanel.SetInputAction(InputAction);
            }
            
            // A provider that returns null falls through to the other sources.
            if (ContentProvider != null)
            {
                var go = ContentProvider();
                if (go != null)
                {
                    HoverPanel.ShowCustomContent(go, this);
                    return;
                }
            }

            if (AsyncContentProvider != null)
            {
                // Returns at once; the content appears later from the coroutine, unless
                // OnPointerExit stops it first.
                StartCoroutine(ShowContentFromContentProvider());
                return;
            }

            // Example: with empty Text, no appender and no dynamic string, nothing is shown. With
            // an appender, the appender still runs on an empty Text.
            if (string.IsNullOrEmpty(Text) && TooltipAppender == null)
            {
                if (DynamicLocalizedText == null || (DynamicLocalizedText != null && DynamicLocalizedText.IsEmpty))
                {
                    return;
                }
            }

            // A non-empty DynamicLocalizedText takes precedence over Text.
            if (DynamicLocalizedText != null && !DynamicLocalizedText.IsEmpty)
            {
                if (LocalizationParameters != null)
                {
                    DynamicLocalizedText.FillLocalizedStringOnce(AppendAndShowMessage, LocalizationParameters);
                }
                else
                {
                    DynamicLocalizedText.FillLocalizedStringOnce(AppendAndShowMessage);
                }
            }
            else
            {
                AppendAndShowMessage(Text);    
            }
        }

        private IEnumerator ShowContentFromContentProvider()
        {
            var contentProviderTask = AsyncContentProvider();
            // Waits with a timeout. If the timeout ends first, no content is shown.
            var waitUntil = new WaitUntilWithTimeout(() => contentProviderTask.IsCompleted);
            yield return waitUntil;
            // A faulted or cancelled task, or one still running after the timeout, shows nothing.
            // Result is not read in that case.
            if (contentProviderTask.Status != TaskStatus.RanToCompletion)
            {
                yield break;
            }
            if (contentProviderTask.Result != null)
            {
                HoverPanel.ShowCustomContent(contentProviderTask.Result, this);
            }
        }

        private void AppendAndShowMessage(string message)
        {
            if (TooltipAppender == null)
            {
                ShowMessage(message);
                return;
            }

            TooltipAppender(message, ShowMessage);
        }

        private void ShowMessage(string message)
        {
            // An empty result, for example from an appender, leaves the panel untouched.
            if (string.IsNullOrEmpty(message)) {
                return;
            }
            HoverPanel.ShowMessage(message, this);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            // Stopping coroutines cancels a pending async wait, so late content cannot appear
            // after the pointer has left. The panel is then hidden whoever its caller is.
            StopAllCoroutines();
            if (HoverPanel == null)
            {
                return;
            }
            HoverPanel.HideMessage();
        }
    }
}

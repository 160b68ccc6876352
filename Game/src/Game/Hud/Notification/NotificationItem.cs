/*
 * Drives one on-screen notification: Init copies text, button and click state from a Notification
 * and subscribes to its event, and Update mirrors later changes to the data each frame. Update
 * also reacts to the Destroyed, ToDismissWithDelay and FocusToApply flags. Focus bounds are shown
 * through a highlighter from the highlight controller, which is held while the item exists and
 * released on clear, pointer exit, timeout or disable. Clear unsubscribes, releases the highlight,
 * marks the data Destroyed and destroys the game object.
 */
using System;

using Game.Context;
using UnityEngine.EventSystems;

namespace Game.Hud.Notification
{
    [Obsolete]
    public class NotificationItem : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEngine.GameObject DismissButton;
        public TMPro.TextMeshProUGUI MainText, StatusText;
        public UnityEngine.UI.Button ClickButton;
        public UnityEngine.AudioSource SuccessAudio;
        public Notification Notification;

        private string displayedMainText;

        /// <summary>
        /// Bounds the highlighter reported when focus was applied, used to detect that the
        /// highlighted region changed later.
        /// </summary>
        private UnityEngine.Bounds? trueFocusBounds;
        private Highlighter highlighter;

        private void Awake()
        {
            MainText.text = ""; 
            StatusText.text = "";
        }

        // Use this for initialization
        public void Init(Notification notification)
        {
            Notification = notification;
            UpdateMainText();
            StatusText.text = statusText;

            DismissButton.SetActive(notification.Dismissable);
            if (notification.EventCallback != null) Ctx.Deps.EventManager.StartListening(notification.EventName, OnEvent, true);
            ClickButton.interactable = notification.Clickable;

            // Side notifications run their init callback without any focus; only central ones
            // highlight on show.
            if (Notification.NotificationType != NotificationType.Central)
            {
                Notification.InitCallback?.Invoke();
                return;
            }

            DoFocus();

            // With SecondsToFocus greater than 0 the highlight is released after that many
            // seconds; with 0 it stays.
            if (Notification.SecondsToFocus > 0) 
                Invoke(nameof(ClearFocus), Notification.SecondsToFocus);

            Notification.InitCallback?.Invoke();
        }

        // Update is called once per frame
        void Update()
        {
            if (Notification == null) return;

            // Destroyed can be set from outside, such as by the controller's Clear, and this turns
            // that flag into removal of the item.
            if (Notification.Destroyed && this != null)
                Clear();

            if (Notification.PlaySuccessSound)
                Notification.PlaySuccessSound = false;

            // ToDestroy is set inside DismissDelayed, so the delayed removal is scheduled only
            // once.
            if (Notification.ToDismissWithDelay && !Notification.ToDestroy)
                DismissDelayed();

            StatusText.text = statusText;
            UpdateMainText();

            // A true result from the callback means it has finished, so it is dropped and not
            // called again.
            var result = Notification.UpdateCallback?.Invoke(Notification);
            if (result != null && (bool)result) 
                Notification.UpdateCallback = null;

            // Update highlighted item
            if (Notification.FocusToApply) DoFocus();

            // Clear highlight if bounds changed
            if (trueFocusBounds != null && highlighter != null && highlighter.Highlighted != null
                && !trueFocusBounds.Value.Equals(highlighter.Highlighted.Value))
                DoFocus();
        }

        /// <summary>
        /// Converts the main text only when it has changed since the last display, while the status
        /// text is converted every frame.
        /// </summary>
        private void UpdateMainText()
        {
            if (displayedMainText != Notification.MainText)
            {
                MainText.text = Utils.StringUtils.ReplaceHighlight(Notification.MainText);
                displayedMainText = Notification.MainText;
            }
        }

        private string statusText => Utils.StringUtils.ReplaceHighlight(Notification.StatusText);

        /// <summary>
        /// Marked as used implicitly, so no code shown here calls it directly.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void ItemClicked()
        {
            Notification.ClickCallback?.Invoke(Notification);

            // After the click callback, items with bounds also move the camera to them, and
            // re-highlight if a highlight is currently held.
            if (!Notification.BoundsSet) return;
            Ctx.Deps.CameraController.FocusToBounds(Notification.BoundsToFocus);
            if (highlighter != null) DoFocus();
        }

        public void Clear()
        {
            if (Notification.EventCallback != null) Ctx.Deps.EventManager.StopListening(Notification.EventName, OnEvent);
            ClearFocus();

            Notification.Destroyed = true;

            Destroy(gameObject);
        }

        /// <summary>
        /// Parameterless wrapper so DismissDelayed can schedule it by name with Invoke.
        /// </summary>
        public void Dismiss()
        {
            Clear();
        }

        public void DismissDelayed()
        {
            // Drops the highlight at once while the text stays visible for DismissSeconds.
            ClearFocus();
            Notification.ToDestroy = true;
            Invoke(nameof(Dismiss), Notification.DismissSeconds);
        }

        private void DoFocus()
        {
            // Without bounds there is nothing to highlight, so a pending FocusToApply stays set.
            if (!Notification.BoundsSet) return;
            if (highlighter != null)
            {
                // Releases the previous highlighter first so the item never holds more than one.
                Ctx.Deps.HighlightController.ClearHighlight(highlighter);
                highlighter = null;
            }
            Notification.FocusToApply = false;
            highlighter = Ctx.Deps.HighlightController.Highlight(Notification.BoundsToFocus);
            trueFocusBounds = highlighter.Highlighted;
        }

        private void ClearFocus()
        {
            if (!Notification.BoundsSet) return;
            trueFocusBounds = null;
            Ctx.Deps.HighlightController.ClearHighlight(highlighter);
            highlighter = null;
        }
        
        private void OnEvent(params object[] args)
        {
            // The callback returns true to say it is done, which unsubscribes the item and removes
            // the callback.
            if (Notification.EventCallback == null) return;
            var result = Notification.EventCallback(Notification, args);
            if (!result) return;
            Ctx.Deps.EventManager.StopListening(Notification.EventName, OnEvent);
            Notification.EventCallback = null;
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (highlighter != null) return;
            DoFocus();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Only timed focuses are released on exit; with SecondsToFocus 0 the highlight from
            // hover stays.
            if (Notification.SecondsToFocus > 0) 
                ClearFocus();
        }

        /// <summary>
        /// Releases the highlight when the item is disabled or destroyed so it does not outlive the
        /// item.
        /// </summary>
        private void OnDisable()
        {
            ClearFocus();
        }

        [Serializable]
        public class SavedNotification
        {
        }
    }
}

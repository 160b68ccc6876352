/*
 * Shows a NotificationInfoPanelModel. Init fills the title bar and text, enables the button only
 * for clickable notifications, and subscribes to CloseNotification; OnHide removes that
 * subscription. Each UI update runs an auto-close timer that starts on the first update outside
 * the main menu. Once the model's AutoCloseTime has elapsed, the timer removes the panel. A
 * CloseNotification event whose data equals this panel's notification also removes it.
 */
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Hud.InGame.PanelControllers;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    using Time = UnityEngine.Time;

    public class NotificationInfoPanelView : InfoPanelView
    {
        [Header("Ui Elements - Notification")]
        [SerializeField] private TextMeshProUGUI notificationText;
        [SerializeField] private TextButton textButton;

        private NotificationInfoPanelModel notificationInfoPanelModel;
        private bool autoCloseTimerStarted;
        private double autoCloseTimerStart;
        private InfoPanelWithTitlebarView titleBarView;

        public override float ExpandedWidth => 600f;

        protected override void Awake()
        {
            base.Awake();
            // The title bar is a separate component on the same GameObject, and Init writes the
            // title through it.
            titleBarView = GetComponent<InfoPanelWithTitlebarView>();
        }

        public override void Init(InfoPanelModel model)
        {
            base.Init(model);
            // Init expects a NotificationInfoPanelModel; the next lines dereference the cast
            // result without a check.
            notificationInfoPanelModel = model as NotificationInfoPanelModel;
            titleBarView.SetTitle(notificationInfoPanelModel.NotificationTitle);
            notificationText.text = notificationInfoPanelModel.NotificationText;
            textButton.enabled = notificationInfoPanelModel.Clickable;
            Deps.EventManager.CloseNotification += OnCloseNotification;
        }

        protected override void OnHide()
        {
            base.OnHide();
            // Pairs with the subscription in Init, so a hidden panel no longer reacts to close
            // events.
            Deps.EventManager.CloseNotification -= OnCloseNotification;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // Zero or a negative time turns auto-close off entirely.
            if (notificationInfoPanelModel.AutoCloseTime <= 0)
            {
                return;
            }
            // While the main menu is shown the timer neither starts nor closes the panel; an
            // already recorded start time is not moved, so menu time still counts toward the
            // elapsed time.
            if (Deps.MenuController.MainMenuShown)
            {
                return;
            }
            if (!autoCloseTimerStarted)
            {
                autoCloseTimerStart = Time.time;
                autoCloseTimerStarted = true;
                // The first qualifying update only records the start time.
                return;
            }
            // Example: AutoCloseTime 5 and a start at Time.time 10.0 remove the panel on the first
            // update after Time.time passes 15.0.
            if (Time.time - autoCloseTimerStart > notificationInfoPanelModel.AutoCloseTime)
            {
                Model.RemovePanel();
            }
        }

        private void OnCloseNotification(InfoPanelsController.NotificationData notificationData)
        {
            // Only the notification this panel shows, as judged by Equals on the data, closes it.
            if (!notificationInfoPanelModel.NotificationData.Equals(notificationData))
            {
                return;
            }
            Model.RemovePanel();
        }

        public void NotificationClicked()
        {
            notificationInfoPanelModel.Clicked();
        }
    }
}

/*
 * Holds one notification for an info panel. The title is worked out once, in the constructor, and
 * falls back to a localized default when the supplied title is null or empty. The text and the
 * auto-close time are read straight from the notification data. A click focuses the camera on the
 * optional location and then runs the optional callback. The panel is user-owned, prefers the left
 * side and returns null from GetSavedState.
 */
using System;
using Game.Context;
using Game.Hud.InGame.PanelControllers;
using UnityEngine;
using Utils;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class NotificationInfoPanelModel : InfoPanelModel
    {
        public override Type ViewType => typeof(NotificationInfoPanelView);
        public string NotificationTitle { get; private set; }
        public string NotificationText => NotificationData.Text;
        public float AutoCloseTime => NotificationData.AutoCloseTime;
        /// <summary>
        /// Builds a new CachedLocalizedString on every read; only the constructor reads it, when
        /// the notification has no title of its own.
        /// </summary>
        private CachedLocalizedString defaultTitle => new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
            "notification_info_panel_default_title");
        /// <summary>
        /// True when either the callback or the focus location is set; the view uses it to enable
        /// its button.
        /// </summary>
        public bool Clickable => NotificationData.OnClickCallback != null || NotificationData.FocusLocation != null;
        public override bool HasHint => false;
        public override bool HasSettings => false;
        public override bool CanExpand => false;
        public override string PanelIcon => "!";

        public override PanelLocation PreferredInstantiateLocation => InfoPanelModel.PanelLocation.Left;

        public NotificationInfoPanelModel(PanelLocation panelLocation, InfoPanelsController.NotificationData notificationData)
            : base(panelLocation, PanelOwnership.User)
        {
            // Assigned before the title is computed, since the properties above read through
            // NotificationData.
            NotificationData = notificationData;
            NotificationTitle = string.IsNullOrEmpty(notificationData.Title) ? defaultTitle.GetLocalizedString() : notificationData.Title;
        }

        public InfoPanelsController.NotificationData NotificationData { get; private set; }

        public void Clicked()
        {
            // Focus runs before the callback, so the camera has moved by the time the callback
            // executes.
            Focus();
            NotificationData.OnClickCallback?.Invoke();
        }

        public void Focus()
        {
            // FocusLocation is nullable; with no location the camera is left where it is.
            if (NotificationData.FocusLocation is null)
            {
                return;
            }

            Ctx.Deps.CameraController.FocusToBounds(NotificationData.FocusLocation.Value);
        }

        public override SavedInfoPanelModel GetSavedState()
        {
            return null;
        }
    }
}

/*
 * Base for the HUD panels that turn queued Notification data into NotificationItem children. It
 * refuses notifications already marked Destroyed, parents each new item under the panel, plays the
 * alert when asked and raises the NotificationShown event. Subclasses decide how many to take from
 * the controller's queues per frame, and Clear removes every item present.
 */
using System;
using Game.Context;
using System.Collections.Generic;

using Game.Controller;

namespace Game.Hud.Notification
{
    [Obsolete]
    public abstract class NotificationPanel : UnityEngine.MonoBehaviour
    {
        public NotificationItem NotificationItemPrefab;
        public UnityEngine.AudioSource AlertAudio;

        protected void CreateNotification(Notification notification)
        {
            if (notification.Destroyed) return;
            var item = UnityEngine.Object.Instantiate(NotificationItemPrefab, transform);
            item.Init(notification);
            if (notification.PlayAlert) AlertAudio.Play();
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NotificationShown);
        }
        
        /// <summary>
        /// Looks at the child items that exist right now, which the central panel uses to show one
        /// at a time.
        /// </summary>
        protected IEnumerable<NotificationItem> GetNotifications()
        {
            return GetComponentsInChildren<NotificationItem>();
        }

        public void Clear()
        {
            foreach (var item in GetNotifications())
            {
                item.Clear();
            }
        }
    }
}

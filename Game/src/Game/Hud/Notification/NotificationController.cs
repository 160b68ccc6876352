/*
 * Creates notifications, sorts them into central and side queues for the HUD panels to consume,
 * and keeps a list of every live notification for clearing and saving. Entries leave the list once
 * they are marked ToDestroy or Destroyed, which happens during each Update.
 * SavedNotificationController turns that list into snapshots and later rebuilds notifications
 * through the normal create methods, so restored ones are queued and shown again just as new ones
 * are.
 */
using System;
using System.Collections.Generic;
using Game.Controller;
using Game.Level;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Hud.Notification
{
    public class NotificationController : AbstractController, INotificationController
    {
        /// <summary>
        /// The panels dequeue from these; the tracking list below is separate, so a notification
        /// stays tracked after it leaves its queue.
        /// </summary>
        private Queue<Notification> toDisplayInCentralPosition = new();
        private Queue<Notification> toDisplayInSidePosition = new();
        public Queue<Notification> ToDisplayInCentralPosition => toDisplayInCentralPosition;
        public Queue<Notification> ToDisplayInSidePosition => toDisplayInSidePosition;

        public bool WaitingNotifications { get; set; }

        private readonly List<Notification> notifications = new();

        // Checks for notifications to remove
        private void Update()
        {
            // Removes notifications that are being dismissed or are already gone, so they are
            // neither saved nor cleared again.
            notifications.RemoveAll(notification => notification.ToDestroy || notification.Destroyed);
        }

        /// <summary>
        /// Creates a Central notification
        /// </summary>
        /// <returns>Central Notification</returns>
        public Game.Hud.Notification.Notification CreateCentralNotification(Type type = null)
        {
            if (type == null) type = typeof(Notification);
            // The type must derive from Notification and have a public parameterless constructor,
            // or the cast or Activator throws.
            var item = (Notification)Activator.CreateInstance(type);
            item.NotificationType = NotificationType.Central;
            // Central notifications play the panel alert by default; side ones leave PlayAlert
            // false.
            item.PlayAlert = true;
            ToDisplayInCentralPosition.Enqueue(item);
            notifications.Add(item);
            return item;
        }

        /// <summary>
        /// Creates a Side notification
        /// </summary>
        /// <returns>Side Notification</returns>
        public Game.Hud.Notification.Notification CreateSideNotification()
        {
            return CreateSideNotification(typeof(Notification));
        }
        
        public Game.Hud.Notification.Notification CreateSideNotification(Type type)
        {
            if (type == null) type = typeof(Notification);
            var item = (Notification)Activator.CreateInstance(type);
            item.NotificationType = NotificationType.Side;
            ToDisplayInSidePosition.Enqueue(item);
            notifications.Add(item);
            return item;
        }

        private IEnumerable<Notification> GetNotifications()
        {
            return notifications;
        }

        /// <summary>
        /// Only flags each notification; live items remove themselves in their Update, and the
        /// panels skip queued ones that are already flagged.
        /// </summary>
        public void Clear()
        {
            foreach (var item in GetNotifications())
            {
                item.Destroyed = true;
            }
        }

        [Serializable]
        public class SavedNotificationController
        {
            private readonly List<Notification.SavedNotification> notifications = new();

            private SavedNotificationController()
            {
                
            }
            public SavedNotificationController(INotificationController notificationController)
            {
                // The cast requires the concrete NotificationController; any other
                // INotificationController implementation would throw InvalidCastException here.
                foreach (var notification in ((NotificationController)notificationController).GetNotifications())
                {
                    if (!notification.CanBeSaved()) continue;
                    notifications.Add(new Notification.SavedNotification(notification));
                    
                }
            }

            public void Load(INotificationController notificationController)
            {
                foreach (var saved in notifications)
                {
                    // Snapshots of these four task types are never restored and are left out of
                    // the loaded HUD.
                    if (saved.BaseType == typeof(AcceptContractTask)
                        || saved.BaseType == typeof(BuildTrackTask)
                        || saved.BaseType == typeof(UnlockUpgradeTask)
                        || saved.BaseType == typeof(DispatchTrainsTask))
                        continue;

                    Notification notification;
                    switch (saved.NotificationType) 
                    {
                        case NotificationType.Central:
                            // Going through the create methods enqueues and tracks the new
                            // instance, so it shows on the next panel update.
                            notification = notificationController.CreateCentralNotification(saved.BaseType);
                            break;
                        case NotificationType.Side:
                            notification = notificationController.CreateSideNotification(saved.BaseType);
                            break;
                        default:
                            // Any NotificationType other than Central or Side stops the load with
                            // an exception.
                            throw new ArgumentOutOfRangeException();
                    }

                    // Runs after creation, so it overrides the PlayAlert that
                    // CreateCentralNotification set.
                    saved.Load(notification);
                }
            }
        }
    }
}

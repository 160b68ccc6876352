/*
 * Declares a source of notifications that builds central and side notifications and exposes one
 * queue per screen position for the notifications to display.
 */
using System;
using System.Collections.Generic;

namespace Game.Hud.Notification
{ 
    public interface INotificationController
    {
        Queue<Notification> ToDisplayInSidePosition { get; }
        Queue<Notification> ToDisplayInCentralPosition { get; }
        /// <summary>
        /// The type argument defaults to null here, while the side variant uses two overloads
        /// instead.
        /// </summary>
        Notification CreateCentralNotification(Type type = null);
        Notification CreateSideNotification();
        Notification CreateSideNotification(Type type);
        void Clear();
    }
}

/*
 * Defines the data for one HUD notification and a chainable builder for its text, status,
 * callbacks, dismissal and camera focus. NotificationController creates instances and queues them,
 * NotificationItem reads the fields each frame to drive the on-screen item, and the item writes
 * back the Destroyed and ToDestroy flags. SavedNotification copies the plain fields into a
 * serializable snapshot and later replays them onto a fresh instance through the same builder
 * methods. Delegates are not part of the snapshot, so CanBeSaved decides which instances may be
 * stored.
 */
using JetBrains.Annotations;
using System;
using Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Hud.Notification
{
    public class Notification
    {
        /// <summary>
        /// Central or Side; the controller sets it on creation and the snapshot restores it, and it
        /// decides which queue and panel handle the notification.
        /// </summary>
        public NotificationType NotificationType;
        public bool Persistent = true;
        public string MainText, StatusText, DoneStatusText;
        public bool Dismissable;
        public bool Destroyed;
        public bool PlayAlert;
        /// <summary>
        /// Delay in seconds between Dismiss being requested and the item removing itself; the
        /// default is 2.
        /// </summary>
        public int DismissSeconds { get; private set; } = 2;
        /// <summary>
        /// True when there is a click callback or focus bounds, since a click can then either run
        /// code or move the camera.
        /// </summary>
        public bool Clickable => ClickCallback != null || BoundsSet;
        /// <summary>
        /// Set by the item once a delayed dismissal has started; the controller drops such
        /// notifications from its list straight away, so they are no longer saved even while still
        /// on screen.
        /// </summary>
        public bool ToDestroy;
        /// <summary>
        /// Only Dismiss sets this; the item polls it each frame to start the delayed removal.
        /// </summary>
        public bool ToDismissWithDelay { get; private set; }
        public bool PlaySuccessSound { get; set; }
        public Func<Notification, object[], bool> EventCallback;
        public Action<Notification> ClickCallback;
        public Action InitCallback;
        public Func<Notification, bool> UpdateCallback;
        public Bounds BoundsToFocus = new();
        public int SecondsToFocus;
        public bool BoundsSet;
        public bool FocusToApply;
        public string EventName;
        private bool destroying;
        private Type baseType;
        /// <summary>
        /// Every builder method returns this, so a notification can be configured in one chained
        /// expression after creation.
        /// </summary>
        public Notification Text (string text)
        {
            MainText = text;
            return this;
        }
        public Notification Text(CachedLocalizedString localizedString)
        {
            // MainText is written by the callback the helper invokes, not from a return value.
            localizedString.FillLocalizedString(s => MainText = s);
            return this;
        }

        /// <summary>
        /// Fills MainText from a localized template with the given arguments, through the helper's
        /// once-only fill.
        /// </summary>
        public Notification Text(CachedLocalizedString localizedTemplate, params object[] args)
        {
            localizedTemplate.FillLocalizedStringOnce(s => MainText = s, args);
            return this;
        }
        public Notification StatusDone (string text)
        {
            DoneStatusText = text;
            return this;
        }
        
        /// <summary>
        /// The done status replaces the status text when Dismiss is called.
        /// </summary>
        public Notification StatusDone(CachedLocalizedString localizedString)
        {
            localizedString.FillLocalizedString(s => DoneStatusText = s);
            return this;
        }
        
        public Notification Status (string statusText)
        {
            StatusText = statusText;
            return this;
        }
        
        public Notification Status(CachedLocalizedString statusText)
        {
            statusText.FillLocalizedString(s => StatusText = s);
            return this;
        }
        
        public Notification Status(CachedLocalizedString localizedTemplate, params object[] args)
        {
            localizedTemplate.FillLocalizedStringOnce(s => StatusText = s, args);
            return this;
        }
        
        public Notification CanBeDismissed (bool canBeDismissed = true)
        {
            Dismissable = canBeDismissed;
            return this;
        }
        
        public Notification AlertOnShow (bool alert)
        {
            PlayAlert = alert;
            return this;
        }

        /// <summary>
        /// The event name and callback are stored together; the item subscribes to that event on
        /// Init and unsubscribes once the callback returns true.
        /// </summary>
        public Notification OnEventCallback(string eventName, Func<Notification, object[], bool> callback)
        {
            EventCallback = callback;
            EventName = eventName;
            return this;
        }
        
        public Notification OnClickCallback(Action<Notification> callback)
        {
            ClickCallback = callback;
            return this;
        }
        
        public Notification OnInitCallback(Action callback)
        {
            InitCallback = callback;
            return this;
        }
        
        /// <summary>
        /// The item calls this every frame and stops calling it after it first returns true.
        /// </summary>
        public Notification OnUpdateCallback(Func<Notification, bool> callback)
        {
            UpdateCallback = callback;
            return this;
        }

        
        /// <summary>
        /// Swaps in the done status text if one was given, then flags the item to remove itself
        /// after the given number of seconds. For example, Dismiss(3) with DoneStatusText set shows
        /// that text for 3 seconds before removal.
        /// </summary>
        public Notification Dismiss (int seconds = 2, bool playSuccessSound = true)
        {
            if (DoneStatusText != null) 
                StatusText = DoneStatusText;
            PlaySuccessSound = playSuccessSound;
            DismissSeconds = seconds;
            ToDismissWithDelay = true;
            return this;
        }

        /// <summary>
        /// BoundsSet marks the notification as having a focus target; FocusToApply asks the item to
        /// redo the highlight on its next frame. A secondsToFocus of 0 keeps the highlight until
        /// cleared by other means.
        /// </summary>
        public Notification Focus(Bounds bounds, int secondsToFocus = 4)
        {
            BoundsToFocus = bounds;
            SecondsToFocus = secondsToFocus;
            BoundsSet = true;
            FocusToApply = true;
            return this;
        }
        
        public Notification NotSaved()
        {
            Persistent = false;
            return this;
        }

        /// <summary>
        /// SavedNotificationController calls this to filter what goes into a save, because none of
        /// the delegate fields are kept in a SavedNotification.
        /// </summary>
        public virtual bool CanBeSaved()
        {
            return Persistent && EventCallback == null && ClickCallback == null && InitCallback == null &&
                   UpdateCallback != null;
        }

        /// <summary>
        /// Snapshot of a notification's plain fields; the fields are readonly and filled once by
        /// the constructor.
        /// </summary>
        [Serializable]
        public class SavedNotification
        {
            public readonly NotificationType NotificationType;
            private readonly string text, status, doneText;
            private readonly bool canBeDismissed;
            /// <summary>
            /// Bounds is stored as its center and size and rebuilt in Load.
            /// </summary>
            private readonly SerializableVector3 boundsToFocusCenter;
            private readonly SerializableVector3 boundsToFocusSize;
            private readonly bool boundsSet, destroying;
            private readonly int secondsToFocus;
            private readonly bool playAlert;
            /// <summary>
            /// Records the runtime subclass so the controller can recreate the same type through
            /// Activator.
            /// </summary>
            public readonly Type BaseType;

            private SavedNotification()
            {
                
            }
            public SavedNotification(Notification item)
            {
                this.NotificationType = item.NotificationType;
                this.text = item.MainText;
                this.status = item.StatusText;
                this.doneText = item.DoneStatusText;
                this.canBeDismissed = item.Dismissable;
                this.boundsSet = item.BoundsSet;
                this.boundsToFocusCenter = item.BoundsToFocus.center;
                this.boundsToFocusSize = item.BoundsToFocus.size;
                this.destroying = item.destroying;
                this.secondsToFocus = item.SecondsToFocus;
                this.playAlert = item.PlayAlert;
                BaseType = item.GetType();
            }

            /// <summary>
            /// Replays the snapshot onto an instance that the controller has already created and
            /// queued.
            /// </summary>
            public void Load(Notification item)
            {
                item.NotificationType = NotificationType;
                var builder = item.Text(this.text).Status(status).StatusDone(doneText).CanBeDismissed(canBeDismissed);

                // Focus is only reapplied when the original had bounds, which also restores
                // BoundsSet and so the clickable state.
                if (boundsSet) 
                    builder.Focus(new Bounds(boundsToFocusCenter, boundsToFocusSize), secondsToFocus);
                
                item.destroying = destroying;
                
                // Don't allow playing alert
                item.PlayAlert = false;
            }
        }
    }
}

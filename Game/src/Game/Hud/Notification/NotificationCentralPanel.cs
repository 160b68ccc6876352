/*
 * Displays central notifications one at a time: each frame it takes the next queued notification
 * from the controller only when no item is currently showing under this panel.
 */
using System.Linq;
using Game.Context;

namespace Game.Hud.Notification
{
    public class NotificationCentralPanel : NotificationPanel
    {
        // Update is called once per frame
        void Update()
        {
            if (Ctx.Deps.NotificationController.ToDisplayInCentralPosition.Count == 0) return;
            // Any existing NotificationItem child blocks the queue, so the next notification waits
            // until the current one has destroyed itself.
            if (GetNotifications().Any()) return;

            CreateNotification(Ctx.Deps.NotificationController.ToDisplayInCentralPosition.Dequeue());
        }
    }
}

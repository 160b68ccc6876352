/*
 * Shows side notifications without a limit: each frame it drains the whole side queue, so all
 * pending items are created at once and stack.
 */
using Game.Context;

using Game.Controller;

namespace Game.Hud.Notification
{
    public class NotificationSidePanel : NotificationPanel
    {
        // Update is called once per frame
        void Update()
        {
            while (Ctx.Deps.NotificationController.ToDisplayInSidePosition.Count > 0)
            {
                CreateNotification(Ctx.Deps.NotificationController.ToDisplayInSidePosition.Dequeue());
            }
        }
    }
}

/*
 * Names the three places a notification can appear: central, side or info panel.
 */
namespace Game.Hud.Notification
{
    public enum NotificationType
    {
        Central, Side, InfoPanel
    }
}

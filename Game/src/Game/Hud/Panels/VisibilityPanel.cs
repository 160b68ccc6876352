/*
 * Marker view that ContentPanel hides before showing other content.
 */
using Game.Controller;

namespace Game.Hud.Panels
{
    public class VisibilityPanel : AbstractUiView
    {
    }
}

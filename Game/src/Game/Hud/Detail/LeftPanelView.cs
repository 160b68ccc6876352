/*
 * Makes the left panel's visibility controlled through its canvas, setting the flag before the
 * base Awake so that setup already sees it.
 */
using Game.Controller;

namespace Game.Hud.Detail
{
    public class LeftPanelView : AbstractUiView
    {
        protected override void Awake()
        {
            ControlVisibilityByCanvas = true;
            base.Awake();
        }
    }
}

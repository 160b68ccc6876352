/*
 * A view initialised with a context panel model that can toggle the panel size.
 */
namespace Game.Hud.InGame.ContextPanel
{
    public interface IContextPanelView
    {
        void Init(ContextPanelModel model);
        void TogglePanelSize();
    }
}

/*
 * A context panel model whose only operation is cleanup.
 */
namespace Game.Hud.InGame.ContextPanel
{
    public interface IContextPanelModel
    {
        void Cleanup();
    }
}

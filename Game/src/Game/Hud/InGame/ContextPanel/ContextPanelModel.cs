namespace Game.Hud.InGame.ContextPanel
{
    /// <summary>
    /// Base model of the context panel.
    /// </summary>
    public class ContextPanelModel : IContextPanelModel
    {
        public virtual void Cleanup()
        {
        }
    }
}

using Game.Controller;
using UnityEngine;

namespace Game.Hud.InGame.ContextPanel
{
    /// <summary>
    /// Base view of the context panel: bound to its model by Init; collapsing hides the
    /// collapsible content and keeps the header.
    /// </summary>
    public class ContextPanelView : AbstractUiView, IContextPanelView
    {
        [SerializeField] private GameObject collapsibleContent;

        public bool Collapsed { get; private set; }

        protected ContextPanelModel Model { get; private set; }

        public virtual void Init(ContextPanelModel model)
        {
            Model?.Cleanup();
            Model = model;
            if (!IsShownSelf())
            {
                Show();
            }
        }

        public void TogglePanelSize()
        {
            Collapsed = !Collapsed;
            if (collapsibleContent != null)
            {
                collapsibleContent.SetActive(!Collapsed);
            }
        }

        protected override void OnHide()
        {
            base.OnHide();
            Model?.Cleanup();
            Model = null;
        }
    }
}

/*
 * Base behaviour for an info panel view. Init stores the model, finds the DraggableInfoPanelView
 * on the same object, initialises it and reports the starting location to it. Later moves are
 * forwarded to that component through OnPanelMoved. An ownership filter decides whether the panel
 * is shown, and the enclosing ScrollRect is looked up lazily.
 */
using Game.Controller;
using UnityEngine.UI;

namespace Game.Hud.InGame.InfoPanel {
    public abstract class InfoPanelView : AbstractUiView
    {
        public virtual float DefaultWidth { get; } = 465;
        public virtual float ExpandedWidth { get; } = 800;

        private DraggableInfoPanelView infoPanelView;

        public InfoPanelModel Model { get; private set; }
        public InfoPanelModel.PanelOwnership Ownership { get => Model.Ownership; }

        private ScrollRect cachedParentScrollRect;

        /// <summary>
        /// True only for Left and Right locations, and only when the ScrollRect three levels up has
        /// an enabled axis whose scrollbar object is active. Board and any other location return
        /// false.
        /// </summary>
        protected bool parentScrollBarVisible
        {
            get
            {
                switch (Model.CurrentPanelLocation)
                {
                    case InfoPanelModel.PanelLocation.Left:
                    case InfoPanelModel.PanelLocation.Right:
                        if (parentScrollRect == null) return false;

                        return (parentScrollRect.vertical && parentScrollRect.verticalScrollbar.gameObject.activeSelf)
                            || (parentScrollRect.horizontal && parentScrollRect.horizontalScrollbar.gameObject.activeSelf);
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// A found ScrollRect is cached. A null result is not cached, so the parent walk repeats on
        /// every access until one is found.
        /// </summary>
        private ScrollRect parentScrollRect
        {
            get
            {
                if (cachedParentScrollRect != null) return cachedParentScrollRect;

                // Parent to these objects is "ViewPort" object...
                // I know it's a bit of a hack, but this is managed in one place, so we can live with it.
                cachedParentScrollRect = transform.parent?.parent?.parent?.GetComponent<ScrollRect>();

                return cachedParentScrollRect;
            }
        }

        #region API
        /// <summary>
        /// The order matters: infoPanelView must be fetched before OnPanelMoved runs, because
        /// OnPanelMoved calls into it. Members such as Ownership read Model and fail if used before
        /// Init.
        /// </summary>
        public virtual void Init(InfoPanelModel model)
        {
            Model = model;
            infoPanelView = GetComponent<DraggableInfoPanelView>();
            infoPanelView.Init(model);
            OnPanelMoved(model.CurrentPanelLocation);
        }

        /// <summary>
        /// A null filter shows every panel. Otherwise only panels whose model ownership equals the
        /// filter stay active.
        /// </summary>
        public virtual void OwnershipFilterChanged(InfoPanelModel.PanelOwnership? ownershipFilter)
        {
            if (!ownershipFilter.HasValue)
            {
                gameObject.SetActive(true);
                return;
            }

            gameObject.SetActive(ownershipFilter.Value == Model.Ownership);
        }

        protected virtual void OnDestroy()
        {
            // Model cleanup is skipped when an InfoPanelWithTitlebarView component sits on the
            // same object. The null-conditional covers a view destroyed before Init.
            if (GetComponent<InfoPanelWithTitlebarView>() != null) return;

            Model?.Cleanup();
        }

        public virtual void OnPanelRemoved() { }

        /// <summary>
        /// Overrides should call this base method, because it is how the draggable component learns
        /// the new location.
        /// </summary>
        public virtual void OnPanelMoved(InfoPanelModel.PanelLocation panelLocation)
        {
            infoPanelView.PanelMoved(panelLocation);
        }

        public virtual void OnPanelExpanded() { }
        #endregion
    }
}

/*
 * Shows one context panel view at a time above the bottom bar, caching one view instance per type
 * and hiding the others when a different one is shown. The panel's y position follows the bottom
 * bar height. It is re-tweened on every show and whenever that height changes.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Building;
using Game.Context;
using Game.Hud.InGame.ContextPanel;
using Game.Hud.InGame.ContextPanel.Variants;
using UIElements;
using UnityEngine;

namespace Game.Hud.InGame.PanelControllers
{
    public class ContextPanelController : Controller.AbstractController, IContextPanelController
    {
        /// <summary>
        /// Gap in anchored units kept above the bottom bar.
        /// </summary>
        private const int defaultPanelPosition = 35;
        
        [SerializeField] private List<ContextPanelView> contextPanelViewPrefabs;
        [SerializeField] private Transform viewsLocation;
        [SerializeField] private RectTransform contextPanel;
        [SerializeField] private NormalButton collapseToggle;
        
        private readonly Dictionary<global::System.Type, ContextPanelView> availableViews = new Dictionary<global::System.Type, ContextPanelView>();
        private ContextPanelView activeView;
        
        protected override void Awake()
        {
            base.Awake();
            HideContextPanel();
            Deps.EventManager.BottomBarHeightChanged += UpdatePanelPosition;
        }

        private void OnDestroy()
        {
             Deps.EventManager.BottomBarHeightChanged -= UpdatePanelPosition;
        }
        
        private void UpdatePanelPosition()
        {
            // Completing any running tween first jumps it to its end, so moves do not stack. The
            // target is 35 plus the bar height, e.g. a height of 80 gives 115, reached in 0.2 s.
            contextPanel.DOComplete();
            contextPanel.DOAnchorPosY(defaultPanelPosition + Deps.UI.BottomBarController.BottomBarHeight, .2f).Play();
        }

        public void HideContextPanel()
        {
            contextPanel.gameObject.SetActiveWithCheck(false);
        }

        public void TogglePanelSize()
        {
            // Needs a shown view, because activeView is used without a null check.
            activeView.TogglePanelSize();
            UpdateCollapseIcon();
        }

        public void UpdateCollapseIcon()
        {
            // Picks one of two icon codes from the active view's collapsed state; with no active
            // view the second code is used.
            collapseToggle.IconCode = activeView != null && activeView.Collapsed ? "\uF077" : "\uF078";
        }
        
        public void ShowBuildButtonContextPanel(IBuildingItem buildingItem)
        {
            var model = new BuildButtonContextPanelModel(buildingItem);
            ShowContextPanel(typeof(BuildButtonContextPanelView), model);
        }
        
        private void ShowContextPanel(global::System.Type contextPanelType, ContextPanelModel model)
        {
            // The panel is activated and positioned before any view work, so it stays active even
            // if no prefab is found below.
            contextPanel.gameObject.SetActiveWithCheck(true);
            UpdatePanelPosition();
            
            if (availableViews.TryGetValue(contextPanelType, out var view))
            {
                if (!view.IsShown())
                {
                    view.Show();
                }
            }
            else
            {
                var prefab = contextPanelViewPrefabs.FirstOrDefault(prefab => prefab.GetType() == contextPanelType);
                if (prefab == null)
                {
                    Debug.LogError("Prefab for " + contextPanelType.Name + " not found");
                    return;
                }
                view = Instantiate(prefab, viewsLocation);
                availableViews[contextPanelType] = view;
            }

            // Hides every other cached view so only the chosen one stays visible.
            foreach (var unusedView in availableViews.Values.Except(new[] {view}))
            {
                unusedView.Hide();
            }

            activeView = view;
            view.Init(model);
        }
    }
}

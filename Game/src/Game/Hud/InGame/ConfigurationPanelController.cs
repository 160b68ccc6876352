/*
 * Drives a single side panel that hosts one configuration view at a time, choosing the view kind
 * from what is being configured. Show requests go through ShowConfigurationPanel, which slides the
 * panel in when no view is active, reuses or creates a cached view for the type and hides the
 * others. Hide requests go through HideConfigurationPanel, which slides the panel out and
 * deactivates it when the slide ends. activeView and panelAnimation are shared by both paths and
 * decide whether a slide is needed. The panel's size and offset follow the bottom bar height,
 * recalculated on settings changes and before every show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Hud.InGame.ConfigurationPanel;
using Game.Hud.InGame.ConfigurationPanel.Variants;
using Game.Hud.Panels;
using Game.Railroad;
using UnityEngine;

namespace Game.Hud.InGame
{
    public class ConfigurationPanelController : Controller.AbstractController, IConfigurationPanelController
    {
        /// <summary>
        /// Vertical room reserved for the bottom bar: its current height plus 5 units, or just 5
        /// when no bar is active.
        /// </summary>
        private float panelBottomBarClearance => Deps.UI.BottomBarController.BottomBarHeight + 5f;

        [SerializeField] private List<ConfigurationPanelView> configurationPanelViewPrefabs;
        [SerializeField] private Transform viewsLocation;
        [SerializeField] private RectTransform configurationPanel;
        [SerializeField] private Canvas configurationPanelCanvas;

        /// <summary>
        /// One cached instance per view type, created on first show and kept for reuse; hidden
        /// views stay in here.
        /// </summary>
        private readonly Dictionary<Type, ConfigurationPanelView> availableViews = new Dictionary<Type, ConfigurationPanelView>();
        private ConfigurationPanelView activeView;
        /// <summary>
        /// Current slide tween; auto-kill is off, so it stays alive after finishing and is reset to
        /// null only by its OnKill callback.
        /// </summary>
        private Sequence panelAnimation;

        protected override void Awake()
        {
            base.Awake();
            Deps.EventManager.SettingsChanged += UpdatePanelSize;
            Deps.EventManager.EmptyMiddleAction += EmptyConfigureAction;
            Deps.EventManager.EmptyPrimaryAction += EmptyConfigureAction;
            Deps.EventManager.EmptySecondaryAction += EmptyConfigureAction;

            // Sizes the panel and then hides it, so the controller starts with no active view.
            UpdatePanelSize();
            HideConfigurationPanel();
        }

        private void EmptyConfigureAction()
        {
            HideConfigurationPanel();
        }

        private void OnDestroy()
        {
            Deps.EventManager.SettingsChanged -= UpdatePanelSize;
            Deps.EventManager.EmptyMiddleAction -= EmptyConfigureAction;
            Deps.EventManager.EmptyPrimaryAction -= EmptyConfigureAction;
            Deps.EventManager.EmptySecondaryAction -= EmptyConfigureAction;
            panelAnimation?.Kill(true);
        }

        private void UpdatePanelSize()
        {
            // Width is a third of the screen converted to local units through the scale, e.g. 1920
            // px at scale 0.5 gives 640 / 0.5 = 1280; Screen.width / 3 is integer division. The
            // negative y delta makes the rect shorter than its anchor span by the bottom bar
            // clearance.
            configurationPanel.sizeDelta = new Vector2(Screen.width / 3 / configurationPanel.lossyScale.x, -panelBottomBarClearance);
        }

        public bool HideConfigurationPanel()
        {
            // A tween that is still running while no view is active means a slide-out is already
            // under way, or a show found no prefab; nothing more is done and false is returned.
            if (panelAnimation != null && panelAnimation.IsPlaying() && activeView == null)
            {
                return false;
            }
            if (activeView != null)
            {
                activeView.Hide();
            }
            // Already inactive: the view is forgotten and false tells callers that no slide-out
            // was started.
            if (!configurationPanel.gameObject.activeSelf)
            {
                activeView = null;
                return false;
            }
            // Killing with completion finishes any running slide-in first. The panel is then set
            // at its on-screen x of 0 and slides over half a second to its width plus 10, which is
            // off to the side; it is deactivated only when that slide ends.
            panelAnimation?.Kill(true);
            configurationPanel.anchoredPosition = new Vector2(0, panelBottomBarClearance/2);
            panelAnimation = DOTween.Sequence().Join(configurationPanel.DOAnchorPos(new Vector2(configurationPanel.sizeDelta.x + 10, panelBottomBarClearance/2), .5f).SetEase(Ease.InOutSine)).AppendCallback(() => { configurationPanel.gameObject.SetActive(false); }).OnKill(() => { panelAnimation = null; }).SetAutoKill(false).Play();
            // Listeners receive the view being hidden, so this must run before activeView is
            // cleared.
            Deps.EventManager.TriggerConfigurationPanelVisibilityChanged(false, activeView);
            activeView = null;
            return true;
        }

        public void ShowObjectConfigurationPanel(DetailPanel detailPanel, object detailPanelObject)
        {
            // Nodes get a model that also carries the typed node; any other object uses the
            // generic object view.
            switch (detailPanelObject)
            {
                case Node node:
                    var nodePanelModel = new NodeConfigurationPanelModel(detailPanel, detailPanelObject, node);
                    ShowConfigurationPanel(typeof(NodeConfigurationPanelView), nodePanelModel);
                    break;
                default:
                    var normalModel = new ObjectConfigurationPanelModel(detailPanel, detailPanelObject);
                    ShowConfigurationPanel(typeof(ObjectConfigurationPanelView), normalModel);
                    break;
            }
        }

        public void HideObjectConfigurationPanel()
        {
            // Closes the panel only when it shows one of the two object views, so interface or
            // contracts views stay open.
            if (activeView != null && activeView.IsShownSelf())
            {
                switch (activeView)
                {
                    case NodeConfigurationPanelView _:
                    case ObjectConfigurationPanelView _:
                        HideConfigurationPanel();
                        break;
                }
            }
        }

        public void ShowInterfaceConfigurationPanel()
        {
            var model = new InterfaceConfigurationPanelModel();
            ShowConfigurationPanel(typeof(InterfaceConfigurationPanelView), model);
        }

        public void HideInterfaceConfigurationPanel()
        {
            if (activeView != null && activeView.IsShownSelf() && activeView is InterfaceConfigurationPanelView)
            {
                HideConfigurationPanel();
            }
        }

        public void ShowAutomatedContractsManagerPanel()
        {
            var model = new AutomatedContractsManagerPanelModel();
            ShowConfigurationPanel(typeof(AutomatedContractsManagerPanelView), model);
        }

        public void HideAutomatedContractsManagerPanel()
        {
            if (activeView != null && activeView.IsShownSelf() && activeView is AutomatedContractsManagerPanelView)
            {
                HideConfigurationPanel();
            }
        }

        public bool IsConfigurationPanelShown(Type specificConfigurationPanelViewType = null)
        {
            // Without a type this reports the panel object itself, which stays active during a
            // slide-out until its end callback runs.
            if (specificConfigurationPanelViewType == null)
            {
                return configurationPanel.gameObject.activeSelf;
            }

            if (!typeof(ConfigurationPanelView).IsAssignableFrom(specificConfigurationPanelViewType))
            {
                throw new ArgumentException($"Given type must be a 'ConfigurationPanelView', given {specificConfigurationPanelViewType}");
            }

            // Exact type match, so a subclass of the requested view type does not count as shown.
            return activeView != null && activeView.IsShownSelf() && activeView.GetType() == specificConfigurationPanelViewType;
        }

        /// <summary>
        /// The view of that type if one has been created, shown or not; otherwise null.
        /// </summary>
        public T GetConfigurationPanelView<T>() where T : ConfigurationPanelView
        {
            return availableViews.TryGetValue(typeof(T), out var view) ? view as T : null;
        }

        private void ShowConfigurationPanel(Type configurationPanelType, ConfigurationPanelModel model)
        {
            UpdatePanelSize();
            // The panel slides in only when no view is active; switching views while it is shown
            // keeps it in place.
            if (activeView == null)
            {
                // Killing with completion runs any pending slide-out to its end, including its
                // deactivate callback, before the panel is reactivated here, so that callback
                // cannot hide it afterwards.
                panelAnimation?.Kill(true);
                configurationPanel.anchoredPosition = new Vector2(configurationPanel.sizeDelta.x + 10, panelBottomBarClearance/2);
                configurationPanel.gameObject.SetActive(true);
                panelAnimation = DOTween.Sequence().Join(configurationPanel.DOAnchorPos(new Vector2(0f, panelBottomBarClearance/2), .5f).SetEase(Ease.InOutSine)).OnKill(() => { panelAnimation = null; }).SetAutoKill(false).Play();
            }

            // A cached view is shown again if it is hidden; otherwise one is instantiated from the
            // first prefab of exactly this type and then cached.
            if (availableViews.TryGetValue(configurationPanelType, out var view))
            {
                if (!view.IsShown())
                {
                    view.Show();
                }
            }
            else
            {
                var prefab = configurationPanelViewPrefabs.FirstOrDefault(prefab => prefab.GetType() == configurationPanelType);
                if (prefab == null)
                {
                    Debug.LogError("Prefab for " + configurationPanelType.Name + " not found");
                    // Returns before activeView is set, so the panel can stay slid in with no view
                    // in it.
                    return;
                }
                view = Instantiate(prefab, viewsLocation);
                availableViews[configurationPanelType] = view;
            }

            // Every other cached view is hidden, so only the chosen one stays visible.
            foreach (var unusedView in availableViews.Values.Except(new[] {view}))
            {
                unusedView.Hide();
            }

            activeView = view;
            // Init runs after activeView is set and before the visibility event, so listeners see
            // a view that is already initialised.
            view.Init(model);
            Deps.EventManager.TriggerConfigurationPanelVisibilityChanged(true, activeView);
            configurationPanelCanvas.sortingOrder = configurationPanelCanvas.sortingOrder;
        }
    }
}

/*
 * Shows and hides configuration panels for a selected object with its detail panel, for interface
 * settings and for the automated contracts manager. IsConfigurationPanelShown takes an optional
 * view type, and GetConfigurationPanelView returns a view by type.
 */
using System;
using Game.Hud.InGame.ConfigurationPanel;
using Game.Hud.Panels;
using JetBrains.Annotations;

namespace Game.Hud.InGame
{
    public interface IConfigurationPanelController
    {
        bool HideConfigurationPanel();
        void ShowObjectConfigurationPanel(DetailPanel detailPanel, object detailPanelObject);
        void HideObjectConfigurationPanel();
        void ShowInterfaceConfigurationPanel();
        void HideInterfaceConfigurationPanel();
        void ShowAutomatedContractsManagerPanel();
        void HideAutomatedContractsManagerPanel();
        bool IsConfigurationPanelShown([CanBeNull] Type specificConfigurationPanelViewType = null);
        T GetConfigurationPanelView<T>() where T : ConfigurationPanelView;
    }
}

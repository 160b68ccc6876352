/*
 * Plain serializable data for a two-level tab menu. The main layer holds the tab configs and the
 * active tab index, and each tab's menu page carries its own sub-tab layer with its own active
 * index. The ref properties return the array slot itself, so writes through them change the stored
 * struct rather than a copy.
 */
using System;
using Game.Hud.MainMenu.Pages;
using Game.Level;
using Newtonsoft.Json;
using UIElements;
using UnityEngine;

namespace Game.Hud.MainMenu
{
    [Serializable]
    public struct MainTabLayer
    {
        public int ActiveTabIndex;
        public TabSelector TabSelector;
        public TabConfig[] Tabs;

        /// <summary>
        /// Throws if Tabs is null or ActiveTabIndex is outside the array; the same holds for
        /// ActiveSubTab below.
        /// </summary>
        public ref TabConfig ActiveTab =>
            ref Tabs[ActiveTabIndex];

        /// <summary>
        /// Reaches the same sub-tab layer as ActiveTab.subTabConfiguration.
        /// </summary>
        public ref SubTabLayer SubTabConfig => ref Tabs[ActiveTabIndex].MenuPage.SubTabConfiguration;
    }

    [Serializable]
    public struct TabConfig
    {
        public MenuPage MenuPage;

        public TextButton TabName;
        
        public CanvasGroup TabGroup;

        public RectTransform TabRect;

        public bool AvailableInStory;

        public bool AvailableForFirstTimePlayer;

        public bool EscClosesPageInsteadOfMenu;
        
        public ref SubTabLayer subTabConfiguration => ref MenuPage.SubTabConfiguration;
    }

    [Serializable]
    public struct SubTabLayer
    {
        public int ActiveSubTabIndex;
        public TabSelector SubTabSelector;

        public bool DeactiveTabWhenHidden;
        
        public SubTabConfig[] SubTabs;

        public ref SubTabConfig ActiveSubTab =>
            ref SubTabs[ActiveSubTabIndex];
    }
}

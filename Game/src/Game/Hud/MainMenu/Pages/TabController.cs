/*
 * Switches the main menu between the tabs of a MainTabLayer and the sub tabs of the shown page.
 * ShowTabAndSubTab hides the old tab only when the tab really changes and records the new indexes.
 * ReShowActiveTab then shows the group, updates the selectors, tells the page and sub page they
 * are shown and moves input navigation to the page. The active indexes live in the configuration,
 * so all methods read and write the same state.
 */
using Game.Controller;
using UnityEngine;

namespace Game.Hud.MainMenu.Pages
{
    /// <summary>
    /// Switches the main menu's tabs: the shown tab's group is visible and interactable and its
    /// page is told it is shown; every other tab is hidden.
    /// </summary>
    public class TabController : AbstractController
    {
        [SerializeField] private MainTabLayer tabConfiguration;

        public MainTabLayer TabConfiguration => tabConfiguration;

        public void ShowTab(int tabIndex)
        {
            ShowTabAndSubTab(tabIndex, -1);
        }

        /// <summary>
        /// A negative sub-tab index keeps the page's current sub-tab.
        /// </summary>
        public void ShowTabAndSubTab(int tabIndex, int subTabIndex)
        {
            // Only the tab index is checked here; a sub-tab index outside the page's sub tabs is
            // ignored below rather than thrown.
            if (tabIndex < 0 || tabIndex >= tabConfiguration.Tabs.Length)
            {
                throw new System.IndexOutOfRangeException();
            }

            bool sameTab = tabConfiguration.ActiveTabIndex == tabIndex;
            // HideActiveTab acts on whichever tab is active, so it runs before the index moves,
            // and the event fires only on a real switch. Example: ShowTab(2) while tab 0 is shown
            // hides 0, sets 2 and fires once; calling ShowTab(2) again fires nothing but still
            // reshows tab 2.
            if (!sameTab)
            {
                HideActiveTab();
                tabConfiguration.ActiveTabIndex = tabIndex;
                Deps.EventManager.TriggerMenuTabSwitched();
            }

            // The configuration is taken by ref, so the sub-tab index written below changes the
            // stored configuration itself.
            ref TabConfig tab = ref tabConfiguration.ActiveTab;
            if (subTabIndex >= 0 && tab.MenuPage.SubTabConfiguration.SubTabs != null &&
                subTabIndex < tab.MenuPage.SubTabConfiguration.SubTabs.Length)
            {
                // Another sub tab of the shown tab: its sub page shown until now is hidden first.
                if (sameTab && subTabIndex != tab.MenuPage.SubTabConfiguration.ActiveSubTabIndex)
                {
                    tab.MenuPage.HideSubPage(tab.MenuPage.SubTabConfiguration.ActiveSubTabIndex);
                }
                tab.MenuPage.SubTabConfiguration.ActiveSubTabIndex = subTabIndex;
            }

            ReShowActiveTab();
        }

        public void ReShowActiveTab()
        {
            ref TabConfig tab = ref tabConfiguration.ActiveTab;
            SetTabVisible(tab, true);
            if (tabConfiguration.TabSelector != null)
            {
                tabConfiguration.TabSelector.SelectedTabIndex = tabConfiguration.ActiveTabIndex;
            }

            tab.MenuPage.Show();
            tab.MenuPage.ShowPage();

            ref SubTabLayer subTabs = ref tab.MenuPage.SubTabConfiguration;
            if (subTabs.SubTabs != null && subTabs.SubTabs.Length > 0)
            {
                // Every sub tab is set on each reshow, which leaves only the active one visible.
                for (int i = 0; i < subTabs.SubTabs.Length; i++)
                {
                    SetSubTabVisible(subTabs, subTabs.SubTabs[i], i == subTabs.ActiveSubTabIndex);
                }

                if (subTabs.SubTabSelector != null)
                {
                    subTabs.SubTabSelector.SelectedTabIndex = subTabs.ActiveSubTabIndex;
                }

                tab.MenuPage.ShowSubPage(subTabs.ActiveSubTabIndex);
            }

            // Input focus moves to the reshown page's first selectable.
            Deps.InputController.SetNavigationIfActive(GetFirstSelected());
        }

        public void HideActiveTab()
        {
            ref TabConfig tab = ref tabConfiguration.ActiveTab;
            ref SubTabLayer subTabs = ref tab.MenuPage.SubTabConfiguration;
            if (subTabs.SubTabs != null && subTabs.SubTabs.Length > 0)
            {
                // The sub page is hidden before its page, and only when the page has sub tabs.
                tab.MenuPage.HideSubPage(subTabs.ActiveSubTabIndex);
            }

            tab.MenuPage.HidePage();
            SetTabVisible(tab, false);
        }

        public GameObject GetFirstSelected()
        {
            return tabConfiguration.ActiveTab.MenuPage.GetPageFirstSelected();
        }

        private static void SetTabVisible(TabConfig tab, bool visible)
        {
            if (tab.TabGroup != null)
            {
                tab.TabGroup.alpha = visible ? 1f : 0f;
                tab.TabGroup.interactable = visible;
                tab.TabGroup.blocksRaycasts = visible;
            }

            if (tab.TabRect != null)
            {
                tab.TabRect.gameObject.SetActive(visible);
            }
        }

        private static void SetSubTabVisible(SubTabLayer layer, SubTabConfig subTab, bool visible)
        {
            if (subTab.TabGroup != null)
            {
                subTab.TabGroup.alpha = visible ? 1f : 0f;
                subTab.TabGroup.interactable = visible;
                subTab.TabGroup.blocksRaycasts = visible;
            }

            // With DeactiveTabWhenHidden set, or without a canvas, the whole GameObject is
            // toggled, so TabRect must be assigned in that case; otherwise only the canvas is
            // toggled and the object stays active.
            if (layer.DeactiveTabWhenHidden || subTab.TabCanvas == null)
            {
                subTab.TabRect.gameObject.SetActive(visible);
            }
            else
            {
                subTab.TabCanvas.enabled = visible;
            }
        }
    }
}

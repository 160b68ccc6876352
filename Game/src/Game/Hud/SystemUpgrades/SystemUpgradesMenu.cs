/*
 * Runs the system upgrades menu: three upgrade pages (green, red and blue) shown as horizontally
 * sliding sub-tabs, plus a context panel for one selected upgrade. OnShow shows a bottom bar,
 * subscribes two input handlers and calls PauseTime unless in the editor, paused at level start or
 * in the main menu; OnHide unsubscribes the handlers and resumes time under the inverse of those
 * conditions. Tab changes go through ShowSubTab, which stores the new index and then builds a
 * DOTween sequence that slides the tabs and calls ShowSubPage and HideSubPage. FocusOnUpgrade
 * switches to an upgrade's tab, then waits for its button to become active before selecting it for
 * navigation.
 */
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Utils;
using Game.Context;
using Game.Controller;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.ContextPanel;
using Game.Hud.MainMenu;
using UIElements;
using UIElements.Layout;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Hud.SystemUpgrades
{
    /// <summary>
    /// Sub-tab indices 0, 1 and 2 mean the green, red and blue pages throughout; in ShowSubPage,
    /// HideSubPage and GetUpgradeIfShown any index other than 0 or 1 falls through to the blue
    /// page.
    /// </summary>
    public class SystemUpgradesMenu : AbstractUiView
    {
        #region Inspector
        
        [Header("Page elements")]
        
        [SerializeField]
        private NormalButton closeButton;
        public NormalButton CloseButton => closeButton;
        
        [SerializeField]
        private SystemUpgradeContextPanelView systemUpgradeContextPanelView;
        public SystemUpgradeContextPanelView SystemUpgradeContextPanelView => systemUpgradeContextPanelView;
        
        [SerializeField]
        private GameObject systemUpgradeContextPanel;
        
        [SerializeField]
        private SizeConstrainedScrollContent contextPanelSizeConstrainer;
        
        [SerializeField]
        private RectTransform contextPanelArea;
        
        [Header("System upgrade pages")]
        
        [SerializeField]
        private SubTabLayer subTabConfiguration;

        [Space]
        
        [SerializeField]
        private SystemUpgradesPage greenSystemUpgradesPage;

        [SerializeField]
        private SystemUpgradesPage redSystemUpgradesPage;
        
        [SerializeField]
        private SystemUpgradesPage blueSystemUpgradesPage;
        
        [Space]
        
        [SerializeField]
        private RectTransform mainCanvasRect;

        /// <summary>
        /// The running slide sequence, or null once it has finished. A new transition completes the
        /// old one first, so two slides never fight over the same tab positions.
        /// </summary>
        private Sequence subTabTransitionAnimation;

        #endregion

        #region Properties
        
        /// <summary>
        /// The item the context panel was last built from, or null after HideContextPanel.
        /// ShowUpgradeContextPanel uses it to skip rebuilding for the same Id, and
        /// FocusOnAnyUpgrade prefers it.
        /// </summary>
        private ResearchController.ResearchItem shownContextPanelItem;
        private bool inEditor => Deps.CurrentMode == GameMode.Editor;
        
        #endregion

        #region Member
        
        private const float AnimationDuration = 0.5f;
        /// <summary>
        /// Subtracted from the context area height to give the panel's maximum height; for example,
        /// an area 2000 tall allows at most 830.
        /// </summary>
        private const float ContextAreaOccupiedSpace = 1170f;
        
        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();
            // Starting hidden also leaves shownContextPanelItem null, so the first
            // ShowUpgradeContextPanel always builds the panel.
            HideContextPanel();
        }

        protected override void OnShow()
        {
            base.OnShow();
            Deps.UI.BottomBarController.ShowBottomBar(new SystemUpgradesBottomBarPlaceable());
            closeButton.ClearHighlight();
            // These subscriptions are removed in OnHide with the same handlers; if the pairs
            // differ, a handler keeps firing while the menu is hidden or fires twice after the
            // next show.
            Deps.InputActions.GameControls.SecondaryAction.performed += SecondaryActionPerformed;
            Deps.InputActions.GameControls.PlayUpgradeTutorial.performed += systemUpgradeContextPanelView.PlayUpgradeTutorialPerformed;
            // OnHide checks the same three flags inverted before resuming, so time is resumed only
            // in the cases where it was paused here, as long as the flags have not changed in
            // between.
            if (!inEditor && 
                !Deps.GameController.PauseLevelStart && 
                !Deps.MenuController.MainMenuShown)
            {
                Deps.GameControllers.TimeController.PauseTime(false);
            }

            // Before loading has finished, no sub page is shown, although the bottom bar, handlers
            // and pause above have already been applied.
            if (!Deps.GameController.Loaded)
            {
                return;
            }
            
            ShowSubPage();
        }

        public void ClosedClicked()
        {
            Ctx.Deps.MenuController.HideSystemUpgrades();
        }

        protected override void OnHide()
        {
            base.OnHide();
            closeButton.ClearHighlight();
            Deps.InputActions.GameControls.SecondaryAction.performed -= SecondaryActionPerformed;
            Deps.InputActions.GameControls.PlayUpgradeTutorial.performed -= systemUpgradeContextPanelView.PlayUpgradeTutorialPerformed;
            if (inEditor || 
                Deps.GameController.PauseLevelStart || 
                Deps.MenuController.MainMenuShown)
            {
                return;
            }
            
            Deps.GameControllers.TimeController.ResumeTime();
        }
        
        /// <summary>
        /// Closes the menu the same way as the close button.
        /// </summary>
        private void SecondaryActionPerformed(InputAction.CallbackContext context)
        {
            Deps.MenuController.HideSystemUpgrades();
        }

        #endregion

        #region Page Logic
        
        public void ShowGreenUpgrades() => ShowSubTab(0);
        public void ShowRedUpgrades() => ShowSubTab(1);
        public void ShowBlueUpgrades() => ShowSubTab(2);
        
        /// <summary>
        /// Switches to the upgrade's tab, then scrolls that page to it; a type outside the three
        /// colours does nothing.
        /// </summary>
        public void ShowUpgrade(ResearchController.ResearchItem upgradeToShow)
        {
            switch (upgradeToShow.Type)
            {
                case ResearchController.ResearchType.Green:
                    ShowGreenUpgrades();
                    greenSystemUpgradesPage.ScrollToUpgrade(upgradeToShow);
                    break;
                
                case ResearchController.ResearchType.Red:
                    ShowRedUpgrades();
                    redSystemUpgradesPage.ScrollToUpgrade(upgradeToShow);
                    break;
                
                case ResearchController.ResearchType.Blue:
                    ShowBlueUpgrades();
                    blueSystemUpgradesPage.ScrollToUpgrade(upgradeToShow);
                    break;
            }
        }

        /// <summary>
        /// No bounds check: an index outside TabNames throws.
        /// </summary>
        public GameObject GetSubTabSelectorButton(int subTabIndex)
            => subTabConfiguration.SubTabSelector.TabNames[subTabIndex].gameObject;
        
        /// <summary>
        /// Because this is async void, control returns to the caller at the first await, so callers
        /// cannot wait for the focus to finish.
        /// </summary>
        public async void FocusOnUpgrade(ResearchController.ResearchItem upgradeToShow)
        {
            ShowUpgrade(upgradeToShow);
            await FocusOnUpgradeLate(upgradeToShow);
        }
        
        /// <summary>
        /// Prefers the item in the context panel, looked up again by Id; otherwise picks the first
        /// unlocked item of the active tab's colour. First throws if nothing matches, for example
        /// when every item of that colour is locked.
        /// </summary>
        public void FocusOnAnyUpgrade()
        {
            if (shownContextPanelItem != null)
            {
                FocusOnUpgrade(Deps.ResearchController.ResearchItems.First(item => item.Id == shownContextPanelItem.Id));
                return;
            }

            if (subTabConfiguration.ActiveSubTabIndex == 0)
            {
                FocusOnUpgrade(Deps.ResearchController.ResearchItems.First(item => 
                    item.Type == ResearchController.ResearchType.Green && !item.Locked));
                return;
            }
            
            if (subTabConfiguration.ActiveSubTabIndex == 1)
            {
                FocusOnUpgrade(Deps.ResearchController.ResearchItems.First(item => 
                    item.Type == ResearchController.ResearchType.Red&& !item.Locked));
                return;
            }
            
            FocusOnUpgrade(Deps.ResearchController.ResearchItems.First(item => 
                item.Type == ResearchController.ResearchType.Blue && !item.Locked));
        }

        /// <summary>
        /// Acts only when the upgrade belongs to the active tab. After ShowUpgrade this holds,
        /// because ShowSubTab sets the index before it animates.
        /// </summary>
        private async Task FocusOnUpgradeLate(ResearchController.ResearchItem upgradeToShow)
        {
            var upgradeButton = GetUpgradeIfShown(upgradeToShow)?.SystemUpgradeButton;
            if (upgradeButton != null)
            {
                // Waits up to one second for the button to become active, since the tab is only
                // activated by the sequence's first callback.
                await new WaitUntilWithTimeout(() => upgradeButton.gameObject.activeInHierarchy, 1f, false);
                upgradeButton.UpdateInfo();
                await new WaitForFixedUpdate();
                upgradeButton.OnSelect(null);
                // The null-conditional access means a null Deps after the waits skips setting
                // navigation instead of throwing.
                Deps?.InputController.SetNavigationIfActive(upgradeButton.gameObject);
            }
        }
        
        public void NextSubTab()
        {
            Deps.EventManager.TriggerMenuSubTabSwitched();
            
            // Wraps around: with three tabs, moving next from index 2 goes to 0.
            if (subTabConfiguration.ActiveSubTabIndex == subTabConfiguration.SubTabs.Length - 1)
            {
                ShowSubTab(0);
            }
            else
            {
                ShowSubTab(subTabConfiguration.ActiveSubTabIndex + 1);
            }
        }
        
        public void PreviousSubTab()
        {
            Deps.EventManager.TriggerMenuSubTabSwitched();
            
            // Wraps the other way: moving previous from index 0 goes to the last tab, index 2 with
            // three tabs.
            if (subTabConfiguration.ActiveSubTabIndex == 0)
            {
                ShowSubTab(subTabConfiguration.SubTabs.Length - 1);
            }
            else
            {
                ShowSubTab(subTabConfiguration.ActiveSubTabIndex - 1);
            }
        }

        /// <summary>
        /// The public overload never forces, so choosing the current tab only shows its page again.
        /// </summary>
        public void ShowSubTab(int subTabIndex) => ShowSubTab(subTabIndex, false);
        
        private void ShowSubTab(int subTabIndex, bool forceShow = false)
        {
            // Rejects, for example, index 3 when there are three tabs.
            if (subTabIndex > subTabConfiguration.SubTabs.Length - 1 || subTabIndex < 0)
            {
                throw new System.IndexOutOfRangeException();
            }

            // Same tab without force: there is no animation, and the page is only refreshed.
            if (!forceShow && subTabConfiguration.ActiveSubTabIndex == subTabIndex)
            {
                ShowSubPage();
                return;
            }

            // The previous tab must be read before the assignment, because ActiveSubTab follows
            // the new index afterwards.
            var previousSubTab = subTabConfiguration.ActiveSubTab;
            var previousSubTabIndex = subTabConfiguration.ActiveSubTabIndex;
            
            subTabConfiguration.ActiveSubTabIndex = subTabIndex;
            
            AnimateToSubTab(previousSubTab, previousSubTabIndex, subTabConfiguration.ActiveSubTab, subTabIndex);
        }

        private void AnimateToSubTab(
            SubTabConfig previousSubTab, 
            int previousSubTabIndex, 
            SubTabConfig newSubTab, 
            int newSubTabIndex)
        {
            // Completing with callbacks jumps the old slide to its end and runs its hide callback
            // and OnComplete, which clears the field before the new sequence is stored.
            subTabTransitionAnimation?.Complete(true);

            // Equal indices, which only happen when forced, leave the old tab at its current x.
            var animateToPosition = previousSubTab.TabRect.anchoredPosition.x;
            
            // Moving to a higher index places the new tab one canvas width to the right (for
            // example at 1920) and sends the old tab to -1920. A lower index mirrors this.
            if (previousSubTabIndex < newSubTabIndex)
            {
                animateToPosition = -mainCanvasRect.sizeDelta.x;
                newSubTab.TabRect.anchoredPosition = 
                    new Vector2(mainCanvasRect.sizeDelta.x, newSubTab.TabRect.anchoredPosition.y);
            }
            else if (previousSubTabIndex > newSubTabIndex)
            {
                animateToPosition = mainCanvasRect.sizeDelta.x;
                newSubTab.TabRect.anchoredPosition = 
                    new Vector2(-mainCanvasRect.sizeDelta.x, newSubTab.TabRect.anchoredPosition.y);
            }
            
            // The prepended callback enables the new tab, shows its page and syncs the selector
            // before anything moves; the joined tween slides the new tab to x 0 over 0.5 seconds.
            subTabTransitionAnimation = DOTween
                .Sequence()
                .PrependCallback(() =>
                {
                    newSubTab.TabGroup.interactable = true;
                    newSubTab.TabGroup.blocksRaycasts = true;
                    // DeactiveTabWhenHidden chooses between toggling the GameObject and toggling
                    // the Canvas; the hide callback below must use the same choice.
                    if (subTabConfiguration.DeactiveTabWhenHidden)
                    {
                        newSubTab.TabRect.gameObject.SetActive(true);
                    }
                    else
                    {
                        newSubTab.TabCanvas.enabled = true;
                        newSubTab.TabGroup.blocksRaycasts = true;
                        newSubTab.TabRect.gameObject.SetActiveWithCheck(true);
                    }
                    ShowSubPage();
                    subTabConfiguration.SubTabSelector.SelectedTabIndex = subTabConfiguration.ActiveSubTabIndex;
                })
                .Join(newSubTab.TabRect.DOAnchorPosX(0, AnimationDuration).SetEase(Ease.InOutSine));

            // The old tab slides out alongside the new one, and the appended callback hides it
            // only after the slide, so it stays visible while moving.
            if (previousSubTabIndex != newSubTabIndex)
            {
                subTabTransitionAnimation.Join(previousSubTab.TabRect.DOAnchorPosX(animateToPosition, AnimationDuration).SetEase(Ease.InOutSine))
                    .AppendCallback(() =>
                    {
                        previousSubTab.TabGroup.interactable = false;
                        previousSubTab.TabGroup.blocksRaycasts = false;
                        HideSubPage(previousSubTabIndex);
                        if (subTabConfiguration.DeactiveTabWhenHidden)
                        {
                            previousSubTab.TabRect.gameObject.SetActive(false);
                        }
                        else
                        {
                            previousSubTab.TabCanvas.enabled = false;
                            previousSubTab.TabGroup.blocksRaycasts = false;
                        }
                    });
            }

            // Clearing the field on completion stops a finished sequence from being completed
            // again by the next transition.
            subTabTransitionAnimation.OnComplete(() => subTabTransitionAnimation = null).Play();
        }

        private void ShowSubPage()
        {
            if (subTabConfiguration.ActiveSubTabIndex == 0)
            {
                greenSystemUpgradesPage.ShowSubPage();
                return;
            }

            if (subTabConfiguration.ActiveSubTabIndex == 1)
            {
                redSystemUpgradesPage.ShowSubPage();
                return;
            }
            
            blueSystemUpgradesPage.ShowSubPage();
        }
        
        private void HideSubPage(int hiddenSubTabIndex)
        {
            if (hiddenSubTabIndex == 0)
            {
                greenSystemUpgradesPage.HideSubPage();
                return;
            }

            if (hiddenSubTabIndex == 1)
            {
                redSystemUpgradesPage.HideSubPage();
                return;
            }
            
            blueSystemUpgradesPage.HideSubPage();
        }

        public bool IsSubTabActive(int subTabIndex)
        {
            return subTabConfiguration.ActiveSubTabIndex == subTabIndex;
        }

        /// <summary>
        /// Only the colour-to-index mapping is compared, not whether the page actually holds the
        /// item; an unknown type maps to -1 and is never shown.
        /// </summary>
        public bool IsUpgradeShown(ResearchController.ResearchItem researchItem)
        {
            var activeTab = subTabConfiguration.ActiveSubTabIndex;
            var upgradeTab = researchItem.Type switch
                             {
                                 ResearchController.ResearchType.Green => 0,
                                 ResearchController.ResearchType.Red => 1,
                                 ResearchController.ResearchType.Blue => 2,
                                 _ => -1
                             };
            return activeTab == upgradeTab;
        }
        
        /// <summary>
        /// Returns null for an item off the active tab; otherwise the active page does the lookup.
        /// </summary>
        public SystemUpgradeItem GetUpgradeIfShown(ResearchController.ResearchItem researchItem)
        {
            if (!IsUpgradeShown(researchItem))
            {
                return null;
            }

            if (subTabConfiguration.ActiveSubTabIndex == 0)
            {
                return  greenSystemUpgradesPage.GetSystemUpgradeItem(researchItem);    
            }
            
            if (subTabConfiguration.ActiveSubTabIndex == 1)
            {
                return redSystemUpgradesPage.GetSystemUpgradeItem(researchItem);    
            }
            
            return blueSystemUpgradesPage.GetSystemUpgradeItem(researchItem);
        }
        
        #endregion

        #region Context Panel
        
        public void ShowUpgradeContextPanel(ResearchController.ResearchItem researchItem)
        {
            // The height limit is recomputed from the current area on every call, before the early
            // return, so a resized area is applied even for the same item.
            contextPanelSizeConstrainer.MaxHeight = contextPanelArea.rect.height - ContextAreaOccupiedSpace;
            // Same Id with the panel already open: only the research status is refreshed, keeping
            // the existing view instead of rebuilding it.
            if (shownContextPanelItem != null && 
                shownContextPanelItem.Id == researchItem.Id &&
                systemUpgradeContextPanel.activeSelf)
            {
                systemUpgradeContextPanelView.UpdateResearchStatus();
                return;
            }
            
            // A different item gets a fresh model, and the panel is activated and remembered only
            // after Init.
            systemUpgradeContextPanelView.Init(new SystemUpgradeContextPanelModel(researchItem));
            
            systemUpgradeContextPanel.SetActiveWithCheck(true);

            shownContextPanelItem = researchItem;
        }
        /// <summary>
        /// Clearing the item makes the next ShowUpgradeContextPanel rebuild the view.
        /// </summary>
        public void HideContextPanel()
        {
            shownContextPanelItem = null;
            systemUpgradeContextPanel.SetActiveWithCheck(false);
        }
        
        #endregion
    }
}

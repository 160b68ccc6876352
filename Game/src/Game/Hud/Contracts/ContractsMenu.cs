/*
 * Shows the contracts menu in one of two layouts chosen by the current game mode. In the editor it
 * shows a single editor view. In play it shows a tabbed layout where tab 0 is the active-contracts
 * view and tab 1 is the offered-contracts view. Opening the menu may pause game time and binds the
 * secondary input action to close the menu; hiding it undoes both, unless a level-start pause, the
 * main menu or a focus view is up. Tab changes wrap around at either end and slide the old and new
 * tabs horizontally in one DOTween sequence. Each shown sub page is paired with a matching
 * bottom-bar variant.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Controller;
using Game.FocusViews;
using Game.GameIcons;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.MainMenu;
using Game.Level;
using UIElements;
using UnityEngine;

namespace Game.Hud.Contracts
{
    public class ContractsMenu : AbstractUiView
    {
        [Header("Page elements")]
        [SerializeField] private NormalButton closeButton;
        [Space]
        [SerializeField] private RectTransform mainCanvasRect;
        [Header("Play mode")]
        [SerializeField] private GameObject pages;
        [SerializeField] private GameObject tabSelector;
        /// <summary>
        /// Holds the tabs, the active index and the selector; the code maps index 0 to the
        /// active-contracts view and index 1 to the offered-contracts view.
        /// </summary>
        [SerializeField] private SubTabLayer subTabConfiguration;
        [Space]
        [SerializeField] private ActiveContractsView activeContractsView;
        [SerializeField] private OfferedContractsView offeredContractsView;
        [Header("Editor")]
        [SerializeField] private EditorContractsView editorContractsView;
        /// <summary>
        /// The transition currently playing, or null when none is running; it is force-completed
        /// before a new one starts.
        /// </summary>
        private Sequence subTabTransitionAnimation;

        /// <summary>
        /// Length of one tab slide in seconds.
        /// </summary>
        private const float AnimationDuration = 0.5f;

        public NormalButton CloseButton => closeButton;

        /// <summary>
        /// Read from the current mode on every access, so it follows mode switches without caching.
        /// </summary>
        private bool inEditor => Ctx.Deps.CurrentMode == GameMode.Editor;

        protected override void Awake()
        {
            base.Awake();
            // Applies the layout once before subscribing, because the mode-change and level-start
            // events only cover later changes.
            ShowRelevantContent();
            Deps.EventManager.GameModeChanged += ShowRelevantContent;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        /// <summary>
        /// A new level can use a different scoring model, which decides whether the tab selector is
        /// shown.
        /// </summary>
        private void OnLevelStarted(object[] args)
        {
            ShowRelevantContent();
        }

        protected override void OnShow()
        {
            base.OnShow();
            closeButton.ClearHighlight();
            // Removed again in OnHide, so the secondary action closes the menu only while it is
            // shown.
            Deps.InputActions.GameControls.SecondaryAction.performed += SecondaryActionPerformed;

            // Time is paused only in play mode when neither a level-start pause nor the main menu
            // is active; OnHide resumes it under the mirrored conditions.
            if (!(inEditor || Deps.GameController.PauseLevelStart || Deps.MenuController.MainMenuShown))
            {
                Deps.GameControllers.TimeController.PauseTime();
            }

            // In play mode, no sub page or bottom bar is shown before the game has loaded, but
            // time may already have been paused above.
            if (!inEditor && !Deps.GameController.Loaded)
            {
                return;
            }


            ShowSubPage();
        }

        protected override void OnHide()
        {
            base.OnHide();
            closeButton.ClearHighlight();
            Deps.InputActions.GameControls.SecondaryAction.performed -= SecondaryActionPerformed;

            
            // Under any of these conditions the sub pages stay as they are and time is not
            // resumed.
            if (Deps.GameController.PauseLevelStart 
                || Deps.MenuController.MainMenuShown 
                || Deps.FocusViewController.IsFocusViewActive())
            {
                return;
            }
            
            // The editor view is the only one to hide here, and time is left alone because OnShow
            // never pauses it in the editor.
            if (inEditor)
            {
                editorContractsView.HideSubPage();
                return;
            }
            
            
            activeContractsView.HideSubPage();
            offeredContractsView.HideSubPage();
            // Resumed only after both tab views are hidden, matching the pause made in OnShow.
            Deps.GameControllers.TimeController.ResumeTime();
        }

        private void OnDestroy()
        {
            // Removes both handlers added in Awake.
            Deps.EventManager.GameModeChanged -= ShowRelevantContent;
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        private void ShowRelevantContent()
        {
            if (inEditor)
            {
                pages.SetActiveWithCheck(false);
                tabSelector.SetActiveWithCheck(false);
                editorContractsView.gameObject.SetActiveWithCheck(true);

                return;
            }

            /* Enable active contract tab, disable tab selector, offered contract tab if score model */
            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Score)
            {
                // This branch is taken for the Score model only; a null current level yields null,
                // which goes to the else branch and shows the tab selector. The active tab index
                // itself is not changed here.
                activeContractsView.gameObject.SetActive(true);
                offeredContractsView.gameObject.SetActive(false);
                tabSelector.SetActiveWithCheck(false);
            }
            else
            {
                tabSelector.SetActiveWithCheck(true);
            }

            // Runs for every play-mode case, after the branch above has set up the tabs.
            pages.SetActiveWithCheck(true);
            editorContractsView.gameObject.SetActiveWithCheck(false);
        }

        private void SecondaryActionPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // The callback context is ignored; any performed secondary action closes the menu, the
            // same as ClosedClicked.
            Deps.MenuController.HideContracts();
        }

        public void ClosedClicked()
        {
            Ctx.Deps.MenuController.HideContracts();
        }

        public void BeforeCloseCallback()
        {
            /* If in editor mode, there's no tab based layout. */
            if (inEditor)
            {
                editorContractsView.BeforeCloseCallback();
                return;
            }

            // Forwards to the view of the active tab; an index other than 0 or 1 does nothing.
            if (subTabConfiguration.ActiveSubTabIndex == 0)
            {
                activeContractsView.BeforeCloseCallback();
                return;
            }

            if (subTabConfiguration.ActiveSubTabIndex == 1)
            {
                offeredContractsView.BeforeCloseCallback();
            }
        }

        public void NextSubTab()
        {
            /* If in editor mode, there's no tab based layout. */
            if (inEditor)
            {
                return;
            }

            // Raised before the index changes, including the wrap-around case.
            Deps.EventManager.TriggerMenuSubTabSwitched(); // Notify listeners for TutorialStep.MenuSubTabClicked

            // Wraps forward: with two tabs, index 1 goes back to 0.
            if (subTabConfiguration.ActiveSubTabIndex == subTabConfiguration.SubTabs.Length - 1)
            {
                ShowSubTab(0);
                return;
            }

            ShowSubTab(subTabConfiguration.ActiveSubTabIndex + 1);
        }

        public void PreviousSubTab()
        {
            /* If in editor mode, there's no tab based layout. */
            if (inEditor)
            {
                return;
            }

            Deps.EventManager.TriggerMenuSubTabSwitched(); // Notify listeners for TutorialStep.MenuSubTabClicked

            if (subTabConfiguration.ActiveSubTabIndex == 0)
            {
                // Wraps backward: with two tabs, index 0 goes to 1.
                ShowSubTab(subTabConfiguration.SubTabs.Length - 1);
                return;
            }

            ShowSubTab(subTabConfiguration.ActiveSubTabIndex - 1);
        }

        /// <summary>
        /// Show the sub tab with the given index. If it is already active, nothing will happen.
        /// </summary>
        /// <param name="subTabIndex">The index of the sub tab to show. A IndexOutOfRangeException will be thrown if the index is not valid.</param>
        public void ShowSubTab(int subTabIndex)
        {
            // The public overload never forces the animation, so reselecting the current tab only
            // refreshes its sub page.
            ShowSubTab(subTabIndex, false);
        }

        /// <summary>
        /// Show the sub tab with the given index.
        /// </summary>
        /// <param name="subTabIndex">The index of the sub tab to show. A IndexOutOfRangeException will be thrown if the index is not valid.</param>
        /// <param name="forceShow">When true, the tab will play the show animation even if it is already active.</param>
        private void ShowSubTab(int subTabIndex, bool forceShow = false)
        {
            /* If in editor mode, there's no tab based layout. */
            if (inEditor)
            {
                return;
            }

            // With two tabs, only 0 and 1 pass this check.
            if (subTabIndex > subTabConfiguration.SubTabs.Length - 1 || subTabIndex < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (!forceShow && subTabConfiguration.ActiveSubTabIndex == subTabIndex)
            {
                /* Cant show or animate the sub tab if it is already shown. */
                ShowSubPage();
                return;
            }

            var previousSubTab = subTabConfiguration.ActiveSubTab;
            var previousSubTabIndex = subTabConfiguration.ActiveSubTabIndex;
            // Updated before animating, so ShowSubPage inside the sequence's start callback reads
            // the new index.
            subTabConfiguration.ActiveSubTabIndex = subTabIndex;

            AnimateToSubTab(previousSubTab, previousSubTabIndex, subTabConfiguration.ActiveSubTab, subTabIndex);
        }

        private void AnimateToSubTab(SubTabConfig previousSubTab, int previousSubTabIndex, SubTabConfig newSubTab, int newSubTabIndex)
        {
            // Jumps any running transition to its end and fires its callbacks, so the tab it was
            // hiding is fully hidden before the new slide begins.
            subTabTransitionAnimation?.Complete(true);

            subTabConfiguration.SubTabSelector.SelectedTabIndex = subTabConfiguration.ActiveSubTabIndex;

            /* Animate the old sub tab to the right or left, depending on the animation direction.  */
            var previousTabTargetPosition = previousSubTab.TabRect.anchoredPosition.x;

            // Moving to a higher index slides content leftward. For example, with a width of 1920
            // the old tab moves from 0 to -1920 and the new tab starts at 1920 and moves to 0.
            if (previousSubTabIndex < newSubTabIndex)
            {
                /* Animate to the left */
                previousTabTargetPosition = -mainCanvasRect.sizeDelta.x;

                newSubTab.TabRect.anchoredPosition = new Vector2(mainCanvasRect.sizeDelta.x,
                                                                 newSubTab.TabRect.anchoredPosition.y);
            }
            else if (previousSubTabIndex > newSubTabIndex)
            {
                /* Animate to the right */
                previousTabTargetPosition = mainCanvasRect.sizeDelta.x;

                newSubTab.TabRect.anchoredPosition = new Vector2(-mainCanvasRect.sizeDelta.x,
                                                                 newSubTab.TabRect.anchoredPosition.y);
            }

            // The prepended callback runs at the start, so the new tab is visible and interactable
            // while it slides to x = 0.
            subTabTransitionAnimation =
                DOTween.Sequence().PrependCallback(() =>
                {
                    /* Make the new tab interactable and want the animation to finish before hiding the old tab */
                    newSubTab.TabGroup.interactable = true;
                    newSubTab.TabGroup.blocksRaycasts = true;

                    // The configuration chooses between toggling the tab's GameObject and toggling
                    // only its Canvas.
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
                }).Join(newSubTab.TabRect.DOAnchorPosX(0, AnimationDuration).SetEase(Ease.InOutSine));

            /* Make the old tab not interactable and disable it when the animation is complete */
            if (previousSubTabIndex != newSubTabIndex)
            {
                // The old tab slides in parallel with the new one; the appended callback runs
                // after both slides, so the old tab stays visible until it is off screen.
                subTabTransitionAnimation.Join(
                                             previousSubTab.TabRect.DOAnchorPosX(previousTabTargetPosition,
                                                                                 AnimationDuration)
                                                           .SetEase(Ease.InOutSine))
                                         .AppendCallback(() =>
                                          {
                                              previousSubTab.TabGroup.interactable = false;
                                              previousSubTab.TabGroup.blocksRaycasts = false;

                                              // Hides only the view of the tab that left; the new
                                              // view was shown at the start of the sequence.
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

            // Clearing the field lets the next transition skip the Complete call.
            subTabTransitionAnimation.OnComplete(() => { subTabTransitionAnimation = null; }).Play();
        }

        /// <summary>
        /// Chooses the view from the mode and the active index and shows the bottom bar that
        /// matches it; an index other than 0 or 1 shows nothing.
        /// </summary>
        private void ShowSubPage()
        {
            if (inEditor)
            {
                editorContractsView.ShowSubPage();
                Deps.UI.BottomBarController.ShowBottomBar(new EditorContractsBottomBarPlaceable());
                return;
            }

            if (subTabConfiguration.ActiveSubTabIndex == 0)
            {
                activeContractsView.ShowSubPage();
                Deps.UI.BottomBarController.ShowBottomBar(new ActiveContractsBottomBarPlaceable());
                return;
            }

            if (subTabConfiguration.ActiveSubTabIndex == 1)
            {
                offeredContractsView.ShowSubPage();
                Deps.UI.BottomBarController.ShowBottomBar(new OfferedContractsBottomBarPlaceable());
            }
        }

        /// <summary>
        /// Called only from the transition's end callback, which never runs in the editor, so there
        /// is no editor case.
        /// </summary>
        private void HideSubPage(int hiddenSubTabIndex)
        {
            if (hiddenSubTabIndex == 0)
            {
                activeContractsView.HideSubPage();
                return;
            }

            if (hiddenSubTabIndex == 1)
            {
                offeredContractsView.HideSubPage();
            }
        }

        public void ShowActiveContracts()
        {
            ShowSubTab(0);
        }

        public void ShowOfferedContracts()
        {
            ShowSubTab(1);
        }

        /// <summary>
        /// Opens the correct tab (editor or gameplay contracts) and sets the given contract.
        /// </summary>
        /// <param name="contract">Desired contract to show.</param>
        /// <param name="scrollToContract">Whether to scroll to the selected contract in the list.
        /// When opened from hotkey, this is set to false, because contract selection is not done.
        ///</param>
        public void ShowContract(Contract.Contract contract, bool scrollToContract)
        {
            if (inEditor)
            {
                editorContractsView.SetContract(contract, scrollToContract);
                return;
            }

            // Offered contracts go to tab 1 and any other status goes to tab 0. The contract is
            // set before the tab is shown, so ShowSubPage already has it.
            if (contract.Status == Contract.ContractStatus.OFFERED)
            {
                offeredContractsView.SetContract(contract, scrollToContract);
                ShowSubTab(1);
            }
            else
            {
                activeContractsView.SetContract(contract, scrollToContract);
                ShowSubTab(0);
            }
        }
    }
}

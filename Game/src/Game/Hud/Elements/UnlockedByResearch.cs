/*
 * Locks a UI subtree until at least one research in UnlockedBy is satisfied. With ResearchedValue
 * set, a research counts when its researched value reaches that threshold; otherwise, when it has
 * been researched at all. Awake gives every child Selectable a Tooltip and hooks an appender that
 * adds the lock reason to tooltip text. State is refreshed on enable, on level start and when a
 * listed research completes. A press while locked opens system upgrades at the first listed
 * research.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Level;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Elements {
    public class UnlockedByResearch : MonoBehaviour, IPointerDownHandler {
        public bool Unlocked { get; private set; }
        public List<ResearchController.Research> UnlockedBy;

        public bool ControlInteractivity = true;
        [SerializeField]
        private bool specificStaticValue;
        [SerializeField]
        private int staticResearchedValue;
        /// <summary>
        /// Null means "researched at all"; a number is the minimum researched value.
        /// specificStaticValue copies staticResearchedValue into it in Awake.
        /// </summary>
        [SerializeField]
        public int? ResearchedValue;
        [SerializeField, Tooltip("Optional")]
        private CustomButton managedCustomButton;
    
        private CachedLocalizedString lsUnlockedBy;
        private CachedLocalizedString lsLockedByMap;
        
        private List<Selectable> interactables;
        private List<Tooltip> tooltips;

        private void Awake() {
            if (Ctx.Deps.CurrentMode == GameMode.Editor) {
                enabled = false;
            }
            
            if (specificStaticValue) {
                ResearchedValue = staticResearchedValue;
            }

            // Inactive children are included, so hidden controls are also locked and get tooltips.
            interactables = new List<Selectable>(GetComponentsInChildren<Selectable>(true));
            tooltips = new List<Tooltip>(GetComponentsInChildren<Tooltip>(true));
            foreach (Selectable selectable in interactables) {
                if (selectable.GetComponent<Tooltip>() != null) {
                    continue;
                }

                Tooltip newTooltip = selectable.gameObject.AddComponent<Tooltip>();
                tooltips.Add(newTooltip);
            }

            foreach (Tooltip tooltip in tooltips) {
                tooltip.TooltipAppender = UnlockByMessageAppender;
            }

            lsUnlockedBy = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "unlocked_by");
            lsLockedByMap = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "research_locked_for_level_hint");
        }

        /// <summary>
        /// Passes the message through unchanged when the component is disabled, in the editor, with
        /// no research list, or when any listed research is satisfied. Otherwise it appends to the
        /// message after a blank line. Economy levels get one unlocked_by line per research item;
        /// other scoring models get a single locked-for-level hint. The result arrives through
        /// localization callbacks.
        /// </summary>
        private void UnlockByMessageAppender(string messageToAppendTo, Action<string> resultHandler) {
            if (!enabled) {
                resultHandler(messageToAppendTo);
                return;
            }

            if (Ctx.Deps.CurrentMode == GameMode.Editor || UnlockedBy == null || UnlockedBy.Count == 0) {
                resultHandler(messageToAppendTo);
                if (UnlockedBy?.Count == 0) {
                    Debug.LogWarning("UnlockedByResearch enabled without Research being set before OnEnable");
                }
                return;
            }

            foreach (ResearchController.Research research in UnlockedBy) {
                if (IsResearched(research)) {
                    resultHandler(messageToAppendTo);
                    return;
                }
            }
            
            var sb = new System.Text.StringBuilder();
            if (!StringUtils.IsNullEmptyOrWhiteSpace(messageToAppendTo)) {
                sb.Append(messageToAppendTo);
                sb.Append("\n\n");
            }

            int stringsFilled = 0;
            if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy) {
                foreach (ResearchController.Research research in UnlockedBy) {
                    ResearchController.ResearchItem researchItem = GetResearchItem(research);
                    if (researchItem == null) {
                        continue;
                    }
                    
                    lsUnlockedBy.FillLocalizedStringOnce(s => {
                        sb.Append(s);
                        sb.Append("\n");
                        // The handler runs when the count of appended lines reaches
                        // UnlockedBy.Count; with two research entries it fires after the second
                        // line.
                        if (++stringsFilled == UnlockedBy.Count) {
                            resultHandler(sb.ToString());
                        }
                    }, researchItem.Title);
                }

            } else {
                lsLockedByMap.FillLocalizedStringOnce(s => {
                    sb.Append(s);
                    resultHandler(sb.ToString());
                });
            }
        }

        private void OnEnable() {
            Ctx.Deps.EventManager.ResearchCompleted += ResearchCompleted;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
            RefreshUnlockedState();
        }

        private void OnDisable() {
            Ctx.Deps.EventManager.ResearchCompleted -= ResearchCompleted;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
        }
        
        private void LevelStarted(object[] arg0) {
            RefreshUnlockedState();
        }
        
        private void ResearchCompleted(ResearchController.ResearchItem researchItem) {
            // Completions of research outside UnlockedBy are ignored.
            if (researchItem == null || !(UnlockedBy?.Contains(researchItem.Research) ?? false)) {
                return;
            }
            
            RefreshUnlockedState();    
        }
        
        public void RefreshUnlockedState() {
            if (UnlockedBy == null) {
                // The script has not been initialized yet, because the player has never seen this panel
                return;
            }

            if (!enabled) {
                return;
            }
            
            // An empty list counts as unlocked, and any single satisfied entry unlocks. With
            // ControlInteractivity off, only Unlocked changes and the controls are left as they
            // are.
            Unlocked = UnlockedBy.Count == 0;
            foreach (ResearchController.Research research in UnlockedBy) {
                if (IsResearched(research)) {
                    Unlocked = true;
                    break;
                }
            }
            
            if (!ControlInteractivity) {
                return;
            }

            foreach (Selectable selectable in interactables) {
                selectable.interactable = Unlocked;
            }

            if (managedCustomButton != null) {
                managedCustomButton.Interactable = Unlocked;
            }
        }

        public void OnPointerDown(PointerEventData eventData) {
            if (Unlocked) {
                return;
            }
        
            if (Ctx.Deps.GameControllers == null) {
                return;
            }

            // The button sound plays only when the upgrades menu is not already open.
            if (!Ctx.Deps.MenuController.SystemUpgradesShown) {
                Ctx.Deps.UI.MenuButtonsController.SystemUpgradesButtonSounds.Play();
            }

            Ctx.Deps.MenuController.ShowSystemUpgrades(GetResearchItem(UnlockedBy.First()));
        }
    
        private bool IsResearched(ResearchController.Research researchItem) {
            // With ResearchedValue 2, a research whose researched value is 1 is not satisfied, and
            // one at 3 is.
            if (ResearchedValue != null && Ctx.Deps.ResearchController.ResearchedValue(researchItem) < (int) ResearchedValue) {
                return false;
            }
            
            if (ResearchedValue == null && !Ctx.Deps.ResearchController.HasResearched(researchItem)) {
                return false;
            }

            return true;
        }

        private ResearchController.ResearchItem GetResearchItem(ResearchController.Research research) {
            if (ResearchedValue != null) {
                return Ctx.Deps.ResearchController.GetResearchItem(research, (int) ResearchedValue);
            }

            return Ctx.Deps.ResearchController.GetResearchItem(research);
        }
    }
}

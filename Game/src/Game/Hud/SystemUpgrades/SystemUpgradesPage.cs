/*
 * Shows the upgrades of one research type in three tier columns, with a lock, unlock or complete
 * indicator for each tier. In editor mode, on Economy-scored levels, it also shows input fields
 * that edit that type's tier thresholds and throughput rewards on the research controller. Awake
 * subscribes to level-start, mode-change and tween-kill events, and the first two reset and
 * rebuild the page through InitializePage. ShowSubPage subscribes to research and selection events
 * and refreshes items, indicators, configuration and the progress bar, and HideSubPage removes
 * those subscriptions. UpdateTierIndicators compares the stored completion flags and
 * lastCheckedTier with fresh values and builds one animation sequence from the differences.
 * TierConfigurationChanged validates the edited fields, writes them back and raises
 * StartingResearchStateChanged, which calls UpdateTierIndicators again while the page is
 * subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Controller;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ResearchType = Game.ResearchController.ResearchType;

namespace Game.Hud.SystemUpgrades
{
    /// <summary>
    /// Page component for one research type, selected by the serialized pageUpgradeType; it owns
    /// the instantiated upgrade items and the tween sequences it creates.
    /// </summary>
    public class SystemUpgradesPage : AbstractUiView
    {
        /// <summary>
        /// Read-only view of the serialized type that filters which research items are instantiated
        /// and which thresholds the configuration fields edit.
        /// </summary>
        public ResearchType PageUpgradeType => pageUpgradeType;
        /// <summary>
        /// Set true at the end of ShowSubPage and false in HideSubPage; TierConfigurationChanged
        /// ignores edits while it is false, and ShowSubPage only sets up navigation when it was
        /// false.
        /// </summary>
        public bool IsPageShown { get; private set; }

        /// <summary>
        /// Gates the threshold-editing UI in UpdateTierConfiguration; every other mode gets the
        /// play layout.
        /// </summary>
        private bool inEditor => Deps.CurrentMode == GameMode.Editor;

        /// <summary>
        /// Getter returns the RequiredThroughput of the first reward that requires this page's type
        /// and pays Red points, or null when no such reward exists; the setter forwards the
        /// unwrapped value to ModifyThroughputPointReward for this type.
        /// </summary>
        private int? redPointRewardThreshold
        {
            get => Deps.ResearchController.ThroughputRewards
                .FirstOrDefault(reward =>
                    reward.RequiredThroughputType == pageUpgradeType &&
                    reward.RewardedPointsType == ResearchType.Red)
                ?.RequiredThroughput;
            set => Deps.ResearchController.ModifyThroughputPointReward(pageUpgradeType, value.Value);
        }

        /// <summary>
        /// Reads and writes the tier 2 threshold in this type's tier configuration; the setter
        /// passes tier number 2 so the controller knows which threshold to change.
        /// </summary>
        private int tier2UnlockThreshold
        {
            get => Deps.ResearchController.UpgradeTiersConfigurations[pageUpgradeType].Tier2UnlockThreshold;
            set => Deps.ResearchController.SetTierUnlockThreshold(pageUpgradeType, 2, value);
        }

        /// <summary>
        /// Same as the tier 2 property, but for tier 3, passing tier number 3 to the controller.
        /// </summary>
        private int tier3UnlockThreshold
        {
            get => Deps.ResearchController.UpgradeTiersConfigurations[pageUpgradeType].Tier3UnlockThreshold;
            set => Deps.ResearchController.SetTierUnlockThreshold(pageUpgradeType, 3, value);
        }

        /// <summary>
        /// Requires a reward whose required type and star type both equal this page's type; First
        /// throws InvalidOperationException if none exists.
        /// </summary>
        private int tierStarThreshold
        {
            get => Deps.ResearchController.ThroughputRewards.First(reward =>
                reward.RequiredThroughputType == pageUpgradeType &&
                reward.RewardedStarType == pageUpgradeType).RequiredThroughput;
            set => Deps.ResearchController.ModifyThroughputStarReward(pageUpgradeType, value);
        }

        /// <summary>
        /// Picks the first Green-throughput reward that grants neither a star type nor a point
        /// amount; the setter uses the ModifyThroughputStarReward overload that takes no type.
        /// </summary>
        private int endlessCompleteStarThreshold
        {
            get => Deps.ResearchController.ThroughputRewards.First(reward =>
                reward.RequiredThroughputType == ResearchType.Green &&
                !reward.RewardedStarType.HasValue &&
                !reward.RewardedPointsAmount.HasValue).RequiredThroughput;
            set => Deps.ResearchController.ModifyThroughputStarReward(value);
        }

        /// <summary>
        /// Its height is used in UpdateTierConfiguration to push the progress bar and the upgrade
        /// list below the configuration block.
        /// </summary>
        [Header("Tier progression bar")]
        [SerializeField]
        private RectTransform tierProgressionConfigurationRect;

        /// <summary>
        /// Activated only for Green pages in the editor Economy layout, since only those edit the
        /// Red point reward.
        /// </summary>
        [SerializeField]
        private GameObject redPointRewardConfigSection;

        //Configuration
        [SerializeField]
        private TMP_InputField tierRedPointRewardThresholdConfiguration;

        [SerializeField]
        private TMP_InputField tier2ThresholdConfiguration;

        [SerializeField]
        private TMP_InputField tier3ThresholdConfiguration;

        [SerializeField]
        private TMP_InputField tierStarThresholdConfiguration;

        [SerializeField]
        private GameObject endlessCompleteStarThresholdConfigurationSection;

        [SerializeField]
        private TMP_InputField endlessCompleteStarThresholdConfiguration;

        /// <summary>
        /// Switched to error colors by UpdateEndlessCompleteStarThresholdFieldColor when the
        /// endless threshold is not above the combined Green and Red star thresholds.
        /// </summary>
        [SerializeField]
        private ColorReplacer endlessCompleteStarInputFieldColors;

        /// <summary>
        /// Enabled under the same low-threshold condition that turns the field to error colors, and
        /// disabled otherwise.
        /// </summary>
        [SerializeField]
        private Tooltip endlessCompleteStarThresholdLowTooltip;

        //Base
        [Space]
        [SerializeField]
        private RectTransform tierProgressionBarRect;
        [SerializeField]
        private TierProgressionBar tierProgressionBar;

        /// <summary>
        /// Rebuilt on every UpdateTierIndicators call; the OnKill callback sets the field back to
        /// null, so a null here means no sequence exists.
        /// </summary>
        private Sequence tierUnlockAnimation;

        /// <summary>
        /// Each error sequence is built in CreateTweens with auto-kill off, so it can be restarted
        /// every time its field rejects input.
        /// </summary>
        private Sequence tierPointRewardInputFieldErrorSequence;

        private Sequence tier2ThresholdConfigurationErrorSequence;

        private Sequence tier3ThresholdConfigurationErrorSequence;

        private Sequence tierStarThresholdConfigurationErrorSequence;

        private Sequence endlessCompleteStarThresholdConfigurationErrorSequence;

        /// <summary>
        /// Zero marks the first indicator pass after InitializePage, which sets icons directly and
        /// skips animation; otherwise it holds the tier seen on the previous UpdateTierIndicators
        /// call.
        /// </summary>
        private int lastCheckedTier;

        /// <summary>
        /// Completion flags are first set in InstantiateUpgrades and then recomputed in
        /// UpdateTierIndicators; the previous values are what reveal a tier becoming complete or
        /// incomplete.
        /// </summary>
        private bool tier1Complete;

        private bool tier2Complete;

        private bool tier3Complete;

        [Header("Upgrades")]
        [SerializeField]
        private RectTransform upgradesContent;

        [SerializeField]
        protected SystemUpgradeItem systemUpgradeItemPrefab;

        [SerializeField]
        private ScrollRect scrollRect;

        /// <summary>
        /// Stops repeated ShowSubPage calls from adding the same handlers more than once.
        /// </summary>
        private bool eventListenersSetup;

        /// <summary>
        /// False forces the next UpdateUpgrades to destroy and re-instantiate every item instead of
        /// refreshing them.
        /// </summary>
        private bool upgradesInitialized;

        [Space]
        [SerializeField]
        protected RectTransform tier1UpgradesContent;

        [SerializeField]
        protected RectTransform tier2UpgradesContent;

        [SerializeField]
        protected RectTransform tier3UpgradesContent;

        [Header("Tier icons")]
        [SerializeField]
        private TextMeshProUGUI tier1Icon;

        [SerializeField]
        private TextMeshProUGUI tier2Icon;

        [SerializeField]
        private TextMeshProUGUI tier3Icon;

        [SerializeField]
        private Image tier1IconBackground;

        [SerializeField]
        private Image tier2IconBackground;

        [SerializeField]
        private Image tier3IconBackground;

        [SerializeField]
        private GameObject tier1NumberText;

        [SerializeField]
        private GameObject tier2NumberText;

        [SerializeField]
        private GameObject tier3NumberText;

        /// <summary>
        /// Fallback navigation target, used only when no upgrade item exists and this selectable is
        /// active in the hierarchy.
        /// </summary>
        [SerializeField]
        private Selectable firstSelected;

        [SerializeField]
        private ResearchType pageUpgradeType;

        /// <summary>
        /// Each list mirrors the instantiated children of its tier content rect;
        /// InstantiateUpgrades clears the list and destroys the children together to keep them in
        /// step.
        /// </summary>
        private List<SystemUpgradeItem> tier1Upgrades = new List<SystemUpgradeItem>();
        private List<SystemUpgradeItem> tier2Upgrades = new List<SystemUpgradeItem>();
        private List<SystemUpgradeItem> tier3Upgrades = new List<SystemUpgradeItem>();

        /// <summary>
        /// Glyph strings assigned to tierIcon.text to show the locked, unlocked and completed
        /// states.
        /// </summary>
        private const string TierLockedIcon = "\uF30D";
        private const string TierUnlockedIcon = "\uF3C1";
        private const string TierCompleteIcon = "\uF00C";

        //Other Vars
        private const float TierIndicatorAnimationSpeed = 1f;

        /// <summary>
        /// Subscribes before clearing placeholder children from the tier containers, then builds
        /// the error tweens so the input fields can flash as soon as the page is used.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.GameModeChanged += InitializePage;
            // The error sequences null their own fields when killed, so they are rebuilt after any
            // global tween kill.
            Deps.EventManager.TweensKilled += CreateTweens;
            tier1Upgrades.Clear();
            Utils.ObjectUtils.DestroyChildren(tier1UpgradesContent);
            tier2Upgrades.Clear();
            Utils.ObjectUtils.DestroyChildren(tier2UpgradesContent);
            tier3Upgrades.Clear();
            Utils.ObjectUtils.DestroyChildren(tier3UpgradesContent);
            CreateTweens();
        }

        /// <summary>
        /// Mirrors the Awake subscriptions, except that it does not remove the research handlers,
        /// which HideSubPage removes. Kill(true) completes each flash first so no field is left
        /// tinted.
        /// </summary>
        private void OnDestroy()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.GameModeChanged -= InitializePage;
            Deps.EventManager.TweensKilled -= CreateTweens;
            tierPointRewardInputFieldErrorSequence?.Kill(true);
            tier2ThresholdConfigurationErrorSequence?.Kill(true);
            tier3ThresholdConfigurationErrorSequence?.Kill(true);
            tierStarThresholdConfigurationErrorSequence?.Kill(true);
            endlessCompleteStarThresholdConfigurationErrorSequence?.Kill(true);
        }

        /// <summary>
        /// Ignores the event arguments; every level start resets the page.
        /// </summary>
        private void OnLevelStarted(object[] arg0)
        {
            InitializePage();
        }

        /// <summary>
        /// Each sequence tweens one input field's image to the critical color over 0.2 seconds.
        /// Ease.Flash with an overshoot of 2 makes it flash and end back on the starting color.
        /// </summary>
        private void CreateTweens()
        {
            tierPointRewardInputFieldErrorSequence = DOTween.Sequence()
                .Join(
                    tierRedPointRewardThresholdConfiguration.image.DOColor(Ctx.Deps.Colors.ContentCriticalColor, 0.2f)
                        .SetEase(Ease.Flash, 2f, 0f))
                .SetAutoKill(false).OnKill(() => { tierPointRewardInputFieldErrorSequence = null; });

            tier2ThresholdConfigurationErrorSequence = DOTween.Sequence()
                .Join(tier2ThresholdConfiguration.image.DOColor(Ctx.Deps.Colors.ContentCriticalColor, 0.2f)
                    .SetEase(Ease.Flash, 2f, 0f))
                .SetAutoKill(false).OnKill(() => { tier2ThresholdConfigurationErrorSequence = null; });

            tier3ThresholdConfigurationErrorSequence = DOTween.Sequence()
                .Join(tier3ThresholdConfiguration.image.DOColor(Ctx.Deps.Colors.ContentCriticalColor, 0.2f)
                    .SetEase(Ease.Flash, 2f, 0f))
                .SetAutoKill(false).OnKill(() => { tier3ThresholdConfigurationErrorSequence = null; });

            tierStarThresholdConfigurationErrorSequence = DOTween.Sequence()
                .Join(tierStarThresholdConfiguration.image.DOColor(Ctx.Deps.Colors.ContentCriticalColor, 0.2f)
                    .SetEase(Ease.Flash, 2f, 0f))
                .SetAutoKill(false).OnKill(() => { tierStarThresholdConfigurationErrorSequence = null; });

            endlessCompleteStarThresholdConfigurationErrorSequence = DOTween.Sequence().Join(
                    endlessCompleteStarThresholdConfiguration.image.DOColor(Ctx.Deps.Colors.ContentCriticalColor, 0.2f)
                        .SetEase(Ease.Flash, 2f, 0f))
                .SetAutoKill(false).OnKill(() => { endlessCompleteStarThresholdConfigurationErrorSequence = null; });
        }

        /// <summary>
        /// Resetting lastCheckedTier to 0 makes the following UpdateTierIndicators set icons
        /// without animation, and clearing upgradesInitialized makes UpdateUpgrades rebuild the
        /// items for the new level or mode.
        /// </summary>
        private void InitializePage()
        {
            lastCheckedTier = 0;
            upgradesInitialized = false;
            UpdateUpgrades();
            UpdateTierIndicators();
        }

        /// <summary>
        /// Returns before touching research data while the game is not loaded; tier indicators are
        /// refreshed in ShowSubPage, not here.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();


            if (!Deps.GameController.Loaded)
            {
                return;
            }

            UpdateUpgrades();
            UpdateTierConfiguration();
        }

        /// <summary>
        /// Completions of other research types cannot change this page's tiers, so they are
        /// ignored.
        /// </summary>
        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (researchItem.Type != pageUpgradeType)
                return;

            UpdateTierIndicators();
        }

        /// <summary>
        /// Raised at the end of TierConfigurationChanged, among other sources, so threshold edits
        /// redraw the tier indicators.
        /// </summary>
        private void OnStartingResearchStateChanged()
        {
            UpdateTierIndicators();
        }

        /// <summary>
        /// Destroys and recreates all items, sorts them into tier columns by upgrade.Tier, applies
        /// visibility and seeds the completion flags used by the first indicator comparison.
        /// </summary>
        private void InstantiateUpgrades(
            IEnumerable<ResearchController.ResearchItem> upgrades)
        {
            tier1Upgrades.Clear();
            Utils.ObjectUtils.DestroyChildren(tier1UpgradesContent);
            tier2Upgrades.Clear();
            Utils.ObjectUtils.DestroyChildren(tier2UpgradesContent);
            tier3Upgrades.Clear();
            Utils.ObjectUtils.DestroyChildren(tier3UpgradesContent);

            foreach (var upgrade in upgrades)
            {
                if (upgrade.Tier == 1)
                {
                    // Without the HappyPassengers DLC, or in Play mode with it disabled in start
                    // settings, the tier 1 CustomContractsAlt item is skipped. For example, Play
                    // mode with the DLC owned and enabled keeps it.
                    bool isCustomContractsAlt = !Deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers) || (Deps.CurrentMode == GameMode.Play &&
                                                 !Deps.LevelController.StartSettings
                                                     .HappyPassengersEnabled);
                    if (upgrade.Research == ResearchController.Research.CustomContractsAlt &&
                        isCustomContractsAlt)
                        continue;
                    var systemUpgradeItem =
                        Instantiate(systemUpgradeItemPrefab, tier1UpgradesContent);
                    systemUpgradeItem.ShownUpgrade = upgrade;
                    tier1Upgrades.Add(systemUpgradeItem);
                }
                else if (upgrade.Tier == 2)
                {
                    var systemUpgradeItem =
                        Instantiate(systemUpgradeItemPrefab, tier2UpgradesContent);
                    systemUpgradeItem.ShownUpgrade = upgrade;
                    tier2Upgrades.Add(systemUpgradeItem);
                }
                else if (upgrade.Tier == 3)
                {
                    // With the DLC owned, in editor mode or with the start setting enabled, the
                    // tier 3 CustomContracts item is skipped. In Play mode with the DLC enabled,
                    // only the Alt item therefore appears.
                    var isHappyPassengersEnabled = Deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers) && (Deps.CurrentMode == Game.Context.GameMode.Editor || Deps.LevelController.StartSettings.
                        HappyPassengersEnabled);
                    if (upgrade.Research == ResearchController.Research.CustomContracts && isHappyPassengersEnabled)
                        continue;
                    var systemUpgradeItem = Instantiate(systemUpgradeItemPrefab, tier3UpgradesContent);
                    systemUpgradeItem.ShownUpgrade = upgrade;
                    tier3Upgrades.Add(systemUpgradeItem);
                }
                else
                {
                    // Items with a tier outside 1 to 3 get no column; they are only logged.
                    Debug.LogWarning(
                        $"Upgrade {upgrade.Id} has no compatible tier set: {upgrade.Tier}");
                }
            }

            UpdateUpgradesVisibility();

            // Here completion counts every item, locked or not, and a tier with no items counts as
            // complete because Any on an empty list is false.
            tier1Complete = !tier1Upgrades.Any(upgrade => !upgrade.ShownUpgrade.Researched);
            tier2Complete = !tier2Upgrades.Any(upgrade => !upgrade.ShownUpgrade.Researched);
            tier3Complete = !tier3Upgrades.Any(upgrade => !upgrade.ShownUpgrade.Researched);

            upgradesInitialized = true;
        }

        /// <summary>
        /// When there is no current level or its scoring model is not Economy, only items flagged
        /// RelevantOutsideEndless are shown; on Economy levels every item is shown.
        /// </summary>
        private void UpdateUpgradesVisibility()
        {
            bool checkRelavancy =
                Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.Economy;

            tier1Upgrades.ForEach(upgrade =>
            {
                if (!checkRelavancy || upgrade.ShownUpgrade.RelevantOutsideEndless)
                    upgrade.Show();
                else
                    upgrade.Hide();
            });
            tier2Upgrades.ForEach(upgrade =>
            {
                if (!checkRelavancy || upgrade.ShownUpgrade.RelevantOutsideEndless)
                    upgrade.Show();
                else
                    upgrade.Hide();
            });
            tier3Upgrades.ForEach(upgrade =>
            {
                if (!checkRelavancy || upgrade.ShownUpgrade.RelevantOutsideEndless)
                    upgrade.Show();
                else
                    upgrade.Hide();
            });
        }

        /// <summary>
        /// Rebuilds when the page was reset or no item exists in any tier; otherwise refreshes each
        /// item's info and reapplies visibility without reinstantiating.
        /// </summary>
        private void UpdateUpgrades()
        {
            if (!upgradesInitialized || (tier1Upgrades.Count == 0 && tier2Upgrades.Count == 0 &&
                                         tier3Upgrades.Count == 0))
            {
                InstantiateUpgrades(
                    Deps.ResearchController.ResearchItems.Where(upgrade => upgrade.Type == pageUpgradeType));
                return;
            }

            tier1Upgrades.ForEach(upgrade => upgrade.UpdateInfo());
            tier2Upgrades.ForEach(upgrade => upgrade.UpdateInfo());
            tier3Upgrades.ForEach(upgrade => upgrade.UpdateInfo());

            UpdateUpgradesVisibility();
        }

        /// <summary>
        /// Arranges the configuration block, progress bar and upgrade list vertically; the editor
        /// Economy layout also fills the fields from the controller's current values.
        /// </summary>
        private void UpdateTierConfiguration()
        {
            if (inEditor)
            {
                if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel !=
                    ScoringModel.Economy)
                {
                    endlessCompleteStarThresholdConfigurationSection.SetActiveWithCheck(false);
                    tierProgressionConfigurationRect.gameObject.SetActiveWithCheck(false);
                    tierProgressionBar.gameObject.SetActiveWithCheck(false);
                    // Outside Economy, the editor hides the bar and configuration, so the list
                    // starts at the top.
                    upgradesContent.anchoredPosition =
                        new Vector2(0, 0);
                }
                else
                {
                    endlessCompleteStarThresholdConfigurationSection.SetActiveWithCheck(true);
                    tierProgressionConfigurationRect.gameObject.SetActiveWithCheck(true);
                    tierProgressionBar.gameObject.SetActiveWithCheck(true);
                    // The bar sits 10 units below the configuration block, and the list sits below
                    // both plus 20. For example, heights 100 and 40 put the bar at -110 and the
                    // list at -160.
                    tierProgressionBarRect.anchoredPosition = new Vector2(tierProgressionBarRect.anchoredPosition.x,
                        -(tierProgressionConfigurationRect.sizeDelta.y + 10));
                    upgradesContent.anchoredPosition =
                        new Vector2(0, -(tierProgressionConfigurationRect.sizeDelta.y +
                                         tierProgressionBarRect.sizeDelta.y + 20));

                    if (pageUpgradeType == ResearchType.Green)
                    {
                        redPointRewardConfigSection.SetActive(true);
                        // When no Green-to-Red reward exists, one is added with the default
                        // RedT0Threshold so the getter below yields a number instead of null.
                        if (redPointRewardThreshold == null)
                        {
                            //created reward
                            Deps.ResearchController.ThroughputRewards.Add(new ResearchController.ThroughputReward(
                                ResearchType.Green, Deps.ResearchController.TierDefaults.RedT0Threshold,
                                ResearchType.Red, 3));
                        }

                        // SetTextWithoutNotify fills the field without firing its value-changed
                        // callbacks.
                        tierRedPointRewardThresholdConfiguration.SetTextWithoutNotify(
                            redPointRewardThreshold.ToString());
                    }
                    else
                    {
                        redPointRewardConfigSection.SetActive(false);
                    }

                    tier2ThresholdConfiguration.SetTextWithoutNotify(tier2UnlockThreshold.ToString());
                    tier3ThresholdConfiguration.SetTextWithoutNotify(tier3UnlockThreshold.ToString());
                    tierStarThresholdConfiguration.SetTextWithoutNotify(tierStarThreshold.ToString());
                    endlessCompleteStarThresholdConfiguration.SetTextWithoutNotify(endlessCompleteStarThreshold
                        .ToString());
                    // Refreshed after the fields are filled, so the warning color matches the
                    // values just loaded.
                    UpdateEndlessCompleteStarThresholdFieldColor();
                }
            }
            else
            {
                // Outside the editor, the configuration block is hidden, the bar moves to the top,
                // and the list sits 10 units below the bar.
                endlessCompleteStarThresholdConfigurationSection.SetActiveWithCheck(false);
                tierProgressionConfigurationRect.gameObject.SetActiveWithCheck(false);
                tierProgressionBarRect.anchoredPosition = new Vector2(tierProgressionBarRect.anchoredPosition.x, 0);
                upgradesContent.anchoredPosition =
                    new Vector2(0, -(tierProgressionBarRect.sizeDelta.y + 10));
            }
        }

        /// <summary>
        /// Recomputes tier completion and the current tier, then lets UpdateTierIndicator append
        /// transition animations to one fresh sequence.
        /// </summary>
        private void UpdateTierIndicators()
        {
            // Completing with callbacks applies the final icon states of an unfinished animation
            // before the new comparison starts.
            if (tierUnlockAnimation != null)
            {
                tierUnlockAnimation.Complete(true);
            }

            tierUnlockAnimation = DOTween.Sequence().SetAutoKill(false).OnKill(() =>
            {
                tierUnlockAnimation = null;
            });

            //Has tier been recently complete / unlocked
            var tier1Complete_Prev = this.tier1Complete;
            // An item keeps its tier incomplete only if it is unresearched and either unlocked or
            // locked for a reason other than LevelConfiguration. For example, one researched item
            // plus one unresearched item locked by level configuration still counts as complete.
            tier1Complete =
                !tier1Upgrades.Any(upgrade =>
                (!upgrade.ShownUpgrade.Locked || (upgrade.ShownUpgrade.Locked && upgrade.ShownUpgrade.LockedReason != ResearchController.ResearchLockedReason.LevelConfiguration)) &&
                    !upgrade.ShownUpgrade.Researched);

            var tier2Complete_Prev = this.tier2Complete;
            tier2Complete =
                !tier2Upgrades.Any(upgrade => 
                (!upgrade.ShownUpgrade.Locked || (upgrade.ShownUpgrade.Locked && upgrade.ShownUpgrade.LockedReason != ResearchController.ResearchLockedReason.LevelConfiguration)) &&
                    !upgrade.ShownUpgrade.Researched);

            var tier3Complete_Prev = this.tier3Complete;
            tier3Complete =
                !tier3Upgrades.Any(upgrade => 
                (!upgrade.ShownUpgrade.Locked || (upgrade.ShownUpgrade.Locked && upgrade.ShownUpgrade.LockedReason != ResearchController.ResearchLockedReason.LevelConfiguration)) &&
                    !upgrade.ShownUpgrade.Researched);
            // The current tier comes from the research controller and is compared with
            // lastCheckedTier to detect tiers being unlocked or relocked.
            int currentTier = Deps.ResearchController.GetCurrentTier(pageUpgradeType, false);

            UpdateTierIndicator(ref tier1Icon, ref tier1NumberText, ref tier1IconBackground, 1, lastCheckedTier,
                currentTier, tier1Complete_Prev, tier1Complete);
            UpdateTierIndicator(ref tier2Icon, ref tier2NumberText, ref tier2IconBackground, 2, lastCheckedTier,
                currentTier, tier2Complete_Prev, tier2Complete);
            UpdateTierIndicator(ref tier3Icon, ref tier3NumberText, ref tier3IconBackground, 3, lastCheckedTier,
                currentTier, tier3Complete_Prev, tier3Complete);

            // All three tiers append to the same sequence, so their transitions play one after
            // another.
            tierUnlockAnimation.Play();

            // On the first pass, the sequence jumps to its end so icons appear in their final
            // state without animation.
            if (lastCheckedTier == 0)
                tierUnlockAnimation.Complete(true);

            // Stored so the next call can tell which tiers crossed the unlock boundary.
            lastCheckedTier = currentTier;
        }

        /// <summary>
        /// Takes the tier's indicator widgets and the old and new tier and completion values, and
        /// either sets the icon directly or appends an animated transition to tierUnlockAnimation.
        /// </summary>
        private void UpdateTierIndicator(ref TextMeshProUGUI tierIcon, ref GameObject tierNumberText,
            ref Image tierIconBackground, int tierNumber, int previousTier, int currentTier, bool tierCompletedPrev,
            bool tierCompleted)
        {
            // Outside Economy, every tier is treated as reached and complete with no change, so
            // the first pass shows complete icons and later passes append nothing.
            if(Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                previousTier = currentTier = 3; 
                tierCompletedPrev = tierCompleted = true;
            }
            //init
            if (lastCheckedTier == 0)
            {
                //lvl tier not reached - set Locked icon
                if (currentTier < tierNumber)
                {
                    // Tiers beyond the current tier get the disabled background and the lock glyph
                    // instead of the tier number.
                    tierIconBackground.color = Deps.Colors.ContentDisabledColor;
                    tierIcon.text = TierLockedIcon;
                    tierIcon.gameObject.SetActiveWithCheck(true);
                    tierNumberText.SetActiveWithCheck(false);
                }
                else if (tierCompleted)
                {
                    // Reached and completed tiers show the complete glyph on the highlight
                    // background.
                    tierIconBackground.color = Deps.Colors.ContentHighlightColor;
                    tierIcon.text = TierCompleteIcon;
                    tierIcon.gameObject.SetActiveWithCheck(true);
                    tierNumberText.SetActiveWithCheck(false);
                }
                else
                {
                    // Reached but incomplete tiers show the tier number on the default background.
                    tierIconBackground.color = Deps.Colors.ContentDefaultColor;
                    tierIcon.gameObject.SetActiveWithCheck(false);
                    tierNumberText.SetActiveWithCheck(true);
                }
            }
            //Update
            else
            {
                //Relocking tier
                var tierIconRef = tierIcon;
                // Lambdas cannot capture ref parameters, so the callbacks below use these locals.
                var tierNumberTextRef = tierNumberText;
                // Relock case: for example, previousTier 3 and currentTier 1 for tier 2. The icon
                // shakes while the background fades to disabled, or to highlight if the tier is
                // completed, then shows the lock or complete glyph.
                if (previousTier >= tierNumber && currentTier < tierNumber)
                {
                    tierIcon.text = TierUnlockedIcon;
                    tierIcon.gameObject.SetActive(true);
                    tierNumberText.SetActive(false);
                    tierUnlockAnimation.Append(
                            tierIcon.rectTransform.DOShakeAnchorPos(TierIndicatorAnimationSpeed,
                                10))
                        .Join(tierIconBackground
                            .DOColor(tierCompleted? Deps.Colors.ContentHighlightColor: Deps.Colors.ContentDisabledColor, TierIndicatorAnimationSpeed))
                        .AppendCallback(() =>
                        {
                            tierIconRef.text = tierCompleted? TierCompleteIcon: TierLockedIcon;
                        });
                }

                //unlocking
                else if (currentTier > previousTier && previousTier < tierNumber && currentTier >= tierNumber)
                {
                    // Unlock case: for example, previousTier 1 and currentTier 2 for tier 2. The
                    // lock glyph shakes while the background fades, then switches glyph, waits one
                    // animation length and shows the number unless the tier is complete.
                    tierIcon.text = TierLockedIcon;
                    tierIcon.gameObject.SetActiveWithCheck(true);
                    tierNumberText.SetActiveWithCheck(false);
                    tierUnlockAnimation.Append(
                            tierIconBackground.DOColor(tierCompleted? Deps.Colors.ContentHighlightColor :Deps.Colors.ContentDefaultColor,
                                TierIndicatorAnimationSpeed)
                        ).Join(tierIcon.rectTransform.DOShakeAnchorPos(TierIndicatorAnimationSpeed, 10))
                        .AppendCallback(() =>
                        {
                            tierIconRef.text = tierCompleted? TierCompleteIcon :TierUnlockedIcon;
                        }).AppendInterval(TierIndicatorAnimationSpeed)
                        .AppendCallback(() =>
                        {
                            //unlock done, hide lock icon
                            if(!tierCompleted)
                            {
                                tierIconRef.gameObject.SetActiveWithCheck(false);
                                tierNumberTextRef.SetActive(true);
                            }
                        });
                }

                //Compliting tier
                if (tierCompletedPrev == false && tierCompleted == true)
                {
                    // This check is independent of the unlock checks above, so a tier can unlock
                    // and complete in one call, and both animations play in sequence. The number
                    // shakes while the background highlights, then the complete icon replaces it.
                    tierIcon.text = TierCompleteIcon;
                    tierIcon.gameObject.SetActiveWithCheck(false);
                    tierNumberText.gameObject.SetActiveWithCheck(true);
                    tierUnlockAnimation.Append(
                            ((RectTransform)tierNumberText.transform).DOShakeAnchorPos(TierIndicatorAnimationSpeed,
                                10))
                        .Join(tierIconBackground
                            .DOColor(Deps.Colors.ContentHighlightColor, TierIndicatorAnimationSpeed))
                        .AppendCallback(() =>
                        {
                            tierNumberTextRef.SetActive(false);
                            tierIconRef.gameObject.SetActive(true);
                        });
                }

                //Uncomplete tier
                else if (tierCompletedPrev == true && tierCompleted == false)
                {
                    // The complete icon shakes; a still-reached tier fades to default and returns
                    // to its number, while an unreached tier fades to disabled and takes the lock
                    // glyph.
                    tierIcon.text = TierCompleteIcon;
                    tierIcon.gameObject.SetActive(true);
                    tierNumberText.SetActive(false);
                    tierUnlockAnimation.Append(
                        tierIcon.rectTransform.DOShakeAnchorPos(TierIndicatorAnimationSpeed, 10));
                    if (currentTier >= tierNumber)
                    {
                        tierUnlockAnimation.Join(tierIconBackground
                                .DOColor(Deps.Colors.ContentDefaultColor, TierIndicatorAnimationSpeed))
                            .AppendCallback(() =>
                            {
                                tierIconRef.gameObject.SetActive(false);
                                tierNumberTextRef.SetActive(true);
                            });
                    }
                    else
                    {
                        tierUnlockAnimation.Join(tierIconBackground
                                .DOColor(Deps.Colors.ContentDisabledColor, TierIndicatorAnimationSpeed))
                            .AppendCallback(() =>
                            {
                                tierIconRef.text = TierLockedIcon;
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Any tier other than 1 or 2 is looked up in the tier 3 list; returns null when the item
        /// was never instantiated, for example a skipped DLC item.
        /// </summary>
        public SystemUpgradeItem GetSystemUpgradeItem(ResearchController.ResearchItem researchItem)
        {
            if (researchItem.Tier == 1)
            {
                return tier1Upgrades.FirstOrDefault(upgrade => upgrade.ShownUpgrade.Id == researchItem.Id);
            }

            if (researchItem.Tier == 2)
            {
                return tier2Upgrades.FirstOrDefault(upgrade => upgrade.ShownUpgrade.Id == researchItem.Id);
            }

            return tier3Upgrades.FirstOrDefault(upgrade => upgrade.ShownUpgrade.Id == researchItem.Id);
        }

        /// <summary>
        /// Does nothing when the item is not on this page; otherwise scrolls with duration 0,
        /// unlike the 0.35 used on selection changes.
        /// </summary>
        public void ScrollToUpgrade(ResearchController.ResearchItem upgradeToShow)
        {
            var upgradeItem = GetSystemUpgradeItem(upgradeToShow);
            if (upgradeItem == null) return;

            scrollRect.ScrollToItem(scrollRect.content, upgradeItem.RectTransform, 0f);
        }

        /// <summary>
        /// Follows navigation: when the newly selected object is a SystemUpgradeButton, the list
        /// scrolls to the button's parent rect. Other selections leave the scroll position
        /// unchanged.
        /// </summary>
        private void OnLastSelectedUpdated()
        {
            if (EventSystem.current.currentSelectedGameObject == null) return;

            var systemUpgradeButton =
                EventSystem.current.currentSelectedGameObject.GetComponent<SystemUpgradeButton>();
            if (systemUpgradeButton == null) return;

            scrollRect.ScrollToItem(scrollRect.content,
                (RectTransform)systemUpgradeButton.transform.parent, 0.35f);
        }

        /// <summary>
        /// Unparseable text maps to -1, so callers treat it the same as a negative number. For
        /// example, "abc" gives -1, "-5" gives -5 and both are rejected, while "12" gives 12.
        /// </summary>
        private static int ParseThreshold(string text)
        {
            return int.TryParse(text, out var value) ? value : -1;
        }

        /// <summary>
        /// Validates every configuration field in a fixed order, restores rejected input with a
        /// flash, writes each value back to the controller and finally raises
        /// StartingResearchStateChanged.
        /// </summary>
        public void TierConfigurationChanged()
        {
            if (!IsPageShown)
            {
                return;
            }

            //Red point reward
            if (pageUpgradeType == ResearchType.Green)
            {
                var redPointReward = ParseThreshold(tierRedPointRewardThresholdConfiguration.text);
                if (redPointReward < 0)
                {
                    //invalid number - change colors, reset with previous valid number
                    redPointReward = redPointRewardThreshold ?? Math.Max(tier2UnlockThreshold - 1, 1);
                    tierRedPointRewardThresholdConfiguration.SetTextWithoutNotify(redPointReward.ToString());
                    // The flash restarts only when idle, so rapid invalid edits do not cut one
                    // flash short.
                    if (!tierPointRewardInputFieldErrorSequence.IsPlaying())
                        tierPointRewardInputFieldErrorSequence.Restart(true, -1);
                }

                // Written even when unchanged; the setter forwards the value to the research
                // controller.
                redPointRewardThreshold = redPointReward;
            }

            //Tier 2
            var tier2Unlock = ParseThreshold(tier2ThresholdConfiguration.text);
            // Tier 2 must be non-negative and not above the stored tier 3 threshold; a larger
            // value is clamped down. For example, tier 3 at 50 and input 60 become 50.
            if (tier2Unlock < 0)
            {
                //invalid number - change colors, reset with previous valid number
                tier2Unlock = tier2UnlockThreshold;
                tier2ThresholdConfiguration.SetTextWithoutNotify(tier2Unlock.ToString());
                if (!tier2ThresholdConfigurationErrorSequence.IsPlaying())
                    tier2ThresholdConfigurationErrorSequence.Restart(true, -1);
            }
            else if (tier2Unlock > tier3UnlockThreshold)
            {
                //invalid number - change colors, reset with previous valid number
                tier2Unlock = tier3UnlockThreshold;
                tier2ThresholdConfiguration.SetTextWithoutNotify(tier2Unlock.ToString());
                if (!tier2ThresholdConfigurationErrorSequence.IsPlaying())
                    tier2ThresholdConfigurationErrorSequence.Restart(true, -1);
            }

            // Saved before tier 3 is checked, so the tier 3 lower bound below uses this new tier 2
            // value.
            tier2UnlockThreshold = tier2Unlock;

            //Tier 3
            var tier3Unlock = ParseThreshold(tier3ThresholdConfiguration.text);
            // Tier 3 must be non-negative and not below tier 2; a smaller value is raised to tier
            // 2. For example, tier 2 at 30 and input 20 become 30.
            if (tier3Unlock < 0)
            {
                //invalid number - change colors, reset with previous valid number
                tier3Unlock = tier3UnlockThreshold;
                tier3ThresholdConfiguration.SetTextWithoutNotify(tier3Unlock.ToString());
                if (!tier3ThresholdConfigurationErrorSequence.IsPlaying())
                    tier3ThresholdConfigurationErrorSequence.Restart(true, -1);
            }
            else if (tier3Unlock < tier2UnlockThreshold)
            {
                //invalid number - change colors, reset with previous valid number
                tier3Unlock = tier2UnlockThreshold;
                tier3ThresholdConfiguration.SetTextWithoutNotify(tier3Unlock.ToString());
                if (!tier3ThresholdConfigurationErrorSequence.IsPlaying())
                    tier3ThresholdConfigurationErrorSequence.Restart(true, -1);
            }

            tier3UnlockThreshold = tier3Unlock;

            //Tier star 
            var tierStarUnlock = ParseThreshold(tierStarThresholdConfiguration.text);
            // The star threshold is only checked for being non-negative; it has no ordering
            // constraint against the tier thresholds.
            if (tierStarUnlock < 0)
            {
                //invalid number - change colors, reset with previous valid number
                tierStarUnlock = tierStarThreshold;
                tierStarThresholdConfiguration.SetTextWithoutNotify(tierStarUnlock.ToString());
                if (!tierStarThresholdConfigurationErrorSequence.IsPlaying())
                    tierStarThresholdConfigurationErrorSequence.Restart(true, -1);
            }

            tierStarThreshold = tierStarUnlock;

            // The endless threshold is only rejected when negative; a low value is accepted and
            // flagged by the color check below instead.
            var endlessCompleteStarThresholdUnlock = ParseThreshold(endlessCompleteStarThresholdConfiguration.text);
            if (endlessCompleteStarThresholdUnlock < 0)
            {
                //invalid number - change colors, reset with previous valid number
                endlessCompleteStarThresholdUnlock = endlessCompleteStarThreshold;
                endlessCompleteStarThresholdConfiguration.SetTextWithoutNotify(
                    endlessCompleteStarThresholdUnlock.ToString());
                if (!endlessCompleteStarThresholdConfigurationErrorSequence.IsPlaying())
                    endlessCompleteStarThresholdConfigurationErrorSequence.Restart(true, -1);
            }

            endlessCompleteStarThreshold = endlessCompleteStarThresholdUnlock;

            // Recomputed after saving, since the check reads the stored rewards.
            UpdateEndlessCompleteStarThresholdFieldColor();

            // Lets indicators and other listeners react to the new thresholds, including this page
            // through OnStartingResearchStateChanged.
            Deps.EventManager.TriggerStartingResearchStateChanged();
        }

        /// <summary>
        /// Requires Green-to-Green and Red-to-Red star rewards to exist. A threshold at or below
        /// their sum gets error colors and the tooltip; for example, 100 plus 50 flags 150 but not
        /// 151.
        /// </summary>
        private void UpdateEndlessCompleteStarThresholdFieldColor()
        {
            var currentTier3RedReq = Deps.ResearchController.ThroughputRewards.First(reward =>
                reward.RequiredThroughputType == ResearchType.Green &&
                reward.RewardedStarType == ResearchType.Green).RequiredThroughput;
            var redActualPointReq = Deps.ResearchController.ThroughputRewards.First(reward =>
                reward.RequiredThroughputType == ResearchType.Red &&
                reward.RewardedStarType == ResearchType.Red).RequiredThroughput;

            if (endlessCompleteStarThreshold <= currentTier3RedReq + redActualPointReq)
            {
                endlessCompleteStarInputFieldColors.OverrideNormalColor(Deps.Colors.ContentErrorColor);
                endlessCompleteStarInputFieldColors.OverrideDisabledColor(Deps.Colors.ContentErrorColor);
                endlessCompleteStarThresholdLowTooltip.enabled = true;
            }
            else
            {
                endlessCompleteStarInputFieldColors.ClearOverrideNormalColor();
                endlessCompleteStarInputFieldColors.OverrideDisabledColor(Deps.Colors.SurfaceContentColor);
                endlessCompleteStarThresholdLowTooltip.enabled = false;
            }
        }

        /// <summary>
        /// Subscribes once, refreshes everything in dependency order, with items before the
        /// indicators that read them, and sets initial navigation only when the page was hidden.
        /// </summary>
        public void ShowSubPage()
        {
            if (!eventListenersSetup)
            {
                Deps.EventManager.ResearchCompleted += OnResearchCompleted;
                Deps.EventManager.StartingResearchStateChanged += OnStartingResearchStateChanged;
                Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
                eventListenersSetup = true;
            }

            UpdateUpgrades();
            UpdateTierIndicators();
            UpdateTierConfiguration();
            tierProgressionBar.UpdateProgressionBar();

            if (!IsPageShown)
            {
                var subPageFirstSelected = GetSubPageFirstSelected();
                // Navigation is allowed even when no target was found; selection and the button's
                // OnSelect only run for a non-null target.
                Deps?.InputController.AllowNavigationInGame(subPageFirstSelected);
                if (subPageFirstSelected != null)
                {
                    Deps?.InputController.SetNavigationIfActive(subPageFirstSelected);
                    subPageFirstSelected.GetComponent<SystemUpgradeButton>().OnSelect(null);
                }
            }

            IsPageShown = true;
        }

        /// <summary>
        /// Unsubscribes unconditionally and clears the flag so the next ShowSubPage subscribes
        /// again.
        /// </summary>
        public void HideSubPage()
        {
            IsPageShown = false;
            Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
            Deps.EventManager.StartingResearchStateChanged -= OnStartingResearchStateChanged;
            Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
            eventListenersSetup = false;
        }

        /// <summary>
        /// Prefers the first upgrade button, then the serialized selectable if active in the
        /// hierarchy, else logs a warning and returns null.
        /// </summary>
        public GameObject GetSubPageFirstSelected()
        {
            var defaultFirstSelected = GetCalculatedSubPageFirstSelected();
            if (defaultFirstSelected != null)
            {
                return defaultFirstSelected;
            }

            if (firstSelected != null && firstSelected.isActiveAndEnabled &&
                firstSelected.gameObject.activeInHierarchy)
            {
                return firstSelected.gameObject;
            }

            Debug.LogWarning("Subpage first selected not found, navigation will be incorrect");
            return null;
        }

        /// <summary>
        /// Returns the button of the first item in the lowest non-empty tier, counting every
        /// instantiated item whether shown or hidden; returns null when no item exists.
        /// </summary>
        public virtual GameObject GetCalculatedSubPageFirstSelected()
        {
            if (tier1Upgrades.Count > 0)
            {
                return tier1Upgrades.First().SystemUpgradeButton.gameObject;
            }
            
            if (tier2Upgrades.Count > 0)
            {
                return tier2Upgrades.First().SystemUpgradeButton.gameObject;
            }
            
            if (tier3Upgrades.Count > 0)
            {
                return tier3Upgrades.First().SystemUpgradeButton.gameObject;
            }

            return null;
        }
    }
}

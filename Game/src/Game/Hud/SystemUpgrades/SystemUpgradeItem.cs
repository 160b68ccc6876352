/*
 * Shows one research item as a menu row: its title, its point cost in the colour of its research
 * type, its upgrade button and, in editor mode, a toggle that sets whether the item starts locked.
 * Assigning ShownUpgrade passes the item to the nested SystemUpgradeButton and then calls
 * UpdateInfo, which refreshes the button before the row. While the row is enabled, completion of
 * this item or its parent, and changes to the starting research state, trigger the same refresh.
 */
using Game.Context;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Game.Hud.SystemUpgrades
{
    public class SystemUpgradeItem : Controller.AbstractUiView
    {
        [SerializeField] private TextMeshProUGUI upgradeName;
        
        [Header("Unlockable state")]
        [SerializeField] private ToggleButton unlockableStateToggle;
        [SerializeField] private Tooltip      unlockableStateToggleTooltip;
        
        [Header("Upgrade Cost")]
        [SerializeField] private GameObject      unlockCostSection;
        [SerializeField] private TrainWithNumber unlockCost;
        
        [Header("Button")]
        [SerializeField] private SystemUpgradeButton systemUpgradeButton;
        [Header("Localizations")]
        [SerializeField] private CachedLocalizedString lsLockUpgradeTooltip;
        [SerializeField] private CachedLocalizedString lsUnlockUpgradeTooltip;
        
        private ResearchController.ResearchItem shownUpgrade;

        public SystemUpgradeButton SystemUpgradeButton => systemUpgradeButton;

        /// <summary>
        /// True for either highlighted state. A researched button resting in Pressed without focus
        /// counts as not selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                var state = systemUpgradeButton.ButtonState;
                return state == CustomButtonState.Highlighted || state == CustomButtonState.PressedHighlighted;
            }
        }

        /// <summary>
        /// Icon strings for the editor lock toggle: one when the item is locked, one when it is
        /// not.
        /// </summary>
        private const string upgradeLockedIcon     = "\uF023";
        private const string upgradeAvailableIcon  = "\uF3C1";
        
        public ResearchController.ResearchItem ShownUpgrade
        {
            get => shownUpgrade;
            set
            {
                // Same-Id assignments are ignored. The button refreshes itself on assignment and
                // again at the start of UpdateInfo.
                if (shownUpgrade != null && shownUpgrade.Id == value.Id)
                    return;
                
                shownUpgrade = value;
                systemUpgradeButton.ShownUpgrade = value;
                UpdateInfo();
            }
        }

        #region Unity

        /// <summary>
        /// Subscribed in OnEnable, unlike the button, which subscribes in Awake. A disabled row
        /// does not react to these events.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Deps.EventManager.ResearchCompleted             += OnResearchCompleted;
            Deps.EventManager.StartingResearchStateChanged  += UpdateInfo;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.ResearchCompleted            -= OnResearchCompleted;
            Deps.EventManager.StartingResearchStateChanged -= UpdateInfo;
        }

        /// <summary>
        /// Also refreshes when the completed item is this item's Parent. ShownUpgrade must be
        /// assigned before any completion event arrives.
        /// </summary>
        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (ShownUpgrade.Id != researchItem.Id && ShownUpgrade.Parent != researchItem.Id)
                return;
                
            UpdateInfo();
        }
        
        /// <summary>
        /// The button is refreshed before the null check, so even an unassigned row shows the
        /// button's loader and locked icon.
        /// </summary>
        public void UpdateInfo()
        {
            SystemUpgradeButton.UpdateInfo();
            
            if (ShownUpgrade == null)
            {
                Debug.LogWarning("Request for update info but research is not assigned");
                        
                unlockCostSection.SetActiveWithCheck(false);
                upgradeName.text = "?";
                        
                return;
            }
            
            upgradeName.text = ShownUpgrade.Title;

            // In editor mode the toggle shows Locked, with a matching icon and a tooltip that
            // offers the opposite action. It is interactive only for unresearched items whose
            // reason is not Demo. It is visible when no level is loaded or the level's
            // ScoringModel differs from its default.
            if (Deps.CurrentMode == GameMode.Editor)
            {
                unlockableStateToggle.SetIsOnWithoutNotify(ShownUpgrade.Locked);
                unlockableStateToggle.IconCode     = ShownUpgrade.Locked ? upgradeLockedIcon : upgradeAvailableIcon;
                unlockableStateToggle.Interactable = !ShownUpgrade.Researched && ShownUpgrade.LockedReason != ResearchController.ResearchLockedReason.Demo;
                unlockableStateToggle.gameObject.SetActiveWithCheck(Deps.LevelController.CurrentLevel == null || Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != default);
                unlockableStateToggleTooltip.DynamicLocalizedText = ShownUpgrade.Locked ? lsUnlockUpgradeTooltip : lsLockUpgradeTooltip;
                unlockableStateToggleTooltip.enabled              = true;
            }
            else
            {
                unlockableStateToggle.gameObject.SetActiveWithCheck(false);
                unlockableStateToggleTooltip.enabled       = false;
            }
            
            // The type picks the point pool for the cost: Green uses primary, Red secondary and
            // Blue tertiary. For any other type, SetNumber is not called.
            unlockCost.ShownResearchType = ShownUpgrade.Type;
            unlockCost.UpdateColor();
            
            switch (ShownUpgrade.Type)
            {
                case ResearchController.ResearchType.Green:
                    unlockCost.SetNumber(ShownUpgrade.PrimaryPointsNeeded, true, true);
                    break;
                case ResearchController.ResearchType.Red:
                    unlockCost.SetNumber(ShownUpgrade.SecondaryPointsNeeded, true, true);
                    break;
                case ResearchController.ResearchType.Blue:
                    unlockCost.SetNumber(ShownUpgrade.TertiaryPointsNeeded, true, true);
                    break;
            }
            
            // Researched items show no cost.
            if (ShownUpgrade.Researched)
            {
                unlockCostSection.SetActiveWithCheck(false);
                return;
            }

            bool locked    = ShownUpgrade.Locked;
            bool available = Deps.ResearchController.IsAvailable(ShownUpgrade);
            if (locked || !available)
            {
                unlockCostSection.SetActiveWithCheck(true);
                return;
            }
            
            unlockCostSection.SetActiveWithCheck(true);
        }

        #endregion
        
        /// <summary>
        /// Passes the toggle's IsOn as the locked flag, together with the current Researched value.
        /// It then refreshes the row and re-shows the context panel for the same item.
        /// </summary>
        public void ToggleLockedClicked()
        {
            Deps.ResearchController.OverrideInitialResearchState(ShownUpgrade, unlockableStateToggle.IsOn, ShownUpgrade.Researched);
            UpdateInfo();
            Deps.MenuController.SystemUpgradesMenu.ShowUpgradeContextPanel(ShownUpgrade);
        }
    }
}

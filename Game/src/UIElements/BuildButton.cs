/*
 * A Unity UI button stands for one building item in the build menu. Init binds it to an item and
 * sets up its cost, inventory, tooltip, shortcut and unlock-glow state; event subscriptions made
 * in Awake then keep interactability and the inventory display in step with level, editor and
 * inventory changes. Clicking starts construction of the item. While the pointer hovers, pressing
 * a numbered shortcut control binds or unbinds that digit, saves it in player settings and
 * broadcasts it so other buttons drop the same digit. Init should run before the derived
 * properties are read, since they dereference BuildingItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using FMODUnity;
using Game.Building;
using Game.Building.Track;
using static Game.ResearchController;
using Game.Railroad;
using Game.Context;
using Game.Hud;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utils;
using Game.Level;

namespace UIElements
{
    /// <summary>
    /// Because this runs in edit mode too, Awake and OnDestroy branch on Application.isPlaying
    /// before touching Deps.
    /// </summary>
    [ExecuteInEditMode]
    public class BuildButton : CustomButton
    {
        [Header("Build Button - Configuration")] [SerializeField]
        private Game.Hud.Elements.UnlockedByResearch unlockedByResearch;

        [SerializeField] private InputActionReference shortcutBindingAction;
        /// <summary>
        /// Indexed directly by shortcutKey, which is parsed from a control name, so element order
        /// must match digit order: digit 3 selects element 3.
        /// </summary>
        [SerializeField] private List<InputActionReference> shortcutBindings;

        [Header("Build Button - UI Elements")] [SerializeField]
        private GameObject lastSelectedIndicator;

        [SerializeField] private GameObject itemCostSection;
        [SerializeField] private TextMeshProUGUI itemCost;
        [SerializeField] private AmountEditor inventoryAmountEditor;
        [SerializeField] private GameObject cantChangeInventoryAmountText;
        [SerializeField] private Image unlockGlowImage;
        [SerializeField] private CanvasGroup unlockGlowGroup;

        [Header("Build Button - Tooltips")] [SerializeField]
        private Tooltip itemTooltip;

        [SerializeField] private Tooltip rushHourInventoryTooltip;
        [SerializeField] private Tooltip timetableInventoryTooltip;
        [SerializeField] private BuildButtonTooltipCustomObject tooltipCustomObjectPrefab;
        [SerializeField] private CachedLocalizedString LsKMPH;
        [SerializeField] private CachedLocalizedString LsCycle;

        [SerializeField] private EventReference unlockSound;

        public IBuildingItem BuildingItem { get; private set; }

        /// <summary>
        /// Queried from the inventory controller on every read, not cached.
        /// </summary>
        private int itemAmount => Deps.InventoryController.GetAmountInInventory(BuildingItem);

        private bool inEditor => Deps.CurrentMode == GameMode.Editor;

        /// <summary>
        /// False when there is no current level, since null never equals Economy.
        /// </summary>
        private bool canBuildFromWallet =>
            Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy;

        /// <summary>
        /// Needs both a level whose definition has an inventory and an item flagged as an inventory
        /// item; a null level yields false through the pattern.
        /// </summary>
        private bool canBuildFromInventory =>
            Deps.LevelController.CurrentLevel?.LevelDefinition is {HasInventory: true} &&
            BuildingItem.IsInventoryItem;

        /// <summary>
        /// -1 means no shortcut; any other value is an index into shortcutBindings.
        /// </summary>
        private int shortcutKey = -1;

        // Using this to prevent the shortcut key from being captured as the user binds to it
        private bool shortcutJustBounded = false;

        public bool IsInteractable => inEditor || canBuildFromWallet || canBuildFromInventory;

        /// <summary>
        /// In the editor every button is shown; in a game the item must be available in game and
        /// economy must be enabled, the item must be in stock, or the inventory controller's
        /// WasOnce check must pass.
        /// </summary>
        public bool BeShown => inEditor ||
                               (!inEditor &&
                                BuildingItem.IsAvailableInGame &&
                                (Deps.GameControllers.Wallet.EconomyEnabled || itemAmount > 0 ||
                                 Deps.InventoryController.WasOnce(BuildingItem)));

        private bool itemCostShown =>
            Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy;

        private bool inventoryAmountShown =>
            BuildingItem.IsInventoryItem &&
            Ctx.Deps.LevelController.CurrentLevel != null &&
            Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory;

        /// <summary>
        /// Only the editor gets the plus and minus buttons; in a game the amount is read-only.
        /// </summary>
        private bool inventoryAmountEditable => inventoryAmountShown && inEditor;

        private bool showAsLastSelected;

        public bool ShowAsLastSelected
        {
            get => showAsLastSelected;
            set
            {
                // Returning on an unchanged value avoids a needless visual refresh.
                if (showAsLastSelected == value)
                    return;

                showAsLastSelected = value;
                lastSelectedIndicator.SetActive(ShowAsLastSelected);
                // notify is false, so this only repaints with the new colour from
                // GetButtonColorForState and does not fire OnClick.
                ButtonStateChanged(ButtonState, false);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // In edit mode only the visuals are refreshed and no events are subscribed, matching
            // the isPlaying check in OnDestroy.
            if (!Application.isPlaying)
            {
                ButtonStateChanged(ButtonState, false);
            }
            else
            {
                // Transient states saved with the object are reset at play start: DisabledPressed
                // becomes Disabled, and Pressed, PressedHighlighted or an unkept Highlighted
                // become Default; any other state is kept and only redrawn.
                if (ButtonState == CustomButtonState.DisabledPressed)
                    ButtonState = CustomButtonState.Disabled;
                else if ((ButtonState == CustomButtonState.Highlighted && !KeepHighlighted) ||
                         ButtonState == CustomButtonState.Pressed || ButtonState == CustomButtonState.PressedHighlighted)
                    ButtonState = CustomButtonState.Default;
                else
                    ButtonStateChanged(ButtonState, false);

                Deps.EventManager.EditorStarted += UpdateButtonInteractability;
                Deps.EventManager.EditorStarted += UpdateInventoryVisibility;
                Deps.EventManager.BuildButtonShortcutAdded += ShortcutAdded;

                Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, UpdateButtonInteractability);
                Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, UpdateInventoryVisibility);
                Deps.EventManager.InventoryPresenceChanged += UpdateInventoryVisibility;
                Deps.EventManager.InventoryCountChanged += UpdateInventoryCount;
            }

            // Finishing the animation at once makes the button appear in its final look on the
            // first frame.
            buttonAnimation?.Complete();
        }

        protected override void OnDestroy()
        {
            // These removals must mirror the Awake subscriptions exactly, or destroyed buttons
            // stay referenced by the event manager.
            if (Application.isPlaying)
            {
                Deps.EventManager.EditorStarted -= UpdateButtonInteractability;
                Deps.EventManager.EditorStarted -= UpdateInventoryVisibility;
                Deps.EventManager.BuildButtonShortcutAdded -= ShortcutAdded;

                Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, UpdateButtonInteractability);
                Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, UpdateInventoryVisibility);
                Deps.EventManager.InventoryPresenceChanged -= UpdateInventoryVisibility;
                Deps.EventManager.InventoryCountChanged -= UpdateInventoryCount;
            }

            base.OnDestroy();
        }

        public void Init(IBuildingItem buildingItem, bool recentlyUnlocked = false)
        {
            BuildingItem = buildingItem;

            // When UnlockedBy is null, the research indicator keeps whatever list it already had.
            if (BuildingItem.UnlockedBy != null)
            {
                // Exactly one contract research is dropped, chosen by the happy-passengers
                // setting: with it on, [CustomContracts, X] becomes [X]; with it off,
                // CustomContractsAlt is removed instead.
                if (buildingItem.UnlockedBy.Contains(Research.CustomContracts))
                {
                    if (Deps.LevelController.StartSettings.HappyPassengersEnabled)
                    {
                        unlockedByResearch.UnlockedBy = BuildingItem.UnlockedBy
                            .Where(upgrade => upgrade != Research.CustomContracts).ToList();
                    }
                    else
                    {
                        unlockedByResearch.UnlockedBy = BuildingItem.UnlockedBy
                            .Where(upgrade => upgrade != Research.CustomContractsAlt).ToList();
                    }
                }
                else
                {
                    // A copy, so later changes on the indicator side do not alter the item's own
                    // list.
                    unlockedByResearch.UnlockedBy = new List<Research>(BuildingItem.UnlockedBy);
                }
            }

            if (buildingItem is TrackItem track)
                unlockedByResearch.ResearchedValue = track.ResearchValue;
            
            IconCode = buildingItem.FontIcon;
            // A missing price is shown as zero.
            itemCost.text = StringUtils.Money(buildingItem.BuyPrice ?? 0);

            itemCostSection.SetActiveWithCheck(itemCostShown);

            // UpdateInventoryVisibility refreshes the count only when the editor goes from hidden
            // to shown, so the explicit call keeps an already visible editor current.
            UpdateInventoryVisibility();
            UpdateInventoryCount();
            
            shortcutKey = Game.PlayerSettings.GetBuildButtonShortcut(BuildingItem.Id);
            // The tooltip body is built on demand by GetTooltipCustomObject each time the provider
            // is called.
            itemTooltip.ContentProvider = GetTooltipCustomObject;
            lastSelectedIndicator.SetActive(ShowAsLastSelected);

            UpdateKeybindAction();
            UpdateButtonInteractability();
            UpdateButtonVisibility();
            SetRecentlyUnlockedState(recentlyUnlocked);

            
            // The editor disables both inventory tooltips. In a game, Score shows the timetable
            // one, RushHour shows the rush-hour one, and any other model or a missing level shows
            // neither.
            if (Deps.CurrentMode == GameMode.Editor)
            {
                rushHourInventoryTooltip.enabled = false;
                timetableInventoryTooltip.enabled = false;
            }
            else
            {
                switch (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel)
                {
                    case ScoringModel.Score:
                        rushHourInventoryTooltip.enabled = false;
                        timetableInventoryTooltip.enabled = true;
                        break;
                    case ScoringModel.RushHour:
                        rushHourInventoryTooltip.enabled = true;
                        timetableInventoryTooltip.enabled = false;
                        break;
                    default:
                        rushHourInventoryTooltip.enabled = false;
                        timetableInventoryTooltip.enabled = false;
                        break;
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Before Init this returns early, because BuildingItem is still null.
            UpdateButtonInteractability();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // A pointer exit may never arrive once the button is disabled or destroyed.
            if (Application.isPlaying)
                Deps.InputActions.GameControls.BuildButtonShortcuts.performed -= BuildButtonShortcutPressed;
            shortcutJustBounded = false;
        }

        public void UpdateButtonVisibility()
        {
            // Show or Hide is called only when the wanted visibility differs from the current one.
            if (BeShown == IsShownSelf())
                return;

            if (BeShown)
                Show();
            else
                Hide();
        }

        /// <summary>
        /// These adapters let the parameterless update serve events with different signatures.
        /// </summary>
        private void UpdateButtonInteractability(object[] _) => UpdateButtonInteractability();
        private void UpdateButtonInteractability(LevelDefinition _) => UpdateButtonInteractability();

        public void UpdateButtonInteractability()
        {
            if (BuildingItem == null)
                return;

            Interactable = IsInteractable;
            // The research lock indicator only applies in a game under the economy model.
            unlockedByResearch.enabled = !inEditor && canBuildFromWallet;
            if (unlockedByResearch.enabled)
                unlockedByResearch.RefreshUnlockedState();
        }

        public void SetRecentlyUnlockedState(bool recentlyUnlocked)
        {
            if (recentlyUnlocked)
            {
                // The glow starts 10 units larger than the button on each axis; a 100×40 button
                // gets a 110×50 glow.
                unlockGlowImage.rectTransform.sizeDelta = new Vector2(buttonRect.sizeDelta.x + 10f,
                    buttonRect.sizeDelta.y + 10f);
                unlockGlowGroup.alpha = 0f;
                unlockGlowImage.gameObject.SetActive(true);
                // Timeline after the 1 s delay: the sound plays first, the punch runs 0–0.5 s, the
                // glow fades in 0.5–0.6 s while scaling to 5× until 1.3 s, and fades out from 1.7
                // s to 2.2 s. On completion the scale is reset and the glow hidden. SetLink ties
                // the tween to this object's lifetime.
                DOTween.Sequence()
                    .SetDelay(1f)
                    .PrependCallback(() => { RuntimeManager.PlayOneShot(unlockSound); })
                    .Append(RectTransform.DOPunchScale(Vector3.one, 0.5f, 2, 0f)
                        .SetEase(Ease.InSine))
                    .Append(unlockGlowGroup.DOFade(1f, 0.1f))
                    .Join(unlockGlowImage.rectTransform.DOScale(Vector3.one * 5f, 0.8f).SetEase(Ease.InOutSine))
                    .Insert(1.7f, unlockGlowGroup.DOFade(0f, 0.5f).SetEase(Ease.OutExpo))
                    .OnComplete(() =>
                    {
                        RectTransform.localScale = Vector3.one;
                        unlockGlowImage.gameObject.SetActive(false);
                    })
                    .SetLink(gameObject).Play();
            }
            else
            {
                unlockGlowImage.gameObject.SetActive(false);
            }
        }

        protected override Color GetButtonColorForState(CustomButtonState buttonState)
        {
            if (ShowAsLastSelected)
            {
                // While marked as last selected, Pressed and an unhovered Highlighted both draw in
                // DefaultColor; every other case uses the base colours.
                if (buttonState == CustomButtonState.Pressed ||
                    (!MouseOnButton && buttonState == CustomButtonState.Highlighted))
                    return DefaultColor;
            }

            return base.GetButtonColorForState(buttonState);
        }

        protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            base.ButtonStateChanged(oldState, notify);

            if (ButtonState == CustomButtonState.Pressed)
            {
                // Pressed is a passing state: after the press animation it settles to Highlighted
                // while hovered or kept highlighted, otherwise Default. notify is false for refreshes
                // that come from state restores, so they do not fire OnClick.
                buttonAnimation.AppendCallback(() =>
                {
                    ButtonState = MouseOnButton || KeepHighlighted
                        ? CustomButtonState.Highlighted
                        : CustomButtonState.Default;
                });

                if (notify)
                    OnClick?.Invoke();
            }

            // Plays the animation queued by the base call together with any settling callback
            // appended above.
            buttonAnimation.Play();
        }

        public void ButtonClicked()
        {
            // Clicking clears the last-selected mark. The activation runs as a coroutine on this
            // button, so it stops if the button is deactivated or destroyed.
            ShowAsLastSelected = false;
            StartCoroutine(Deps.ConstructionController.ActivateBuildingOf(BuildingItem).AsIEnumerator());
        }

        private GameObject GetTooltipCustomObject()
        {
            // A new instance is made on every call, and the caller receives it.
            var tooltipCustomObject = Instantiate(tooltipCustomObjectPrefab);
            BuildingItem.Name.FillLocalizedStringOnce(s => { tooltipCustomObject.TooltipNameText.text = s; });
            if (BuildingItem is TrackItem trackItem)
            {
                // The speed number comes from the shared Connection.Speeds table by the track's
                // index; the unit text is appended whenever its localized string arrives.
                tooltipCustomObject.TooltipMoreInfoText.text =
                    Connection.Speeds[trackItem.TrackSpeedIdx].ToString();
                LsKMPH.FillLocalizedStringOnce(s => { tooltipCustomObject.TooltipMoreInfoText.text += s; });
            }
            else
            {
                tooltipCustomObject.TooltipMoreInfoText.text = string.Empty;
            }

            tooltipCustomObject.TooltipPriceText.text = StringUtils.Money(BuildingItem.BuyPrice ?? 0);
            // The pattern also fails on null, so the "+ upkeep per cycle" suffix appears only for
            // a positive upkeep.
            if (BuildingItem.Upkeep is > 0)
            {
                LsCycle.FillLocalizedStringOnce(s =>
                {
                    tooltipCustomObject.TooltipPriceText.text +=
                        $" + {StringUtils.Money((BuildingItem.Upkeep ?? 0))} {s}";
                });
            }

            // A video takes precedence over an image; with neither, both media slots are hidden.
            if (!string.IsNullOrEmpty(BuildingItem.ContextVideo))
            {
                tooltipCustomObject.TooltipVideo.InitElement(new[] {BuildingItem.ContextVideo});
                tooltipCustomObject.TooltipVideo.gameObject.SetActive(true);
                tooltipCustomObject.TooltipImage.gameObject.SetActive(false);
            }
            else if (!string.IsNullOrEmpty(BuildingItem.ContextImage))
            {
                tooltipCustomObject.TooltipImage.sprite = Resources.Load<Sprite>(BuildingItem.ContextImage);
                tooltipCustomObject.TooltipVideo.gameObject.SetActive(false);
                tooltipCustomObject.TooltipImage.gameObject.SetActive(true);
            }
            else
            {
                tooltipCustomObject.TooltipVideo.gameObject.SetActive(false);
                tooltipCustomObject.TooltipImage.gameObject.SetActive(false);
            }

            // Highlight markup in the localized title and body is converted through
            // StringUtils.ReplaceHighlight.
            BuildingItem.DescriptionTitle.FillLocalizedString(text =>
            {
                tooltipCustomObject.TooltipDescriptionTitleText.text = StringUtils.ReplaceHighlight(text);
            });
            BuildingItem.DescriptionText.FillLocalizedString(text =>
            {
                tooltipCustomObject.TooltipDescriptionText.text = StringUtils.ReplaceHighlight(text);
            });

            return tooltipCustomObject.gameObject;
        }

#region Keybind

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // Subscribing only while hovered means only the hovered button reacts to digit presses
            // for binding.
            Deps.InputActions.GameControls.BuildButtonShortcuts.performed += BuildButtonShortcutPressed;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            Deps.InputActions.GameControls.BuildButtonShortcuts.performed -= BuildButtonShortcutPressed;
            shortcutJustBounded = false;
        }

        private void UpdateKeybindAction()
        {
            // With no shortcut, KeybindAction is cleared.
            KeybindAction = shortcutKey == -1 ? null : shortcutBindings[shortcutKey];
        }

        private void BuildButtonShortcutPressed(InputAction.CallbackContext callbackContext)
        {
            // Control names that are not integers are ignored. Pressing the digit already bound
            // clears it (bound 2, press 2 → -1); any other digit binds it, sets
            // shortcutJustBounded and broadcasts so a button holding 5 gives it up when this one
            // takes 5.
            if (int.TryParse(callbackContext.action.activeControl.name, out var idx))
            {
                if (idx == shortcutKey)
                {
                    shortcutKey = -1;
                }
                else
                {
                    shortcutKey = idx;
                    shortcutJustBounded = true;
                    Deps.EventManager.TriggerBuildButtonShortcutAdded(BuildingItem.Id, shortcutKey);
                }

                // Both paths persist the result, including -1 for an unbound shortcut.
                Game.PlayerSettings.SetBuildButtonShortcut(BuildingItem.Id, shortcutKey);
                UpdateKeybindAction();
            }
        }

        private void ShortcutAdded(string buildingItemId, int shortcut)
        {
            // The button that raised the broadcast ignores it.
            if (BuildingItem.Id == buildingItemId)
                return;

            // Another item took this digit, so this button drops its binding and saves -1.
            if (shortcutKey == shortcut)
            {
                shortcutKey = -1;
                Game.PlayerSettings.SetBuildButtonShortcut(BuildingItem.Id, shortcutKey);
                UpdateKeybindAction();
            }
        }

        public override void OnSubmit(InputAction.CallbackContext callbackContext)
        {
            if (!gameObject.activeInHierarchy)
                return;

            // The submit produced by the same key press that just bound the shortcut is consumed
            // instead of pressing the button.
            if (shortcutJustBounded)
            {
                shortcutJustBounded = false;
                return;
            }

            // Deferring one frame lets BuildButtonShortcutPressed from the same press set
            // shortcutJustBounded first, even if it is invoked after this submit.
            StartCoroutine(OnSubmitLate(callbackContext));
        }

        private IEnumerator OnSubmitLate(InputAction.CallbackContext callbackContext)
        {
            yield return null;

            if (shortcutJustBounded)
            {
                shortcutJustBounded = false;
                yield break;
            }

            // A digit submit presses this button only when it matches this button's shortcut; a
            // control without a numeric name passes straight through.
            if (int.TryParse(callbackContext.action.activeControl.name, out var idx) &&
                shortcutKey != idx)
                yield break;

            base.OnSubmit(callbackContext);
            // After the press, the button is left highlighted.
            Highlight();
        }

#endregion Keybind

#region Inventory

        private void UpdateInventoryVisibility(object[] _) => UpdateInventoryVisibility();
        private void UpdateInventoryVisibility(LevelDefinition _) => UpdateInventoryVisibility();

        private void UpdateInventoryVisibility()
        {
            // The previous state is captured so the count is refreshed only on a hidden-to-shown
            // change.
            bool prevInventoryShown = inventoryAmountEditor.gameObject.activeSelf;

            inventoryAmountEditor.gameObject.SetActiveWithCheck(inventoryAmountShown);

            if (!prevInventoryShown && inventoryAmountEditor.gameObject.activeSelf)
                UpdateInventoryCount();

            inventoryAmountEditor.SetEditButtonsVisibility(inventoryAmountEditable);

            // True when the level has an inventory but this item's amount is not shown, which
            // happens when the item is not an inventory item.
            var isInventoryInteractableText =
                !inventoryAmountShown && Deps.LevelController.CurrentLevel is {LevelDefinition: {HasInventory: true}};
            cantChangeInventoryAmountText.SetActiveWithCheck(isInventoryInteractableText);

            // The bottom label is visible if any of the cost, the amount or the cannot-change text
            // is visible.
            LabelVisibility = itemCostShown || inventoryAmountShown || isInventoryInteractableText
                ? LabelVisibilityState.Bottom
                : LabelVisibilityState.Hidden;
        }

        private void UpdateInventoryCount()
        {
            inventoryAmountEditor.SetAmount(Deps.InventoryController.GetAmountInInventory(BuildingItem));
        }

        // Connected to buttons in UI
        public void IncreaseInventoryAmount()
        {
            // The displayed count updates only through the InventoryCountChanged subscription made
            // in Awake.
            Deps.InventoryController.AddItem(BuildingItem, 1);
        }

        // Connected to buttons in UI
        public void DecreaseInventoryAmount()
        {
            // Removes one unit; the count display refreshes the same way, through
            // InventoryCountChanged.
            Deps.InventoryController.RemoveItem(BuildingItem, 1);
        }

#endregion
    }
}

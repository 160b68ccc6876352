/*
 * Shows one research item as a toggle button in the system-upgrades menu and turns a held left
 * press into an unlock command. The item's status becomes one of three icon strings and a button
 * state. Assigning ShownUpgrade, or a ResearchCompleted event for the same item, refreshes the
 * visuals through UpdateInfo. OnUiUpdate rebuilds the locked-reason tooltip and fades the
 * selection frame once focus has moved away. Awake builds three DOTween sequences once and replays
 * them with Restart; the install sequence runs from the completion event, not from the hold. The
 * event subscriptions made in Awake are removed in OnDestroy.
 */
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Controller;
using Multiplayer.Commands.Game;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.SystemUpgrades
{
    /// <summary>
    /// Researched items sit in the Pressed state and all others in Default, and ButtonStateChanged
    /// keeps the highlighted variants in line with that.
    /// </summary>
    public class SystemUpgradeButton : ToggleButton
    {
        [Header("System Upgrade Button - Visuals")]
        [SerializeField] private TextMeshProUGUI upgradeStatusIcon;
        /// <summary>
        /// The install sequence moves this to anchored y 8 and then y 10.
        /// </summary>
        [SerializeField] private RectTransform    upgradeStatusIconRect;
        /// <summary>
        /// Active only while no research item is assigned (see UpdateInfo).
        /// </summary>
        [SerializeField] private GameObject       loader;
        /// <summary>
        /// Hidden at the end of Awake and shown only while the locked-click sequence runs, which
        /// switches it between the disabled and critical colours.
        /// </summary>
        [SerializeField] private Image            blinkBorderImage;
        /// <summary>
        /// Played through FMOD at the button's position each time the locked-click sequence starts.
        /// </summary>
        [SerializeField] private EventReference   lockedSound;
        
        [Space]
        [SerializeField] private Tooltip upgradeTooltip;

        [Space]
        [SerializeField] private Image           holdImage;
        /// <summary>
        /// The install sequence sets this fill to 1, drains it to 0 over 1.2 s and then snaps it
        /// back to 1.
        /// </summary>
        [SerializeField] private Image           holdImageMask;
        /// <summary>
        /// Shaken by the locked-click sequence and set to zero before and after, so repeated plays
        /// never drift.
        /// </summary>
        [SerializeField] private RectTransform   shakeableRect;
        [SerializeField] private ParticleSystem  installParticleSystem;
        /// <summary>
        /// Seconds a left press must last before HoldCompleted runs. With the default 1, the hold
        /// fill goes from 0 to 1 over one second.
        /// </summary>
        [SerializeField] private float           holdTime = 1f;

        [Space]
        [SerializeField] private CanvasGroup customHighlighter;
        [SerializeField] private Image highlighterCorners;
        [SerializeField] private Image highlighterBorderGlow;
        
        [Header("Localizations")]
        [SerializeField] private CachedLocalizedString lsLockedDemo;
        [SerializeField] private CachedLocalizedString lsLockedForLevel;
        [SerializeField] private CachedLocalizedString lsLockedTemporarilyForStory;
        [SerializeField] private CachedLocalizedString lsUnlockOtherFirst;
        
        private ResearchController.ResearchItem shownUpgrade;
        public ResearchController.ResearchItem ShownUpgrade
        {
            get => shownUpgrade;
            set
            {
                // An item with the same Id as the current one is ignored, so UpdateInfo runs only
                // on a real change. The first assignment always goes through because the field
                // starts null.
                if (shownUpgrade != null && shownUpgrade.Id == value.Id)
                    return;
                
                shownUpgrade = value;
                UpdateInfo();
            }
        }
        
        private Sequence customHighlighterAnimation;
        private Sequence installAnimation;
        private Sequence lockedUpgradeClickedAnimation;
        /// <summary>
        /// The current hold fill tween; it stays null until the first qualifying press.
        /// </summary>
        private Tween    holdAnimation;
        
        /// <summary>
        /// The three status strings written to upgradeStatusIcon.text: locked, installed and
        /// available.
        /// </summary>
        private const string LockedIcon    = "\uF30D";
        private const string InstalledIcon = "\uF00C";
        private const string AvailableIcon = "\uE094";
        
        #region Unity

        protected override void Awake()
        {
            base.Awake();
            
            // Looping pulse for the selection frame. The two zero-length joins snap the corners to
            // 0.5 and the glow to 0.2. Each 1 s step then fades them to 1/0.5 and back, giving a 2
            // s cycle repeated forever. It plays all the time, and only customHighlighter.alpha
            // decides whether it shows. OnKill clears the field when SetLink kills it with the
            // GameObject.
            customHighlighterAnimation = DOTween.Sequence()
                                                .Join(highlighterCorners.DOFade(0.5f, 0f)
                                                                        .SetEase(Ease.InOutSine))
                                                .Join(highlighterBorderGlow.DOFade(0.2f, 0f)
                                                                           .SetEase(Ease.InOutSine))
                                                .Append(highlighterCorners.DOFade(1f, 1f)
                                                                          .SetEase(Ease.InOutSine))
                                                .Join(highlighterBorderGlow.DOFade(0.5f, 1f)
                                                                           .SetEase(Ease.InOutSine))
                                                .Append(highlighterCorners.DOFade(0.5f, 1f)
                                                                          .SetEase(Ease.InOutSine))
                                                .Join(highlighterBorderGlow.DOFade(0.2f, 1f)
                                                                           .SetEase(Ease.InOutSine))
                                                .SetLoops(-1)
                                                .SetLink(gameObject)
                                                .OnKill(() => customHighlighterAnimation = null)
                                                .Play();
            
            // Install sequence of 2 s in all. It drains the mask over 1.2 s. Then, for 0.6 s, it
            // snaps the mask back while shaking the button and raising the icon to y 8 over 0.3 s.
            // It then fires the particles, switches to the installed icon and raises it to y 10
            // over 0.2 s. SetAutoKill(false) keeps it alive so Restart can replay it.
            installAnimation = DOTween.Sequence()
                                      .PrependCallback(() =>
                                       {
                                           holdImageMask.fillAmount = 1;
                                           upgradeStatusIcon.text = AvailableIcon;
                                       })
                                      .Append(holdImageMask.DOFillAmount(0, 1.2f)
                                                           .SetEase(Ease.OutQuart))
                                      .Append(holdImageMask.DOFillAmount(1f, 0f))
                                      .Join(buttonRect.DOShakeAnchorPos(0.6f, 3,10, 90, false, true))
                                      .Join(upgradeStatusIconRect.DOAnchorPosY(8, 0.3f))
                                      .AppendCallback(() => installParticleSystem.Play())
                                      .AppendCallback(() => upgradeStatusIcon.text = InstalledIcon)
                                      .Append(upgradeStatusIconRect.DOAnchorPosY(10, 0.2f))
                                      .SetAutoKill(false)
                                      .SetLink(gameObject);
            
            // Locked-click feedback. It recentres the rect, shows the border in the disabled
            // colour and plays lockedSound. It then shakes shakeableRect for 0.6 s while colour
            // tweens inserted at 0, 0.1, 0.2 and 0.3 s flash the border. On completion it
            // recentres and hides the border. It is not auto-killed, so Restart can reuse it.
            lockedUpgradeClickedAnimation = DOTween.Sequence()
                                                   .PrependCallback(() =>
                                                   {
                                                       shakeableRect.anchoredPosition = Vector2.zero;
                                                       blinkBorderImage.color         = Deps.Colors.ContentDisabledColor;
                                                       blinkBorderImage.gameObject.SetActiveWithCheck(true);
                                                       RuntimeManager.PlayOneShot(lockedSound, transform.position);
                                                   })
                                                   .Append(shakeableRect.DOShakeAnchorPos(0.6f, 2, 8, 90, false, true))
                                                   .Join(blinkBorderImage.DOColor(Deps.Colors.ContentCriticalColor, 0.1f))
                                                   .Insert(0.1f, blinkBorderImage.DOColor(Deps.Colors.ContentDisabledColor, 0.2f))
                                                   .Insert(0.2f, blinkBorderImage.DOColor(Deps.Colors.ContentCriticalColor, 0.1f))
                                                   .Insert(0.3f, blinkBorderImage.DOColor(Deps.Colors.ContentDisabledColor, 0.2f))
                                                   .OnComplete(() =>
                                                   {
                                                       shakeableRect.anchoredPosition = Vector2.zero;
                                                       blinkBorderImage.gameObject.SetActiveWithCheck(false);
                                                   })
                                                   .SetAutoKill(false)
                                                   .SetLink(gameObject);
            
            // The border starts hidden; only the locked-click sequence shows it.
            blinkBorderImage.gameObject.SetActiveWithCheck(false);
            
            // The subscriptions are made in Awake rather than OnEnable, so these handlers also run
            // while the button is inactive, until OnDestroy.
            Deps.EventManager.GameMenuVisibilityChanged += GameMenuVisibilityChanged;
            Deps.EventManager.ResearchCompleted         += OnResearchCompleted;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Deps.EventManager.GameMenuVisibilityChanged -= GameMenuVisibilityChanged;
            Deps.EventManager.ResearchCompleted         -= OnResearchCompleted;
        }
        
        /// <summary>
        /// Any change in menu visibility, shown or hidden, clears the selection frame at once with
        /// no fade.
        /// </summary>
        private void GameMenuVisibilityChanged(bool shown)
        {
            customHighlighter.alpha = 0f;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            // Compared by reference, unlike the Id checks in the setter, so an event carrying
            // another instance with the same Id is ignored here.
            if (researchItem != ShownUpgrade)
                return;
                
            // Shows install animation after research completed
            if (ShownUpgrade.Researched && Deps.CurrentMode == GameMode.Play)
                installAnimation.Restart();
        }

        /// <summary>
        /// The status comes from the item in this order. No item gives the locked icon and the
        /// loader. Researched wins over any lock and sets Pressed without notifying. Any blocking
        /// condition gives locked and non-interactable. Otherwise the item is available in Default.
        /// The constraint is compared with == false, so a null UnlockingConstraint yields null and
        /// never blocks.
        /// </summary>
        public void UpdateInfo()
        {
            if (ShownUpgrade == null)
            {
                Debug.LogWarning("Request for update info but research is not assigned");
                upgradeStatusIcon.color  = disabledColor;
                upgradeStatusIcon.text   = LockedIcon;
                IconCode                 = string.Empty;
                loader.SetActiveWithCheck(true);
                return;
            }
            
            IconCode = ShownUpgrade.IconCode;
            loader.SetActiveWithCheck(false);
            if (ShownUpgrade.Researched)
            {
                upgradeStatusIcon.color = highlightedColor;
                upgradeStatusIcon.text  = InstalledIcon;
                SetStateWithoutNotify(CustomButtonState.Pressed);
            }
            else if (ShownUpgrade.Locked || Deps.ResearchController.UnlockingConstraint?.Invoke(ShownUpgrade) == false || !Deps.ResearchController.IsAvailable(ShownUpgrade) || Deps.ResearchController.HasPrerequisiteLocked(ShownUpgrade))
            {
                // Any one of the four checks is enough: Locked, a constraint returning false,
                // IsAvailable false, or a locked prerequisite.
                upgradeStatusIcon.color = disabledColor;
                upgradeStatusIcon.text  = LockedIcon;
                Interactable            = false;
            }
            else
            {
                upgradeStatusIcon.color = DefaultColor;
                upgradeStatusIcon.text  = AvailableIcon;
                SetStateWithoutNotify(CustomButtonState.Default);
            }
            buttonAnimation?.Complete(); // force completing animation that might be just about to play
        }

        /// <summary>
        /// The tooltip rule here omits the IsAvailable check that UpdateInfo applies. An upgrade
        /// that is only unavailable therefore shows the locked icon but no tooltip.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // Does nothing when no item is assigned or its Id is null.
            if (ShownUpgrade?.Id == null)
                return;

            if (ShownUpgrade.Locked || Deps.ResearchController.UnlockingConstraint?.Invoke(ShownUpgrade) == false || Deps.ResearchController.HasPrerequisiteLocked(ShownUpgrade))
            {
                // Demo and LevelConfiguration each have their own text; every other reason, None
                // included, falls through to default.
                switch (ShownUpgrade.LockedReason)
                {
                    case ResearchController.ResearchLockedReason.Demo:
                        upgradeTooltip.DynamicLocalizedText = lsLockedDemo;
                        break;
                    case ResearchController.ResearchLockedReason.LevelConfiguration:
                        upgradeTooltip.DynamicLocalizedText = lsLockedForLevel;
                        break;
                    default:
                    {
                        // A None reason with a failing constraint counts as a temporary story
                        // lock. Every other case names the upgrade to unlock first and passes its
                        // Title as the localization parameter.
                        if (ShownUpgrade.LockedReason == ResearchController.ResearchLockedReason.None &&
                            Deps.ResearchController.UnlockingConstraint?.Invoke(ShownUpgrade) == false)
                        {
                            upgradeTooltip.DynamicLocalizedText = lsLockedTemporarilyForStory;
                            break;
                        }
                        
                        upgradeTooltip.DynamicLocalizedText = lsUnlockOtherFirst;
                        upgradeTooltip.LocalizationParameters = new object[]
                                                                {
                                                                    Deps.ResearchController.GetUpgradeRequiredForUnlock(shownUpgrade).Title
                                                                };
                        break;
                    }
                }

                upgradeTooltip.enabled = true;
            }
            else
            {
                upgradeTooltip.enabled       = false;
                upgradeTooltip.LocalizedText = null;
            }

            // A frame at alpha 1 that neither the event system nor the input controller still has
            // selected is faded out, and hover and highlight are cleared. The check is skipped
            // while EventSystem.current is null.
            if (customHighlighter.alpha == 1f &&
                EventSystem.current != null  &&
                EventSystem.current.currentSelectedGameObject != gameObject &&
                Deps.InputController.LastSelected             != gameObject)
            {
                customHighlighter.DOFade(0f, 0.5f).Play();
                OnPointerExit(null);
                ClearHighlight();
            }
        }

        #endregion
        
        #region Input callbacks
        
        /// <summary>
        /// A click always highlights the button and opens the context panel, even when the upgrade
        /// is locked. The shake plays only for a blocked upgrade and is not restarted while it is
        /// running, so extra clicks within its 0.6 s leave it as it is.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            
            Highlight();
            
            Deps.MenuController.SystemUpgradesMenu.ShowUpgradeContextPanel(ShownUpgrade);
            Deps.InputController.SetNavigationIfActive(gameObject);

            // The frame fades to 0 while NavigationHighlighterShown and to 1 otherwise; OnUiUpdate
            // and OnDeselect act on that value of 1.
            if (Deps.InputController.NavigationHighlighterShown)
                customHighlighter.DOFade(0f, 0.5f).Play();
            else
                customHighlighter.DOFade(1f, 0.5f).Play();

            bool available   = Deps.ResearchController.IsAvailable(ShownUpgrade);
            bool constrained = Deps.ResearchController.UnlockingConstraint?.Invoke(ShownUpgrade) == false;

            if ((ShownUpgrade.Locked || constrained || !available || Deps.ResearchController.HasPrerequisiteLocked(ShownUpgrade)) 
                && !lockedUpgradeClickedAnimation.IsPlaying())
                lockedUpgradeClickedAnimation.Restart();
        }

        /// <summary>
        /// A null eventData counts as a left press. The Researched check reads ShownUpgrade, so an
        /// item must be assigned before any press.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            // As on a hold button: a left press on an upgrade that is neither installed nor locked
            // fills the hold image, and a full hold buys the upgrade.
            if ((eventData == null || eventData.button == PointerEventData.InputButton.Left) &&
                Interactable && !ShownUpgrade.Researched)
                holdAnimation = holdImage.DOFillAmount(1f, holdTime).OnComplete(HoldCompleted).SetLink(gameObject).Play();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // Releasing early cancels the hold.
            holdAnimation?.Kill();
            // The fill resets even after a completed hold, so the bar empties on release.
            holdImage.fillAmount = 0f;
        }

        /// <summary>
        /// Runs only when the fill tween completes, that is, after holdTime of unbroken press. The
        /// unlock goes out as a command through CommandController rather than changing research
        /// state here.
        /// </summary>
        private void HoldCompleted()
        {
            // Without the points the buy is refused with the locked shake; the install animation
            // plays on ResearchCompleted.
            if (Deps.ResearchController.CanResearch(ShownUpgrade))
                Deps.CommandController.SendCommand(new UnlockUpgradeCommand { ResearchItem = ShownUpgrade });
            else
                lockedUpgradeClickedAnimation.Restart();
        }

        /// <summary>
        /// After the base cancel, OnSelect runs again when this button is still selected and in
        /// Pressed or Default. That reopens its context panel and restores the frame.
        /// </summary>
        public override void OnCancel(InputAction.CallbackContext callbackContext)
        {
            base.OnCancel(callbackContext);
            
            // Cursor input is not handled
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject 
                && (ButtonState == CustomButtonState.Pressed || ButtonState == CustomButtonState.Default))
            {
                OnSelect(null);
            }
        }
        /// <summary>
        /// While the system upgrades menu is hidden, the whole call does nothing, the base call
        /// included.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            if (!Deps.MenuController.SystemUpgradesShown)
                return;
            
            Deps.MenuController.SystemUpgradesMenu.ShowUpgradeContextPanel(ShownUpgrade);
            base.OnSelect(eventData);
            if (Deps.InputController.NavigationHighlighterShown)
                customHighlighter.DOFade(0f, 0.5f).Play();
            else
                customHighlighter.DOFade(1f, 0.5f).Play();
        }
        
        /// <summary>
        /// If this object is still selected, the frame fades according to the navigation mode. In
        /// Pressed or Default, navigation is then pinned back here and nothing else happens.
        /// Otherwise hover and highlight are cleared, except when the frame was just faded in.
        /// </summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            bool notified = false;
            if (EventSystem.current      != null 
                && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                if (Deps.InputController.NavigationHighlighterShown)
                    customHighlighter.DOFade(0f, 0.5f).Play();
                else
                {
                    customHighlighter.DOFade(1f, 0.5f).Play();
                    notified = true;
                }
                
                if (ButtonState == CustomButtonState.Pressed || ButtonState == CustomButtonState.Default)
                {
                    Deps.InputController.SetNavigationIfActive(gameObject);
                    return;
                }
            }
            
            if (!notified)
            {
                OnPointerExit(null);
                ClearHighlight();
            }
        }

        #endregion
        
        /// <summary>
        /// Only Solid is allowed: any other type is overwritten with Solid, and the base handler is
        /// not called on that pass.
        /// </summary>
        protected override void ButtonTypeChanged()
        {
            if (ButtonType != NormalButtonType.Solid)
            {
                Debug.LogWarning("Button types other than 'Solid' are not supported for system upgrade button");
                ButtonType = NormalButtonType.Solid;
                return;
            }
            
            base.ButtonTypeChanged();
        }
        
        /// <summary>
        /// After every state change, an unresearched item is kept out of PressedHighlighted and a
        /// researched one out of plain Highlighted.
        /// </summary>
        protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            base.ButtonStateChanged(oldState, notify);

            // With no item, the state the base chose is kept.
            if (ShownUpgrade == null)
                return;
            
            // Don't allow to highlight already researched upgrades
            if (!ShownUpgrade.Researched && ButtonState == CustomButtonState.PressedHighlighted)
                ButtonState = CustomButtonState.Highlighted;
            // Highlight the researched upgrades by default
            else if (ShownUpgrade.Researched && ButtonState == CustomButtonState.Highlighted)
                ButtonState = CustomButtonState.PressedHighlighted;
        }
    }
}

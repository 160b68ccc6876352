/*
 * Drives a draggable info panel's title bar and frame by copying the bound model's expanded,
 * locked, settings-shown and location state into widths, icons, button visibility and colors. Init
 * binds the model and must run first, because it builds the two settings fade sequences that
 * UpdatePanelSettingsVisibility later completes and restarts. Expansion always goes through
 * ApplyExpandedState, which is called from the toggle click, from Init, or from OnUiUpdate when
 * the model changed elsewhere; currentlyExpanded records the last state applied. PanelMoved lays
 * out the title bar for side or board placement, and the location together with the contrast flag
 * picks the icon color set.
 */
using DG.Tweening;
using Game.Configuration;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TextButton = UIElements.TextButton;

namespace Game.Hud.InGame.InfoPanel
{
    public class InfoPanelWithTitlebarView : DraggableInfoPanelView, IPointerEnterHandler, IPointerExitHandler
    {
        // General
        [Header("General")] [SerializeField] protected TextMeshProUGUI panelTitle;
        [SerializeField] private Image panelBorder;
        [SerializeField] private CanvasGroup panelContentGroup;

        /// <summary>
        /// The area below the title bar that holds the panel's content.
        /// </summary>
        public RectTransform PanelContentArea => panelContentGroup != null ? panelContentGroup.transform as RectTransform : null;
        /// <summary>
        /// Active only while the panel sits at the Left or Right location; PanelMoved turns it off
        /// on the board.
        /// </summary>
        [SerializeField] private GameObject scrollInteractionExtension;
        
        [Space]
        [SerializeField] private RectTransform titleBarContent;
        [SerializeField] private RectTransform titleBar;
        [SerializeField] protected Image titleBarBackgroundImage;
        [SerializeField] protected Image titleBarBorderImage;
        [SerializeField] protected Image titleBarDottedLineImage;
        
        [Space]
        [SerializeField] private Color defaultTitleBarColor;
        [SerializeField] private Color defaultTitleBarBorderColor;

        [Space]
        [SerializeField] private RectTransform panelIconRect;
        [SerializeField] protected Image panelIconBackgroundImage;
        [SerializeField] protected Image panelIconBorderImage;

        [SerializeField] private TextMeshProUGUI togglePanelSizeIcon;
        [SerializeField] private TextButton togglePanelSizeButton;
        [SerializeField] private NormalButton toggleBoardPanelSizeButton;
        [SerializeField] private GameObject toggleBoardPanelSizeSection;
        
        [Space]
        [SerializeField] private Tooltip panelTooltip;
        [SerializeField, Tooltip("Optional")]
        private GameObject tooltipContentPrefab;
        
        [Space]
        [SerializeField] private GameObject[] boardPanelShownObjects;
        [SerializeField] private GameObject[] boardPanelHiddenObjects;
        [SerializeField] private Image boardPanelHiddenBackground;
        /// <summary>
        /// Hover highlight used only on the board; its alpha fades between 0 and 1 in
        /// OnPointerEnter and OnPointerExit.
        /// </summary>
        [SerializeField] private CanvasGroup boardPanelHighlight;
        
        // Panel settings
        [Header("Panel settings")] 
        [SerializeField] private CanvasGroup panelSettingsGroup;
        [SerializeField] private ToggleButton panelSettingsToggle;

        // Panel actions
        [Header("Panel actions")] 
        [SerializeField] private TextMeshProUGUI hintIcon;
        [SerializeField] private NormalButton lockButton;
        [SerializeField] private NormalButton unlockButton;
        [SerializeField] protected NormalButton deletePanelButton;

        // Configuration
        [Header("Configuration")]
        [SerializeField] private ColorsProfile defaultColors;
        
        [Space]
        [SerializeField] protected bool overrideDefaultBorderColor;
        [SerializeField] protected bool overrideHighlightedBorderColor;
        [SerializeField] protected bool overrideDefaultIconColor;
        [SerializeField] protected bool overrideContrastedIconColor;
        
        /// <summary>
        /// These four colors are overwritten from the global color profile in Awake unless the
        /// matching override flag is set, in which case the serialized value is kept.
        /// </summary>
        [SerializeField] private Color defaultBorderColor;
        [SerializeField] private Color highlightedBorderColor;
        [SerializeField] private Color defaultIconColor;
        [SerializeField] private Color contrastedIconColor;

        /// <summary>
        /// Also used as the duration of the width tween in ApplyExpandedState.
        /// </summary>
        private const float HoverAnimationTime = 0.3f;

        private const string IconPointLeft = "\uF053";
        private const string IconPointRight = "\uF054";

        /// <summary>
        /// Expanded state last applied to the layout; OnUiUpdate compares it with model.Expanded to
        /// catch changes made outside this view.
        /// </summary>
        private bool currentlyExpanded;
        /// <summary>
        /// Starts true, so a false value written through the property counts as a change and
        /// triggers a recolor.
        /// </summary>
        private bool contrastedActionButtons = true;
        /// <summary>
        /// Tooltip instance created lazily by ShowHint and reused on later hovers; it is destroyed
        /// when the panel is removed.
        /// </summary>
        private GameObject tooltipContent;

        /// <summary>
        /// Built once by EnsureAnimations with auto-kill turned off, so they can be completed and
        /// restarted as often as needed.
        /// </summary>
        private Sequence showSettingsAnimation;
        private Sequence hideSettingsAnimation;

        public bool ContrastedActionButtons
        {
            get => contrastedActionButtons;
            // Recolors only on a real change; Init therefore calls ActionButtonContrastChanged
            // directly so colors are applied even when the value stays the same.
            protected set
            {
                if (value == contrastedActionButtons) return;
                contrastedActionButtons = value;
                ActionButtonContrastChanged();
            }
        }
      
        /// <summary>
        /// Latest width tween, kept so OnDestroy can kill it.
        /// </summary>
        public Tween PanelExpansionTween { get; private set; }

        protected override void Awake()
        {          
            base.Awake();
            
            // Runs before Init, so the border and icon colors are already resolved when Init and
            // the pointer handlers use them.
            UpdateColorProfile();
        }

        public void SetTitle(string title)
        {
            panelTitle.text = title;
        }
        
        public override void Init(InfoPanelModel model)
        {
            base.Init(model);

            panelSettingsToggle.gameObject.SetActive(model.HasSettings);
            hintIcon.gameObject.SetActive(model.HasHint);

             togglePanelSizeButton.enabled = model.CanExpand;

             // The hint tooltip is wired only when a content prefab is assigned; otherwise
             // ShowHint is never used as a provider.
             if (tooltipContentPrefab != null)
             {
                panelTooltip.ContentProvider = ShowHint;
             }

             ActionButtonContrastChanged();
             // Must come before UpdatePanelSettingsVisibility, which dereferences both sequences
             // without a null check.
             EnsureAnimations();
             ApplyExpandedState();
             // Completes the width tween that ApplyExpandedState just started, so a freshly
             // initialised panel jumps to its width instead of animating.
             RectTransform.DOComplete();
             // Puts the border or board highlight into its non-hovered look; the event data
             // argument is not read.
             OnPointerExit(null);

             UpdatePanelSettingsVisibility();
             SetTitleBarColor(defaultTitleBarColor, defaultTitleBarBorderColor);
             // White-on-dark versus contrasted icons is chosen from the default title bar color's
             // luminance, traced in ColorNeedsContrastedText.
             SetContrastedActionButtons(ColorNeedsContrastedText(defaultTitleBarColor));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The sequences are not auto-killed, so they must be killed here or they would outlive
            // the view.
            showSettingsAnimation?.Kill();
            hideSettingsAnimation?.Kill();
            PanelExpansionTween?.Kill();
            model?.Cleanup();
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            
            if (model == null)
            {
                return;
            }

            // Picks up expansion changes made directly on the model and animates them.
            if (model.Expanded != currentlyExpanded)
            {
                ApplyExpandedState();
            }
        }

        private void UpdateColorProfile()
        {
            // Each of the four colors is handled independently, so a prefab can override any
            // subset.
            if (overrideDefaultBorderColor == false)
            {
              
                defaultBorderColor = Deps.Colors.ContentPanelBorderColor;
            }
                
            if (overrideHighlightedBorderColor == false)
            {
                highlightedBorderColor = Deps.Colors.ContentHighlightColor;
            }
            
            if (overrideDefaultIconColor == false)
            {
                defaultIconColor = Deps.Colors.ContentDefaultColor;
            }
            
            if (overrideContrastedIconColor == false)
            {
                contrastedIconColor = Deps.Colors.ContentPanelSolidColor;
            }
        }
        
        // Reference from https://gamedev.stackexchange.com/questions/38536/given-a-rgb-value-what-is-the-best-way-to-decide-on-a-contrasting-text-colour
        private bool ColorNeedsContrastedText(Color color)
        {
            // Luminance uses the weights 0.2126, 0.7152 and 0.0722 on the gamma value of the color
            // and returns true above 0.5; pure white gives 1.0 and needs contrasted icons, while
            // pure blue gives 0.0722 and does not.
            Color linearColor = color.gamma;
            float luminance = 0.2126f * linearColor.r + 0.7152f * linearColor.g + 0.0722f * linearColor.b;
            
            return luminance > 0.5f;
        }

        private void EnsureAnimations()
        {
            // Skips rebuilding when both sequences exist; if only one exists, both are built
            // again.
            if (showSettingsAnimation != null && hideSettingsAnimation != null)
            {
                return;
            }

             // Fades the content out over 0.1 s, swaps which group is active while starting
             // settings at alpha 0, then fades settings in over 0.1 s, 0.2 s in total; the hide
             // sequence below mirrors it.
             showSettingsAnimation = DOTween.Sequence()
                .Join(panelContentGroup.DOFade(0f, 0.1f)).AppendCallback(() =>
                {
                    panelContentGroup.gameObject.SetActive(false);
                    panelSettingsGroup.gameObject.SetActive(true);
                    panelSettingsGroup.alpha = 0f;
                })
                .Append(panelSettingsGroup.DOFade(1f, 0.1f))
                .SetAutoKill(false)
                .OnKill(() => { showSettingsAnimation = null; });
            
            hideSettingsAnimation = DOTween.Sequence()
                .Join(panelSettingsGroup.DOFade(0f, 0.1f)).AppendCallback(() =>
                {
                    panelSettingsGroup.gameObject.SetActive(false);
                    panelContentGroup.gameObject.SetActive(true);
                    panelContentGroup.alpha = 0f;
                })
                .Append(panelContentGroup.DOFade(1f, 0.1f))
                .SetAutoKill(false)
                .OnKill(() => { showSettingsAnimation = null; });
        }

        #region Actions
        
        public virtual void PanelSettingsClicked()
        {
            // The model flips its own flag first, and the view then plays the matching transition.
            model.TogglePanelSettings();
            UpdatePanelSettingsVisibility();
        }
        
        public virtual void RemovePanelClicked()
        {
            model.RemovePanel();

            // The lazily created tooltip has no parent, so removing the panel destroys it
            // explicitly.
            if (tooltipContent != null)
            {
                Destroy(tooltipContent);
                tooltipContent = null;
            }
        }
        
        public virtual void ToggleExpandPanelClicked()
        {
            model.Expanded = !model.Expanded;
            // If the model was already out of sync with the layout, flipping it lands on the shown
            // state again and there is nothing to animate.
            if (model.Expanded == currentlyExpanded)
            {
                return;
            }

            ApplyExpandedState();
        }
        
        public virtual void LockPanelClicked()
        {
            model.Locked = true;

            lockButton.gameObject.SetActive(false);
            unlockButton.gameObject.SetActive(true);
            
            // Locked board panels never show the hover highlight, so any highlight still visible
            // is faded out.
            boardPanelHighlight.DOFade(0f, HoverAnimationTime).SetLink(gameObject).Play();
        }
        
        public virtual void UnlockPanelClicked()
        {
            model.Locked = false;

            lockButton.gameObject.SetActive(true);
            unlockButton.gameObject.SetActive(false);
        }

        #endregion

        public override void PanelMoved(InfoPanelModel.PanelLocation panelLocation)
        {
            base.PanelMoved(panelLocation);

            // Left anchors the icon at the top-right corner offset by -10 and Right anchors it at
            // the top-left offset by +10, mirroring each other; both use a 60-high title bar with
            // 95 units taken from the content width. The board layout uses a 50-high bar, 60 units
            // of width, and leaves the icon anchors as they were.
            switch (panelLocation)
            {
                case InfoPanelModel.PanelLocation.Left:
                    panelIconRect.anchorMin = Vector2.one;
                    panelIconRect.anchorMax = Vector2.one;
                    panelIconRect.anchoredPosition = new Vector2(-10f, 0f);
                    titleBar.sizeDelta = new Vector2(0f, 60f);
                    titleBarContent.anchoredPosition = new Vector2(-2.5f, 0f);
                    titleBarContent.sizeDelta = new Vector2(-95f, 0f);
                    
                    boardPanelShownObjects.ForEach(shownObject => shownObject.SetActiveWithCheck(false));
                    boardPanelHiddenObjects.ForEach(hiddenObject => hiddenObject.SetActiveWithCheck(true));
                    boardPanelHiddenBackground.enabled = true;

                    scrollInteractionExtension.SetActive(true);
                    break;
                
                case InfoPanelModel.PanelLocation.Right:
                    panelIconRect.anchorMin = Vector2.up;
                    panelIconRect.anchorMax = Vector2.up;
                    panelIconRect.anchoredPosition = new Vector2(10f, 0f);
                    titleBar.sizeDelta = new Vector2(0f, 60f);
                    titleBarContent.anchoredPosition = new Vector2(2.5f, 0f);
                    titleBarContent.sizeDelta = new Vector2(-95f, 0f);
                    
                    boardPanelShownObjects.ForEach(shownObject => shownObject.SetActiveWithCheck(false));
                    boardPanelHiddenObjects.ForEach(hiddenObject => hiddenObject.SetActiveWithCheck(true));
                    boardPanelHiddenBackground.enabled = true;

                    scrollInteractionExtension.SetActive(true);
                    break;
                
                case InfoPanelModel.PanelLocation.Board:
                    titleBar.sizeDelta = new Vector2(0f, 50f);
                    titleBarContent.anchoredPosition = Vector2.zero;
                    titleBarContent.sizeDelta = new Vector2(-60f, 0f);
                    
                    boardPanelShownObjects.ForEach(shownObject => shownObject.SetActiveWithCheck(true));
                    boardPanelHiddenObjects.ForEach(hiddenObject => hiddenObject.SetActiveWithCheck(false));
                    boardPanelHiddenBackground.enabled = false;

                    scrollInteractionExtension.SetActive(false);
                    break;
            }
            
            // The expand chevron, lock buttons and icon colors all depend on the location, so they
            // are refreshed after every move.
            UpdatePanelExpandIcon();
            UpdateActionsVisibility();
            ActionButtonContrastChanged();
        }

        private void UpdateActionsVisibility()
        {
            // Lock and unlock appear only on the board, and exactly one of them is shown there
            // depending on model.Locked.
            lockButton.gameObject.SetActive(false == model.Locked && model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board);
            unlockButton.gameObject.SetActive(model.Locked && model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board);
        }

        protected void UpdatePanelSettingsVisibility()
        {
            panelSettingsToggle.SetIsOnWithoutNotify(model.PanelSettingsShown);
            // Finishing any running transition first stops the two sequences from fading the same
            // groups at once before one is restarted.
            showSettingsAnimation!.Complete();
            hideSettingsAnimation!.Complete();
                
            if (model.PanelSettingsShown)
            {
                showSettingsAnimation.Restart();
            }
            else
            {
                hideSettingsAnimation.Restart();
            }
        }

        protected void ApplyExpandedState()
        {
            // Widths come from the sibling InfoPanelView component on the same object; only the
            // width is animated and the current height is kept.
            var view = GetComponent<InfoPanelView>();

            PanelExpansionTween = RectTransform
                .DOSizeDelta(new Vector2(model.Expanded ? view.ExpandedWidth : view.DefaultWidth, RectTransform.sizeDelta.y), HoverAnimationTime).Play();
            
            view.OnPanelExpanded();

            UpdatePanelExpandIcon();

            // Recorded last, so OnUiUpdate treats the model and the layout as in sync from now on.
            currentlyExpanded = model.Expanded;
        }

        private void UpdatePanelExpandIcon()
        {
            // Panels that cannot expand hide the board toggle and show the panel's own icon in the
            // toggle slot.
            if (false == model.CanExpand)
            {
                toggleBoardPanelSizeSection.SetActiveWithCheck(false);
                togglePanelSizeIcon.text = model.PanelIcon;
                return;
            }

            // At the Left location an expanded panel shows IconPointLeft and a collapsed one
            // IconPointRight; at the other locations the two are swapped.
            if (model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Left)
            {
                togglePanelSizeIcon.text = model.Expanded ? IconPointLeft : IconPointRight;
            }
            else
            {
                 togglePanelSizeIcon.text = model.Expanded ? IconPointRight : IconPointLeft;
            }

            toggleBoardPanelSizeSection.SetActiveWithCheck(true);
            // The board toggle button uses the same mapping as the Left location.
            toggleBoardPanelSizeButton.IconCode = model.Expanded ? IconPointLeft : IconPointRight;
        }

        private void ActionButtonContrastChanged()
        {
            // Board panels always use the default icon color; side panels use the contrasted color
            // only while ContrastedActionButtons is true.
            if (model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board || ContrastedActionButtons == false)
            {
                panelTitle.color = defaultIconColor;
                hintIcon.color = defaultIconColor;
                unlockButton.DefaultColor = defaultIconColor;
                lockButton.DefaultColor = defaultIconColor;
                panelSettingsToggle.DefaultColor = defaultIconColor;
                deletePanelButton.DefaultColor = defaultIconColor;
                togglePanelSizeButton.ChangeDefaultColor(defaultIconColor);

                return;
            }
            
            panelTitle.color = contrastedIconColor;
            hintIcon.color = contrastedIconColor;
            unlockButton.DefaultColor = contrastedIconColor;
            lockButton.DefaultColor = contrastedIconColor;
            panelSettingsToggle.DefaultColor = contrastedIconColor;
            deletePanelButton.DefaultColor = contrastedIconColor;
            togglePanelSizeButton.ChangeDefaultColor(contrastedIconColor);
        }

        private GameObject ShowHint()
        {
            if (tooltipContent == null)
            {
                // Instantiated with no parent and cached, so later hovers reuse the same object.
                tooltipContent = Instantiate(tooltipContentPrefab, null);
            }
            
            return tooltipContent;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board)
            {
                // Finishes any running highlight fade so the new fade or the forced alpha starts
                // from a settled value.
                boardPanelHighlight.DOComplete();
                
                if (model.Locked)
                {
                    boardPanelHighlight.alpha = 0f;
                    return;
                }
                
                // SetLink ties the tween to this GameObject, so it is killed if the panel is
                // destroyed mid-fade.
                boardPanelHighlight.DOFade(1f, HoverAnimationTime).SetLink(gameObject).Play();
                return;
            }
            
            // Side panels show hover by tweening the border color instead of the board highlight.
            panelBorder.DOColor(highlightedBorderColor, HoverAnimationTime).SetLink(gameObject).Play();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board)
            {
                boardPanelHighlight.DOFade(0f, HoverAnimationTime).SetLink(gameObject).Play();
                return;
            }
            
            panelBorder.DOColor(defaultBorderColor, HoverAnimationTime).SetLink(gameObject).Play();
        }

        public void SetTitleBarColor(Color backgroundColor, Color borderColor)
        {
            // The icon background shares the title bar background color, and the border color goes
            // to all three outline images.
            titleBarBackgroundImage.color = panelIconBackgroundImage.color = backgroundColor;
            titleBarBorderImage.color = panelIconBorderImage.color = titleBarDottedLineImage.color = borderColor;
        }

        public void SetContrastedActionButtons(bool enabled)
        {
            // Goes through the property setter, so the icons are recolored only when the value
            // actually changes.
            ContrastedActionButtons = enabled;
        }
    }
}

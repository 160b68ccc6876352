/*
 * Drives a station's name sign on the board: it sizes the sign to its text, colours it, opens a
 * hover panel and info panels, and turns clicks into selection or info-panel actions. Awake caches
 * dependencies and builds the show and hide tweens for the hover panel once; pointer handlers then
 * complete and restart those tweens. Colour is derived in SetDefaultColor and DefaultColor from
 * signEnabled, highlighted, the colored-signs setting and the game mode, except while the unlock
 * flash sequence is playing, when most setters leave the sprite colour alone. Event subscriptions
 * are added in OnEnable and removed in OnDisable, and the board-object animation calls are
 * forwarded to the BoardObjectAnimator found in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Building;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.Stations;
using Game.Hud.ContextActions;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Level;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace Game.Board
{
    /// <summary>
    /// Most of the board-object and highlight interface members only set State and call Refresh, or
    /// forward to boardObjectAnimator.
    /// </summary>
    public class StationSign : BoardPlaceable, IInteractable, IBoardObject, Highlightable, IPointerEnterHandler, IPointerExitHandler, IFocusable
    {
        /// <summary>
        /// Sorting layer ID resolved in Awake; Refresh uses it to draw a ghost sign and its text on
        /// the "Over" layer.
        /// </summary>
        private int ghostSortLayer;

        public TextMeshPro Text;
        public SpriteRenderer SignSpriteRenderer;
        [SerializeField] private SpriteRenderer labelBackground;
        /// <summary>
        /// FormerlySerializedAs keeps inspector values that were saved under the name
        /// "BoxCollider"; UpdateBackgroundSize sets its width to the text width.
        /// </summary>
        [FormerlySerializedAs("BoxCollider")] public BoxCollider2D Collider;
        public GameObject Light;
        /// <summary>
        /// Text colour used whenever the sign is neither enabled nor highlighted.
        /// </summary>
        public Color TextNonActiveColor;

        [Header("Hover Panel")]
        [SerializeField] private CanvasGroup hoverPanelGroup;
        [SerializeField] private RectTransform hoverPanelRect;
        /// <summary>
        /// Receives a new ContractIconsPlaceable each time Station changes, and its icon visibility
        /// is refreshed every time the show sequence starts.
        /// </summary>
        [SerializeField] private ContractIconsView servicedContractsView;

        /// <summary>
        /// HoverAudio plays on pointer enter, ActivateAudio plays with the unlock animation,
        /// BlinkingAudio is stopped in OnDisable, and AmbientAudio is started and returned by
        /// PlayAmbient.
        /// </summary>
        [Header("Audio")]
        public StudioEventEmitter HoverAudio;
        public EventReference ClickAudio;
        public StudioEventEmitter BlinkingAudio;
        public StudioEventEmitter ActivateAudio;
        public AudioSource AmbientAudio;

        /// <summary>
        /// GetTextFont picks the contrast font for inactive signs, and for coloured signs whose
        /// station colour requires contrast.
        /// </summary>
        [Header("Fonts")]
        public TMP_FontAsset TextNormalFont;
        public TMP_FontAsset TextContrastFont;

        /// <summary>
        /// OnPointerEnter swaps in HoverMaterial, and SetDefaultColor puts NormalMaterial back.
        /// </summary>
        [Header("Material")]
        public Material NormalMaterial;
        public Material HoverMaterial;

        /// <summary>
        /// Highlight and ClearHighlight switch both of these on and off; Awake hides the shine so
        /// it starts off.
        /// </summary>
        [Header("Particles")]
        [SerializeField] private SpriteRenderer shineRenderer;
        [SerializeField] private ParticleSystem particleSystemGlow;

        private Station station;
        /// <summary>
        /// Assigned in Awake and again in OnEnable; DefaultColor and SetDefaultColor read it.
        /// </summary>
        private Colors colors;
        private bool signEnabled;
        /// <summary>
        /// Set by Highlight and ClearHighlight; it changes DefaultColor, the text colour and the
        /// font choice.
        /// </summary>
        private bool highlighted;
        /// <summary>
        /// Resting background colour of the sign and the target colour of every step of the unlock
        /// animation; SetDefaultColor recomputes it from the station colour or the shared sign
        /// colour.
        /// </summary>
        private Color bgDefaultColor;
        /// <summary>
        /// Becomes true only in LevelStarted; until then PlayUnlockingAnimation does nothing.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// While true, leaving the sign does not hide the hover panel, so the pointer can move from
        /// the sign onto the panel.
        /// </summary>
        private bool mouseOverHoverPanel;

        /// <summary>
        /// Non-null only while the unlock flash exists, because its OnKill callback clears it; the
        /// colour setters check IsPlaying so they do not overwrite the flash.
        /// </summary>
        private Sequence signUnlockSequence;
        /// <summary>
        /// Both hover sequences are created once with auto-kill off so they can be restarted;
        /// OnKill sets them to null.
        /// </summary>
        private Sequence showHoverPanelSequence;
        private Sequence hideHoverPanelSequence;
        /// <summary>
        /// Owned by this sign: it is destroyed when Station changes and in OnDestroy.
        /// </summary>
        private ContractIconsPlaceable contractIconsPlaceable;

        /// <summary>
        /// Temporary info panel created on hover; OnPointerExit destroys it unless a click has
        /// already turned it into a real panel and cleared this field.
        /// </summary>
        private StationHoverInfoPanelPlaceable stationInfoPanelPlaceable;
        /// <summary>
        /// Model of the panel that a click created from the hover panel; while it exists and Moved
        /// is false, the next click removes it instead of opening another one.
        /// </summary>
        private StationInfoPanelModel previousInfoPanel;

        /// <summary>
        /// Registered while the sign is hovered outside RushHour, and unregistered on exit or while
        /// the pointer is over the hover panel.
        /// </summary>
        private ContextAction createInfoPanelContextAction;

        public bool InteractableInFocusView
        {
            get { return true; }
        }

        public bool HasConfiguration
        {
            get { return true; }
        }

        public Station Station
        {
            get { return station; }
            // Assigning the same station returns early, so the contract icons are rebuilt only
            // when the station really changes; the old placeable is destroyed before its
            // replacement is handed to the view.
            set
            {
                if (station == value)
                {
                    return;
                }

                station = value;

                contractIconsPlaceable?.Destroy();
                
                contractIconsPlaceable = new ContractIconsPlaceable(station, true, true);
                servicedContractsView.SetPlaceable(contractIconsPlaceable);
            }
        }

        public bool IsHovered { get; private set; }

        /// <summary>
        /// Point 2.5 units below the sign; OnPointerEnter adds half or all of the sprite height to
        /// it.
        /// </summary>
        private Vector3 PanelPosition
        {
            get { return transform.position + Vector3.down * 2.5f; }
        }

        /// <summary>
        /// Recomputed in each FixedUpdate: true when the station has no track list or an empty one.
        /// A plain sign shows the label background instead of the sign sprite, opens no hover info
        /// panel, and sends clicks straight to the selection controller.
        /// </summary>
        public bool PlainSign { get; private set; }

        /// <summary>
        /// Read from the interface controller on every use, so a settings change applies on the
        /// next SetDefaultColor or GetTextFont call.
        /// </summary>
        private bool coloredStationSign => Ctx.Deps.InterfaceController.ColoredStationSigns;

        public Vector3 Position
        {
            get { return transform.position; }
        }

        public string Name
        {
            get { return Station.LocalizedName; }
        }

        public bool SignEnabled
        {
            get
            {
                return signEnabled;
            }
            // Disabling the sign kills a running unlock sequence with completion, so it jumps to
            // bgDefaultColor and its OnKill clears the field. With no flash running, an enabled
            // sign on an inactive station in Buying mode gets NonActiveColor; otherwise it gets
            // DefaultColor. The text colour and font are updated in every case.
            set
            {
                signEnabled = value;

                if (!signEnabled)
                {
                    if (signUnlockSequence?.IsPlaying() ?? false)
                    {
                        signUnlockSequence.Kill(true);
                    }
                }

                if (signUnlockSequence == null || !signUnlockSequence.IsPlaying())
                {
                    if (signEnabled && !Station.Active && Ctx.Deps.GameController?.CurrentGameMode == GameController.GameMode.Buying)
                    {
                        SignSpriteRenderer.color = colors.NonActiveColor;
                    }
                    else if (signUnlockSequence == null || !signUnlockSequence.IsPlaying())
                    {
                        SignSpriteRenderer.color = DefaultColor;
                    }
                }

                Text.color = value ? Color.white : TextNonActiveColor;
                Text.font = GetTextFont();
            }
        }

        private BoardObjectAnimator boardObjectAnimator { get; set; }

        /// <summary>
        /// Does nothing if a flash is already running or the level has not started. The sprite
        /// first drops to NonActiveColor, then four colour tweens run one after another back toward
        /// bgDefaultColor: three with flashing eases (2, 4 and 2 flashes) and delays of 1, 0.4 and
        /// 0.2 seconds, and a plain 0.5-second tween after a 0.5-second delay.
        /// </summary>
        public void PlayUnlockingAnimation()
        {
            if (signUnlockSequence?.IsPlaying() ?? false)
            {
                return;
            }
            
            if (!initialized)
            {
                return;
            }
            
            SignSpriteRenderer.color = colors.NonActiveColor;
            var colorChangeSequence = DOTween.Sequence();

            colorChangeSequence
                .Join(SignSpriteRenderer.DOColor(bgDefaultColor, 0.2f).SetEase(Ease.Flash, 2f, 0f)
                    .SetDelay(1f));
            colorChangeSequence
                .Append(SignSpriteRenderer.DOColor(bgDefaultColor, 0.3f).SetEase(Ease.Flash, 4f, 0f)
                    .SetDelay(0.4f));
            colorChangeSequence
                .Append(SignSpriteRenderer.DOColor(bgDefaultColor, 0.2f).SetEase(Ease.Flash, 2f, 0f)
                    .SetDelay(0.2f));
            colorChangeSequence
                .Append(SignSpriteRenderer.DOColor(bgDefaultColor, 0.5f).SetDelay(0.5f));

            // The OnKill callback nulls the field again, so later IsPlaying checks treat a
            // finished flash as absent.
            signUnlockSequence = colorChangeSequence
                .Play()
                .OnKill(() => { signUnlockSequence = null; });

            ActivateAudio.Play();
        }

        /// <summary>
        /// Checks in priority order. A disabled sign that is not plain returns NonActiveColor.
        /// Otherwise an unhighlighted sign returns bgDefaultColor, and a highlighted one returns
        /// HighlightedColor. For example, a disabled plain sign that is not highlighted returns
        /// bgDefaultColor.
        /// </summary>
        public Color DefaultColor
        {
            get
            {
                if (!signEnabled && !PlainSign)
                {
                    return colors.NonActiveColor;
                }

                if (!highlighted)
                {
                    return bgDefaultColor;
                }

                return colors.HighlightedColor;
            }
        }

        /// <summary>
        /// Links the sign and the station in both directions. SetDefaultColor reads colors and the
        /// station, so Awake must have run and the station must be set first.
        /// </summary>
        public void InitStationSign(Station station)
        {
            Station = station;
            station.StationSign = this;
            Text.color = Color.white;

            SetDefaultColor();
        }

        /// <summary>
        /// An enabled or highlighted sign uses the normal font, unless coloured signs are on and
        /// the station colour needs contrast; any other sign uses the contrast font.
        /// </summary>
        private TMP_FontAsset GetTextFont()
        {
            if (SignEnabled || highlighted)
            {
                if (!coloredStationSign)
                {
                    return TextNormalFont;
                }

                return Colors.GetStationColorRequireContrast(Station, highlighted) ? TextContrastFont : TextNormalFont;
            }

            return TextContrastFont;
        }

        /// <summary>
        /// Caches dependencies, creates the context action and puts the hover panel in the
        /// collapsed state (hidden, alpha 0, scale 0, y 0) that the hide sequence ends in, so the
        /// first Restart of the show sequence begins from the same values.
        /// </summary>
        public void Awake()
        {
            colors = Ctx.Deps.Colors;
            bgDefaultColor = Ctx.Deps.Colors.StationSignColor;
            boardObjectAnimator = GetComponent<BoardObjectAnimator>();
            ghostSortLayer = SortingLayer.NameToID("Over");
            shineRenderer.enabled = false;

            createInfoPanelContextAction = new ContextAction(InputActionReference.Create(Ctx.Deps.InputActions.GameControls.PrimaryAction), new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "context_action_create_info_panel"), false);
            
            hoverPanelGroup.alpha = 0F;
            hoverPanelGroup.blocksRaycasts = false;
            hoverPanelGroup.interactable = false;
            hoverPanelGroup.gameObject.SetActiveWithCheck(false);
            
            hoverPanelRect.anchoredPosition = new Vector2(hoverPanelRect.anchoredPosition.x, 0F);
            
            hoverPanelRect.localScale = Vector3.zero;
            
            // At its start the show sequence activates the panel and refreshes the icons. It then
            // slides the panel down by the sign height after a 0.3-second delay, scales it up and
            // fades it in. Raycasts and interaction are enabled only at the end, so the panel
            // takes no input while it is still animating.
            showHoverPanelSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    hoverPanelGroup.gameObject.SetActiveWithCheck(true);
                    servicedContractsView.UpdateIconsVisibility();
                })
                .Join(hoverPanelRect.DOAnchorPosY(-SignSpriteRenderer.size.y, 0.3f).SetDelay(0.3f).SetEase(Ease.InOutSine))
                .Join(hoverPanelRect.DOScale(Vector3.one, 0.3f).SetEase(Ease.InOutSine))
                .Join(hoverPanelGroup.DOFade(1F, 0.3f))
                .AppendCallback(() =>
                {
                    hoverPanelGroup.blocksRaycasts = true;
                    hoverPanelGroup.interactable = true;
                })
                .SetAutoKill(false)
                .OnKill(() => { showHoverPanelSequence = null; });
            
            // Reverses the show sequence: input is turned off first, the panel returns to y 0,
            // scale 0 and alpha 0, and the object is deactivated at the end.
            hideHoverPanelSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    hoverPanelGroup.blocksRaycasts = false;
                    hoverPanelGroup.interactable = false;
                })
                .Join(hoverPanelRect.DOAnchorPosY(0F, 0.3f).SetEase(Ease.InOutSine))
                .Join(hoverPanelRect.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InOutSine))
                .Join(hoverPanelGroup.DOFade(0F, 0.3f))
                .AppendCallback(() => hoverPanelGroup.gameObject.SetActiveWithCheck(false))
                .SetAutoKill(false)
                .OnKill(() => { hideHoverPanelSequence = null; });
        }

        /// <summary>
        /// The three subscriptions must stay matched with the three removals in OnDisable, or
        /// disabled signs would keep reacting to events.
        /// </summary>
        public void OnEnable()
        {
            colors = Ctx.Deps.Colors;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
            Ctx.Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
            Ctx.Deps.EventManager.StationColorChanged += SetDefaultColor;
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
            Ctx.Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
            Ctx.Deps.EventManager.StationColorChanged -= SetDefaultColor;

            BlinkingAudio.Stop();
        }

        /// <summary>
        /// Killing the sequences fires their OnKill callbacks, which null the fields; both owned
        /// placeables are destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            ClearStationInfoPanel();

            signUnlockSequence?.Kill();
            showHoverPanelSequence?.Kill();
            hideHoverPanelSequence?.Kill();
            contractIconsPlaceable?.Destroy();
        }

        private void ClearStationInfoPanel()
        {
            if (stationInfoPanelPlaceable != null)
            {
                stationInfoPanelPlaceable.Destroy();
                stationInfoPanelPlaceable = null;
            }
        }

        /// <summary>
        /// SetDefaultColor skips the sprite colour while the flash is running, so the final colour
        /// is applied from a completion callback when the flash ends.
        /// </summary>
        private void InterfaceConfigurationChanged()
        {
            SetDefaultColor();

            if (signUnlockSequence?.IsPlaying() ?? false)
            {
                signUnlockSequence.OnComplete(() => SignSpriteRenderer.color = DefaultColor);
            }
        }

        /// <summary>
        /// Marks the sign as ready for the unlock animation and plays it right away for stations
        /// that are already active.
        /// </summary>
        private void LevelStarted(params object[] args)
        {
            initialized = true;

            if (Station.Active)
            {
                PlayUnlockingAnimation();
            }
        }

        /// <summary>
        /// Ghost signs are skipped so that the sprite enabled by Refresh is not switched off. For
        /// example, a station with zero tracks hides the sign sprite and shows labelBackground.
        /// </summary>
        private void FixedUpdate()
        {
            if (Station == null)
                return;
            
            if (State == VisualState.Ghost)
            {
                return;
            }

            if (Station.Tracks != null)
            {
                PlainSign = Station.Tracks.Count == 0;
            }
            else
            {
                PlainSign = true;
            }

            SignSpriteRenderer.enabled = !PlainSign;
            labelBackground.enabled = PlainSign;
        }

        /// <summary>
        /// Resizing is deferred to a coroutine because the rendered text width is only known after
        /// layout.
        /// </summary>
        public void SetName(string stationName)
        {
            if (Text != null)
            {
                Text.text = stationName;
                StartCoroutine(UpdateBackgroundSize());
            }
        }

        public void Highlight()
        {
            highlighted = true;
            SetDefaultColor();
            particleSystemGlow.Play();
            shineRenderer.enabled = true;
        }

        public void ClearHighlight()
        {
            highlighted = false;
            SetDefaultColor();
            particleSystemGlow.Stop();
            shineRenderer.enabled = false;
        }

        /// <summary>
        /// Waits for the end of the frame so TextMeshPro has laid out the new text. The width is
        /// the rendered width plus 60 padding (a 140-wide name gives 200), with 60 used if the
        /// result is negative. The sign, shine, label background and collider take the new width
        /// and keep their heights.
        /// </summary>
        private IEnumerator UpdateBackgroundSize()
        {
            yield return new WaitForEndOfFrame();
            var textWidth = Text.GetRenderedValues(false).x + 60f;
            if (textWidth < 0)
            {
                textWidth = 60f;
            }

            SignSpriteRenderer.size = new Vector2(textWidth, SignSpriteRenderer.size.y);
            shineRenderer.size = new Vector2(textWidth, SignSpriteRenderer.size.y);

            labelBackground.size = new Vector2(textWidth, labelBackground.size.y);
            Collider.size = new Vector2(textWidth, Collider.size.y);

            yield return null;
        }

        public void Hide()
        {
            State = VisualState.Hidden;
            Refresh();
        }

        /// <summary>
        /// For a ghost, the collider is turned off and the sprite and text move to the "Over"
        /// layer, with the text one order above the sprite. Any other state except Hidden turns the
        /// collider back on; Hidden leaves the collider as it is.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (State == VisualState.Ghost)
            {
                if (Collider != null)
                {
                    Collider.enabled = false;
                }

                if (SignSpriteRenderer != null)
                {
                    SignSpriteRenderer.sortingLayerID = ghostSortLayer;
                    SignSpriteRenderer.sortingOrder = 300;
                    SignSpriteRenderer.enabled = true;
                    Text.sortingLayerID = ghostSortLayer;
                    Text.sortingOrder = 301;
                }
            }
            else if (State != VisualState.Hidden)
            {
                if (Collider != null)
                {
                    Collider.enabled = true;
                }
            }
        }

        /// <summary>
        /// Each selection-state change sets State and then calls Refresh so the collider and layers
        /// follow.
        /// </summary>
        public virtual void HighlightForSelection()
        {
            State = VisualState.HighlightedForSelection;
            Refresh();
        }

        public virtual void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public virtual void Select()
        {
            State = VisualState.Selected;
            Refresh();
        }

        /// <summary>
        /// Checks the route-destination visual state, not the highlighted field set by Highlight.
        /// </summary>
        public virtual bool IsHighlighted()
        {
            return State == VisualState.HighlightedForRouteDestination;
        }

        /// <summary>
        /// Turns the collider off at once so no further pointer events arrive, and destroys the
        /// object after one second.
        /// </summary>
        public void Clear()
        {
            IsCleared = true;
            if (Collider != null)
            {
                Collider.enabled = false;
            }
            Destroy(gameObject, 1f);
        }

        /// <summary>
        /// Returns zero-size bounds at the origin when the sprite renderer is missing.
        /// </summary>
        public Bounds GetBounds()
        {
            if (SignSpriteRenderer == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }

            return SignSpriteRenderer.bounds;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Sets the hover audio, material, flag and event first; plain signs stop there. Outside
        /// RushHour with no active selection, a temporary info panel is created unless an earlier
        /// clicked panel is still present and unmoved. Completing both sequences before the restart
        /// snaps any running animation to its end, so the show sequence always starts from a known
        /// state.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            HoverAudio.Play();
            SignSpriteRenderer.material = HoverMaterial;
            IsHovered = true;

            Ctx.Deps.EventManager.TriggerInteractableElementHovered(this);

            if (PlainSign)
            {
                return;
            }

            if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour
                && !Ctx.Deps.SelectionController.SelectionActive)
            {
                var previousPanel = previousInfoPanel;
                // True when there is no earlier panel, or it has been moved or destroyed.
                if (previousPanel is not { Moved: false, Destroyed: false })
                {
                    // The placeable is created half a sprite height above PanelPosition and then
                    // placed a full sprite height above it.
                    var panelPosition = new Vector3(PanelPosition.x, PanelPosition.y + SignSpriteRenderer.size.y / 2f, PanelPosition.z);
                    stationInfoPanelPlaceable = new StationHoverInfoPanelPlaceable(Station, panelPosition, false, InfoPanelModel.PanelLocation.Board, true);
                    var position = new Vector3(PanelPosition.x, PanelPosition.y + SignSpriteRenderer.size.y, PanelPosition.z);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(stationInfoPanelPlaceable, position, null);
                }
            }

            if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour)
            {
                Ctx.Deps.ContextActionController.RegisterContextAction(createInfoPanelContextAction);
            }
            
            showHoverPanelSequence.Complete();
            hideHoverPanelSequence.Complete();
            showHoverPanelSequence.Restart();
        }

        /// <summary>
        /// Restores the colour and material, clears the hover state, destroys the temporary panel
        /// and drops the context action. The panel is hidden only when the pointer has not moved
        /// onto it. hoverPanelHidden is read before any tween is completed; if the panel was
        /// already at alpha 0, the hide sequence is snapped to its end instead of animating.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            SetDefaultColor();
            IsHovered = false;
            
            Ctx.Deps.EventManager.TriggerInteractableElementHovered(null);
            ClearStationInfoPanel();
            Ctx.Deps.ContextActionController.UnregisterContextAction(createInfoPanelContextAction);

            if (!mouseOverHoverPanel)
            {
                var hoverPanelHidden = hoverPanelGroup.alpha == 0F;
                
                if (showHoverPanelSequence.IsPlaying())
                {
                    showHoverPanelSequence.Complete();
                }

                hideHoverPanelSequence.Complete();
                hideHoverPanelSequence.Restart();

                if (hoverPanelHidden)
                {
                    hideHoverPanelSequence.Complete();    
                }
            }
        }

        public void OnPointerEnterHoverPanel()
        {
            mouseOverHoverPanel = true;
            
            // Disable context actions while mouse over the hover panel to not take the primary action from the board object itself
            Ctx.Deps.EventManager.TriggerInteractableElementHovered(null);
            Ctx.Deps.ContextActionController.UnregisterContextAction(createInfoPanelContextAction);
        }
        
        /// <summary>
        /// Hides the panel in the same way as OnPointerExit when the sign is no longer hovered
        /// either.
        /// </summary>
        public void OnPointerExitHoverPanel()
        {
            mouseOverHoverPanel = false;

            if (!IsHovered) // If the mouse left the board object and hover panel -> hide
            {
                var hoverPanelHidden = hoverPanelGroup.alpha == 0F;
                
                if (showHoverPanelSequence.IsPlaying())
                {
                    showHoverPanelSequence.Complete();
                }

                hideHoverPanelSequence.Complete();
                hideHoverPanelSequence.Restart();

                if (hoverPanelHidden)
                {
                    hideHoverPanelSequence.Complete();    
                }   
            }
            else // If the mouse only left the hover panel -> activate context action again
            {
                Ctx.Deps.EventManager.TriggerInteractableElementHovered(this);
                if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour)
                {
                    Ctx.Deps.ContextActionController.RegisterContextAction(createInfoPanelContextAction);
                }
            }
        }

        /// <summary>
        /// Stores the index and recolours this sign, then raises the event; every enabled sign,
        /// this one included, runs SetDefaultColor again in response.
        /// </summary>
        public void ChangeDefaultColor(int colorIndex)
        {
            Station.StationColorIndex = colorIndex;
            SetDefaultColor();
            Ctx.Deps.EventManager.TriggerStationColorChanged();
        }

        /// <summary>
        /// Always refreshes the background colour, text colour, material and font, but leaves the
        /// sprite colour alone while the flash runs. NonActiveColor is used only when the station
        /// is inactive, the sign is enabled and the mode is Buying; otherwise DefaultColor is used.
        /// </summary>
        private void SetDefaultColor()
        {
            bgDefaultColor = coloredStationSign ? Colors.GetStationColor(Station) : Ctx.Deps.Colors.StationSignColor;
            Text.color = signEnabled || highlighted ? colors.DefaultColor : TextNonActiveColor;
            SignSpriteRenderer.material = NormalMaterial;
            Text.font = GetTextFont();

            if (signUnlockSequence?.IsPlaying() ?? false)
            {
                return;
            }

            SignSpriteRenderer.color = Station.Active || !SignEnabled ||
                                       Ctx.Deps.GameController?.CurrentGameMode != GameController.GameMode.Buying
                ? DefaultColor
                : colors.NonActiveColor;
        }

        /// <summary>
        /// Ignored in Building and Buying modes. When there is no unmoved earlier panel, the hover
        /// panel is turned into a board info panel and remembered, with the field cleared so that
        /// pointer exit will not destroy it. Without a hover panel, a new info panel is shown and
        /// owned by the focus view when one is active. When an unmoved earlier panel exists, the
        /// click removes it, so repeated clicks toggle the panel.
        /// </summary>
        private void OnClick()
        {
            var gameMode = Ctx.Deps.GameController.CurrentGameMode;
            if (gameMode == GameController.GameMode.Building ||
                gameMode == GameController.GameMode.Buying)
            {
                return;
            }

            if (PlainSign)
            {
                Ctx.Deps.SelectionController.StationClicked(Station);
                return;
            }

            // A destroyed earlier panel is forgotten so that the next check treats it as absent.
            if (previousInfoPanel is { Destroyed: true })
            {
                previousInfoPanel = null;
            }

            if (previousInfoPanel is not { Moved: false })
            {
                if (stationInfoPanelPlaceable is not null)
                {
                    // Panels are created or removed only when StationClicked returns false.
                    if (!Ctx.Deps.SelectionController.StationClicked(Station))
                    {
                        if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel !=
                            ScoringModel.RushHour)
                        {
                            previousInfoPanel = stationInfoPanelPlaceable.Model as StationInfoPanelModel;
                            stationInfoPanelPlaceable.ConvertToInfoPanel(InfoPanelModel.PanelLocation.Board);
                            stationInfoPanelPlaceable = null;
                            // Set after the conversion so the next click is treated as a toggle on
                            // this panel.
                            previousInfoPanel.Moved = false;
                        }
                    }
                }
                else
                {
                    if (!Ctx.Deps.SelectionController.StationClicked(Station))
                    {
                        if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel !=
                            ScoringModel.RushHour)
                        {
                            var infoPanel = new StationInfoPanelModel(Station, InfoPanelModel.PanelLocation.Preferred,
                                InfoPanelModel.PanelOwnership.User, true, null, null, null, false)
                            {
                                Ownership = Ctx.Deps.FocusViewController.IsFocusViewActive()
                                    ? InfoPanelModel.PanelOwnership.FocusView
                                    : InfoPanelModel.PanelOwnership.User
                            };
                            Ctx.Deps.UI.InfoPanelsController.ShowInfoPanel(infoPanel);
                        }
                    }
                }
            }
            else
            {
                if (!Ctx.Deps.SelectionController.StationClicked(Station))
                {
                    previousInfoPanel.RemovePanel();
                    previousInfoPanel = null;
                }
            }

            // Raised for every click that reaches this point, whichever panel branch was taken.
            Ctx.Deps.EventManager.TriggerStationClicked(Station);
        }

        public AudioSource PlayAmbient()
        {
            AmbientAudio.Play();
            return AmbientAudio;
        }

        /// <summary>
        /// Primary and secondary actions both go to OnClick and return false.
        /// </summary>
        public bool OnPrimaryAction()
        {
            OnClick();
            return false;
        }

        public bool OnSecondaryAction()
        {
            OnClick();
            return false;
        }
        
        /// <summary>
        /// In Play mode a plain sign returns false. Otherwise the temporary panel is destroyed
        /// before the configuration focus view opens, and the method returns true.
        /// </summary>
        public bool OnConfigureAction()
        {
            switch (Ctx.Deps.CurrentMode)
            {
                case GameMode.Play when PlainSign:
                    return false;
                default:
                {
                    ClearStationInfoPanel();
                    Ctx.Deps.FocusViewController.ShowView(new StationsConfigurationFocusView(), Station);
                    return true;
                }
            }
        }
        
        public void ConfigureClicked()
        {
            OnConfigureAction();
        }

        public void PlayClickSound()
        {
            RuntimeManager.PlayOneShot(ClickAudio, transform.position);
        }

        public IModelObject ModelObject
        {
            get { return Station; }
        }

        public bool IsCleared { get; private set; }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        public VisualState State { get; set; }

        /// <summary>
        /// These animation calls forward to the BoardObjectAnimator fetched in Awake, so they need
        /// that component on the same object.
        /// </summary>
        public void PlayBuildingAnimation()
        {
            boardObjectAnimator.PlayBuildingAnimation();
        }

        public void PlayBulldozingAnimation()
        {
            boardObjectAnimator.PlayBulldozingAnimation();
        }

        public void PlayGrabbingAnimation()
        {
            boardObjectAnimator.PlayGrabbingAnimation();
        }
        
        public void PlayGhostFadeInOutAnimation()
        {
            boardObjectAnimator.PlayGhostFadeInOutAnimation();
        }

        public void ShowAsGhost(Vector2 currentGridPosition, bool buildingPossible)
        {
            boardObjectAnimator.ShowAsGhost(currentGridPosition, buildingPossible);
        }

        public void HideGhost(Vector2? currentGridPosition, bool hasToFadeInstantly = false)
        {
            boardObjectAnimator.HideGhost(currentGridPosition, hasToFadeInstantly);
        }

        public void ResetToPrefabState()
        {
            boardObjectAnimator.ResetToPrefabState();
        }
    }
}

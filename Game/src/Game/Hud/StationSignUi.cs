/*
 * Drives a station name plate whose width follows its text. SetStation, SetStationVisit,
 * SetContractedStationVisit or SetMultipleStationVisit chooses what the plate shows.
 * SetStationName picks the text in the order contracted visit, visit, station, and marks the size
 * as stale. SetSizeDelayed measures the rendered text at the end of the frame and optionally
 * clamps it to maxWidth. RefreshColor tints the background with the station color, hover swaps in
 * a hover material, and Highlight moves the sign onto its own material copies before running a
 * looping emissive pulse.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Railroad;
using Game.Controller;
using Game.Contract;
using Game.Schedule;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud
{
    public class StationSignUi : AbstractUiView, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Space] public TextMeshProUGUI DestinationText;

        public RectTransform NameBackground;
        /// <summary>
        /// Optional. When set, SetSizeDelayed copies the computed width and the current height into
        /// it, so a parent layout reserves the same space.
        /// </summary>
        [SerializeField] private LayoutElement backgroundLayoutElement;
        [Tooltip("Values > 0 will limit the width and ellipse that station name")]
        [SerializeField] private float maxWidth = -1;
        public Image NameBackgroundImage;
        /// <summary>
        /// Enabled only when the text exceeds maxWidth. Its preferred width is then maxWidth minus
        /// the 30-unit padding, which limits how wide the text can be.
        /// </summary>
        [SerializeField] private LayoutElement maxWidthLayoutElement;

        /// <summary>
        /// Carries the full name and is enabled only for texts longer than 10 characters.
        /// </summary>
        public Tooltip FullStationNameTooltip;
        
        [Header("Fonts")]
        public TMP_FontAsset TextNormalFont;
        public TMP_FontAsset TextContrastFont;
        [Header("Material")]
        [SerializeField] private Material normalMaterial;
        [SerializeField] private Material hoverMaterial;
        [ColorUsage(true, true)]
        [SerializeField] private Color emissiveHighlightColor;
        [Header("Audio")]
        [SerializeField] private StudioEventEmitter hoverAudio;
        [SerializeField] private EventReference clickAudio;
        [Header("Localisations")]
        [SerializeField] private CachedLocalizedString lsNoStation;
        public Color PreUnlockAnimationColor;
        
        /// <summary>
        /// Gates the hover and click handlers entirely; when false, pointer events change nothing.
        /// </summary>
        public bool Clickable;
        /// <summary>
        /// Built once by SetupHighlightAnimation and kept alive after rewinding. Its OnKill
        /// callback sets this field back to null so a new sequence can be built.
        /// </summary>
        private Sequence highlightAnimation;
        private Station station;
        /// <summary>
        /// After any of the public setters runs, at most one of stationVisit and
        /// contractedStationVisit is non-null.
        /// </summary>
        private StationVisit stationVisit;
        private ContractedStationVisit contractedStationVisit;
        /// <summary>
        /// Platform number the current text was built from. It is null for contracted and
        /// multi-station content, which OnUiUpdate never rebuilds.
        /// </summary>
        private int? shownPlatformNumber;
        private static readonly int emissiveColorId = Shader.PropertyToID("_Emissive_Color");
        /// <summary>
        /// Becomes true as soon as SetSizeDelayed starts. A text change, a MaxWidth change or
        /// hiding clears it, so OnShow knows to measure again.
        /// </summary>
        private bool sizeUpToDate;
        private Material normalMaterialInstance;
        private Material hoverMaterialInstance;
        /// <summary>
        /// Both defaults are read from the shared materials and used to put the emission back after
        /// the pulse or a hover swap.
        /// </summary>
        private Color defaultEmissiveColor;
        private Color defaultHoverEmissiveColor;
        private bool useMaterialInstance;
        private BoardViewJuice boardViewJuice;

        public float MaxWidth
        {
            get => maxWidth;
            set
            {
                // in case we're shown in the middle of resetting of UI, we need to recalculate the size
                maxWidth = value;
                sizeUpToDate = false;
            }
        }

        /// <summary>
        /// Enabling creates the material copies if they are missing. Disabling keeps them for reuse
        /// until OnDestroy. Either way, RefreshColor reassigns the normal material or its copy to
        /// the image.
        /// </summary>
        public bool UseMaterialInstance
        {
            get => useMaterialInstance;
            set
            {
                useMaterialInstance = value;
                if (useMaterialInstance)
                {
                    InitializeMaterials();
                }
                RefreshColor();
            }
        }

        /// <summary>
        /// boardViewJuice is looked up on the same GameObject and used by OnShow, so that component
        /// must be present.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            InitializeMaterials();
            Deps.EventManager.StationColorChanged += RefreshColor;
            Deps.EventManager.StationsLocalizationChanged += SetStationName;
            boardViewJuice = GetComponent<BoardViewJuice>();
        }

        /// <summary>
        /// Unsubscribing keeps the event manager from calling into a destroyed sign. The material
        /// copies were made with new Material, so this sign owns them and destroys them here.
        /// </summary>
        private void OnDestroy()
        {
            highlightAnimation?.Kill();
            Deps.EventManager.StationColorChanged -= RefreshColor;
            Deps.EventManager.StationsLocalizationChanged -= SetStationName;
            Destroy(normalMaterialInstance);
            normalMaterialInstance = null;
            Destroy(hoverMaterialInstance);
            hoverMaterialInstance = null;
        }

        private void InitializeMaterials()
        {
            // do not initialize materials when the material instances are not used (for performance reasons, 
            // prefer direct changing the color of shared materials)
            defaultEmissiveColor = normalMaterial.GetColor(emissiveColorId);
            defaultHoverEmissiveColor = hoverMaterial.GetColor(emissiveColorId);
            // Copies are created lazily and only once; later calls only re-read the default
            // colors.
            if (UseMaterialInstance)
            {
                if (normalMaterialInstance == null)
                {
                    normalMaterialInstance = new Material(normalMaterial)
                    {
                        name = "normalStationSignInstance"
                    };
                }

                if (hoverMaterialInstance == null)
                {
                    hoverMaterialInstance = new Material(hoverMaterial)
                    {
                        name = "hoverStationSignInstance"
                    };
                }
            }
        }

        /// <summary>
        /// Both accessors act on whatever material the image holds at that moment, whether shared
        /// or copy, normal or hover. So the running pulse follows material swaps.
        /// </summary>
        private Color GetEmissiveColor()
        {
            return NameBackgroundImage.material.GetColor(emissiveColorId);
        }

        private void SetEmissiveColor(Color color)
        {
            NameBackgroundImage.material.SetColor(emissiveColorId, color);
        }

        private void SetupHighlightAnimation()
        {
            if (highlightAnimation != null)
            {
                return;
            }

            // The tween starts from the default emission, because it reads its start value through
            // the getter.
            SetEmissiveColor(defaultEmissiveColor);

            highlightAnimation?.Complete();
            highlightAnimation?.Kill();
            // One loop lasts 0.8 s: 0.2 s ease-in to the highlight, 0.2 s ease-out back, then a
            // 0.4 s hold, repeated forever (-1). Turning auto-kill off keeps the sequence alive
            // after Rewind so Highlight can play it again.
            highlightAnimation = DOTween.Sequence()
                .Append(DOTween.To(GetEmissiveColor, SetEmissiveColor, emissiveHighlightColor, .2f)
                    .SetEase(Ease.InQuad))
                .Append(DOTween.To(GetEmissiveColor, SetEmissiveColor, defaultEmissiveColor, .2f)
                    .SetEase(Ease.OutQuad))
                .AppendInterval(.4f)
                .SetLoops(-1)
                .SetAutoKill(false)
                .OnKill(() => { highlightAnimation = null; });
        }

        /// <summary>
        /// A resize is scheduled only when one is pending and the object is active, because a
        /// coroutine cannot start on an inactive GameObject. The punch animation plays on every
        /// show.
        /// </summary>
        protected override void OnShow()
        {
            if (!sizeUpToDate && gameObject.activeSelf)
            {
                StartCoroutine(SetSizeDelayed());
            }

            boardViewJuice.PlayPunchAnimation();
        }

        protected override void OnHide()
        {
            // Forces a fresh measurement on the next show, since the text may change while the
            // sign is hidden.
            sizeUpToDate = false;
        }

        /// <summary>
        /// Polled on each UI update. For example, if the text was built for platform 2 and the
        /// visit now reports 3, the name is rebuilt and 3 is remembered.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (stationVisit != null && shownPlatformNumber != stationVisit.PlatformNumber)
            {
                // rewrite the station name
                SetStationName();
                shownPlatformNumber = stationVisit.PlatformNumber;
            }
        }


        /// <summary>
        /// SetStation clears stationVisit, so the visit must be assigned after it. SetStationName
        /// then replaces the plain station name with the visit's destination text.
        /// </summary>
        public void SetStationVisit(StationVisit stationVisit)
        {
            SetStation(stationVisit.Station);
            this.stationVisit = stationVisit;
            DestinationText.color = DestinationText.faceColor;
            SetStationName();
            shownPlatformNumber = stationVisit.PlatformNumber;
        }

        /// <summary>
        /// The platform number is left null, and OnUiUpdate only checks stationVisit, so a
        /// contracted visit's text is not rebuilt on UI updates.
        /// </summary>
        public void SetContractedStationVisit(ContractedStationVisit contractedStationVisit)
        {
            SetStation(contractedStationVisit.Station);
            this.contractedStationVisit = contractedStationVisit;
            DestinationText.color = DestinationText.faceColor;
            SetStationName();
            shownPlatformNumber = null;
        }

        /// <summary>
        /// Shows a reward string instead of a station. Clearing station makes RefreshColor use
        /// ContentDefaultColor and makes clicks do nothing.
        /// </summary>
        public void SetMultipleStationVisit(string rewardPerStation)
        {
            station = null;
            InitializeMaterials();
            sizeUpToDate = false;
            // The prefix and reward are passed through StringUtils.ReplaceHighlight, and the
            // result is what both the label and the tooltip show.
            DestinationText.text = StringUtils.ReplaceHighlight($"[~f555~] {rewardPerStation}");
            DestinationText.font = TextNormalFont;
            DestinationText.color = DestinationText.faceColor;
            FullStationNameTooltip.Text = DestinationText.text;
            // The length counted is that of the final string, including any markup it contains.
            // For example, an 11-character result enables the tooltip.
            FullStationNameTooltip.enabled = DestinationText.text.Length > 10;
            this.stationVisit = null;
            this.contractedStationVisit = null;
            RefreshColor();
            SetupHighlightAnimation();

            // If this is skipped, sizeUpToDate stays false, so OnShow performs the resize later.
            if (gameObject.activeSelf)
            {
                // Check if we're not in middle of resetting of UI, so the size gets updated later anyway
                if (transform.parent == null || transform.parent.gameObject.activeInHierarchy)
                {
                    StartCoroutine(SetSizeDelayed());
                }
            }

            shownPlatformNumber = null;
        }

        /// <summary>
        /// A null station is allowed: the plate shows the localized no-station text in the normal
        /// font and the default content color.
        /// </summary>
        public void SetStation(Station station)
        {
            this.station = station;
            InitializeMaterials();
            sizeUpToDate = false;
            DestinationText.text = station?.LocalizedName ?? lsNoStation.GetLocalizedString();
            SetStationName();
            // The contrast font is chosen only when Colors reports that the station's color needs
            // contrasting text.
            DestinationText.font = station==null
                ? TextNormalFont
                : Colors.GetStationColorRequireContrast(station) ? TextContrastFont : TextNormalFont;
            // The tooltip always gets the full localized name, even when the label is clamped by
            // maxWidth.
            FullStationNameTooltip.Text = station?.LocalizedName ?? lsNoStation.GetLocalizedString();
            FullStationNameTooltip.enabled = DestinationText.text.Length > 10;
            this.stationVisit = null;
            this.contractedStationVisit = null;
            RefreshColor();
            SetupHighlightAnimation();

            if (gameObject.activeSelf)
            {
                // Check if we're not in middle of resetting of UI, so the size gets updated later anyway
                if (transform.parent == null || transform.parent.gameObject.activeInHierarchy)
                {
                    StartCoroutine(SetSizeDelayed());
                }
            }
        }

        /// <summary>
        /// When contracted visit, visit and station are all null, the text is left unchanged. For
        /// example, a reward text set by SetMultipleStationVisit survives a localization change
        /// event.
        /// </summary>
        private void SetStationName()
        {
            if (contractedStationVisit != null)
            {
                DestinationText.text = contractedStationVisit.Station.LocalizedName;
            }
            else
            {
                if (stationVisit != null)
                {
                    DestinationText.text = stationVisit.DestinationText();
                }
                else
                {
                    if (station != null)
                    {
                        DestinationText.text = station?.LocalizedName ?? lsNoStation.GetLocalizedString(); 
                    }
                }
            }

            sizeUpToDate = false;
            // A hidden sign is not measured here; OnShow measures it because sizeUpToDate is now
            // false.
            if (IsShown())
            {
                StartCoroutine(SetSizeDelayed());
            }
        }

        public void Highlight()
        {
            // Switching to copies first means the pulse only changes this sign's materials and not
            // the shared ones.
            if (!UseMaterialInstance)
            {
                UseMaterialInstance = true;
            }

            // The pulse plays only when it is not already playing, so repeated calls do not
            // restart it.
            if (highlightAnimation != null && !highlightAnimation.IsPlaying())
            {
                highlightAnimation.Play();
            }
        }

        public void ClearHighlight()
        {
            if (highlightAnimation != null && highlightAnimation.IsPlaying())
            {
                // Rewind puts the sequence back at its start, which restores the start emission,
                // and leaves it stopped.
                highlightAnimation.Rewind();
            }

            if (UseMaterialInstance)
            {
                UseMaterialInstance = false;
            }
        }
        
        private void RefreshColor()
        {
            // Always picks the normal material, so calling this also ends the hover look. The tint
            // is the station color, or ContentDefaultColor when there is no station.
            NameBackgroundImage.material = UseMaterialInstance ? normalMaterialInstance : normalMaterial;
            NameBackgroundImage.color = station == null ? Deps.Colors.ContentDefaultColor : Colors.GetStationColor(station);
        }

        private IEnumerator SetSizeDelayed() 
        {
            sizeUpToDate = true; // do not set the size anymore again
            // Waiting until the end of the frame lets the text mesh lay out the new text, so
            // GetRenderedValues measures it rather than the old text.
            yield return new WaitForEndOfFrame();
            // Example: a rendered width of 120 with margins of left 10 and right 0 gives 120 + 30
            // + 10 + 0 = 160. With maxWidth 150 the width becomes 150 and the layout element gets
            // 120.
            var textWidth = DestinationText.GetRenderedValues().x + 30f + DestinationText.margin.x + DestinationText.margin.z;
            if (maxWidth > 0f && textWidth > maxWidth)
            {
                textWidth = maxWidth;
                maxWidthLayoutElement.preferredWidth = maxWidth - 30f;
                maxWidthLayoutElement.enabled = true;
            }
            else
            {
                maxWidthLayoutElement.enabled = false;
            }

            // Only the width changes; the background keeps its current height.
            NameBackground.sizeDelta = new Vector2(textWidth, NameBackground.sizeDelta.y);
            if (backgroundLayoutElement != null)
            {
                backgroundLayoutElement.preferredWidth = textWidth;
                backgroundLayoutElement.preferredHeight = NameBackground.sizeDelta.y;
            }
        }

        /// <summary>
        /// Only ever grows the plate. For example, at width 160 a call with 140 does nothing, while
        /// a call with 200 sets 200. A later SetSizeDelayed overwrites either result.
        /// </summary>
        public void SetWidthIfBigger(float width)
        {
            if (width > NameBackground.sizeDelta.x)
            {
                NameBackground.sizeDelta = new Vector2(width, NameBackground.sizeDelta.y);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!Clickable)
            {
                return;
            }
            hoverAudio.Play();
            // The normal material's emission is put back to its default before the swap, so it is
            // not left at a mid-pulse value. A running pulse then continues on the hover material.
            if (normalMaterialInstance == NameBackgroundImage.material || normalMaterial == NameBackgroundImage.material)
            {
                SetEmissiveColor(defaultEmissiveColor);
            }

            NameBackgroundImage.material = UseMaterialInstance ? hoverMaterialInstance : hoverMaterial;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!Clickable)
            {
                return;
            }
            // Mirrors the enter handler: the hover material's emission is reset before
            // RefreshColor swaps the normal material back in.
            if (hoverMaterialInstance == NameBackgroundImage.material || hoverMaterial == NameBackgroundImage.material)
            {
                SetEmissiveColor(defaultHoverEmissiveColor);
            }

            RefreshColor();
        }

        public void OnPointerClick(PointerEventData eventData) {
            // Multi-station plates have no station, so clicks on them are ignored.
            if (!Clickable || station == null) {
                return;
            }

            RuntimeManager.PlayOneShot(clickAudio);
            Deps.CameraController.FocusToStation(station);
        }
    }
}

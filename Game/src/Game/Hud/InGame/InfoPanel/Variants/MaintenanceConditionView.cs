/*
 * Builds a maintenance condition legend entirely in code inside the titlebar panel's content area,
 * and shows a hover readout for the hovered track or block. Init reads the colour and balance
 * profiles from the model, sets the title, hides the existing body, and then places a vertical
 * gradient bar, percent and status labels positioned by HeightAtCondition, two swatch rows and an
 * italic hint at fixed pixel offsets from the content top. The hover handler is attached in Init
 * and detached in OnHide and OnDestroy, with a flag guarding against double subscription. The
 * gradient texture and sprite are built once, cached, and destroyed in OnDestroy.
 */
namespace Game.Hud.InGame.InfoPanel.Variants {
    using Game.Configuration;
    using Game.Context;
    using Game.Hud.InGame;
    using Game.Maintenance;
    using Game.Railroad;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Utils;

    /// <summary>
    /// Legend/info panel for the maintenance condition view. Replaces the panel body
    /// with a static gradient bar, threshold labels and legend swatches, and shows a
    /// hover readout of the hovered node/block's condition, status and effect.
    /// Built entirely in code.
    /// </summary>
    public class MaintenanceConditionView : InfoPanelView {
        public override float DefaultWidth {
            get;
        } = 560f;

        public override float ExpandedWidth {
            get;
        } = 560f;

        /// <summary>
        /// Left inset for the swatches and the hint; it matches the left edge of the percent labels
        /// (96 - 8 - 64 = 24).
        /// </summary>
        private const float Padding = 24f;

        // Gradient bar: condition=1.0 at the top, condition=0.0 at the bottom.
        private const float BarTop = 26f;
        private const float BarWidth = 48f;
        private const float BarHeight = 200f;
        /// <summary>
        /// 26 + 200 = 226, the y offset of the bar's bottom (condition 0) below the content top.
        /// </summary>
        private const float BarBottom = BarTop + BarHeight;

        // Percent labels to the LEFT of the bar (right-aligned, at bar.left - gap).
        private const float PctLabelWidth = 64f;
        private const float PctLabelHeight = 28f;
        private const float PctLabelGap = 8f;
        private const float PctFontSize = 21f;

        // Status labels + ticks to the RIGHT of the bar.
        private const float BarLeft = 96f;
        private const float StatusLabelGap = 16f;
        private const float StatusLabelHeight = 30f;
        private const float StatusFontSize = 24f;
        private const float TickLength = 12f;

        // Fixed swatches below the bar.
        private const float BlockGap = 24f;
        private const float RowGap = 14f;
        private const float SwatchSize = 28f;
        private const float MalfunctionFontSize = 22f;
        private const float HintHeight = 26f;
        private const float HintFontSize = 19f;

        private const float MalfunctionBottom = BarBottom + BlockGap + SwatchSize; // 278
        private const float SpeedRestrictionBottom = MalfunctionBottom + RowGap + SwatchSize; // 320
        private const float HintBottom = SpeedRestrictionBottom + RowGap + HintHeight; // 360
        /// <summary>
        /// The fixed height reported to the layout; anything placed below the hint must raise this,
        /// or it falls outside the reported height.
        /// </summary>
        private const float ContentHeight = HintBottom + BlockGap; // 384

        /// <summary>
        /// Number of vertical texels sampled from the colour profile; bilinear filtering blends
        /// between them.
        /// </summary>
        private const int GradientResolution = 128;

        /// <summary>
        /// conditionModel is null when the model is another type; colors is then null, and
        /// BuildContent returns early, leaving the original body visible.
        /// </summary>
        private MaintenanceConditionModel conditionModel;
        private MaintenanceColorsProfile colors;
        private MaintenanceBalanceProfile balance;
        private TMP_FontAsset font;
        /// <summary>
        /// Prevents double subscription and double removal, and lets UnsubscribeHover be called
        /// freely from both OnHide and OnDestroy.
        /// </summary>
        private bool hoverSubscribed;
        private Texture2D gradientTexture;
        private Sprite gradientSprite;

        /// <summary>
        /// The title is set before the content is built, and the hover handler is attached last.
        /// </summary>
        public override void Init(InfoPanelModel model) {
            base.Init(model);

            conditionModel = model as MaintenanceConditionModel;
            colors = conditionModel?.Colors;
            balance = conditionModel?.Balance;

            var titlebar = GetComponent<InfoPanelWithTitlebarView>();
            titlebar?.SetTitle(Loc("maintenance_condition_title"));

            BuildContent(titlebar);
            SubscribeHover();
        }

        /// <summary>
        /// The readout is cleared here only if this view is the hover panel's current caller.
        /// </summary>
        protected override void OnHide() {
            base.OnHide();
            UnsubscribeHover();
            HideHoverReadout();
        }

        /// <summary>
        /// The runtime Texture2D and Sprite are not freed with the GameObject, so they are
        /// destroyed explicitly and the fields are cleared.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            UnsubscribeHover();
            if (gradientSprite != null) {
                Destroy(gradientSprite);
                gradientSprite = null;
            }
            if (gradientTexture != null) {
                Destroy(gradientTexture);
                gradientTexture = null;
            }
        }

        private void BuildContent(InfoPanelWithTitlebarView titlebar) {
            if (colors == null || titlebar == null) {
                return;
            }
            RectTransform panelContentArea = titlebar.PanelContentArea;
            if (panelContentArea == null) {
                return;
            }

            // Takes the font of the first TextMeshProUGUI in the children, including inactive
            // ones, or else the TMP default. It must be set before any label is added, because
            // AddLabelComponent reads it.
            font = GetComponentInChildren<TextMeshProUGUI>(true)?.font ?? TMP_Settings.defaultFontAsset;

            // Disable any existing body children of the panel.
            foreach (Transform child in panelContentArea) {
                // The prefab's body children are deactivated, not destroyed.
                child.gameObject.SetActive(false);
            }

            // Anchor the content stack to the panel top with a fixed height
            // covering the whole legend; the LayoutElement reports that height.
            RectTransform content = NewChild("Maintenance Legend Content", panelContentArea);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            // Top-stretched anchors with offsetMin.y = -384 give a full-width rect 384 high,
            // hanging from the top.
            content.offsetMin = new Vector2(0f, -ContentHeight);
            content.offsetMax = Vector2.zero;

            LayoutElement layoutElement = content.gameObject.AddComponent<LayoutElement>();
            layoutElement.preferredHeight = ContentHeight;
            layoutElement.minHeight = ContentHeight;
            layoutElement.flexibleWidth = 1f;

            BuildGradientBar(content);
            BuildPercentScale(content);
            BuildStatusLabels(content);
            BuildMalfunctionRow(content);
            BuildSpeedRestrictionRow(content);

            CreateLabel(
                parent: content,
                text: Loc("maintenance_condition_hint"),
                anchoredPos: new Vector2(Padding, -(SpeedRestrictionBottom + RowGap)),
                size: new Vector2(420f, HintHeight),
                fontSize: HintFontSize,
                style: FontStyles.Italic,
                alignment: TextAlignmentOptions.Left,
                color: new Color(0.6f, 0.6f, 0.6f, 1f),
                anchor: new Vector2(0f, 1f)
            );

            // Force layout rebuild so the parent stack picks up our preferred
            // height on the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(panelContentArea);
        }

        /// <summary>
        /// Top-left pivot at (96, -26) with size 48 x 200, so the bar spans y -26 to -226, the
        /// range HeightAtCondition maps onto.
        /// </summary>
        private RectTransform BuildGradientBar(RectTransform parent) {
            RectTransform bar = NewChild("Gradient Bar", parent);
            bar.anchorMin = new Vector2(0f, 1f);
            bar.anchorMax = new Vector2(0f, 1f);
            bar.pivot = new Vector2(0f, 1f);
            bar.sizeDelta = new Vector2(BarWidth, BarHeight);
            bar.anchoredPosition = new Vector2(BarLeft, -BarTop);

            Image image = bar.gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            image.type = Image.Type.Simple;
            image.sprite = BuildGradientSprite();
            return bar;
        }

        /// <summary>
        /// Returns the cached sprite after the first call, so only one texture is ever created per
        /// view.
        /// </summary>
        private Sprite BuildGradientSprite() {
            if (gradientSprite != null) {
                return gradientSprite;
            }

            Texture2D texture = new Texture2D(1, GradientResolution, TextureFormat.RGBA32, mipChain: false) {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };

            // Always fully opaque.
            for (int y = 0; y < GradientResolution; y++) {
                // t runs from 0 at row 0 to 1 at row 127. Unity's texture row 0 is the bottom, so
                // the bottom shows the condition-0 colour and the top the condition-1 colour,
                // matching HeightAtCondition.
                float t = (float)y / (GradientResolution - 1);
                Color c = colors.GetConditionColor(t);
                // Alpha is forced to 1 whatever GetConditionColor returns.
                c.a = 1f;
                texture.SetPixel(0, y, c);
            }
            texture.Apply();

            gradientTexture = texture;
            gradientSprite = Sprite.Create(
                texture,
                new Rect(0, 0, 1, GradientResolution),
                pivot: new Vector2(0.5f, 0.5f),
                pixelsPerUnit: 100f,
                extrude: 0u,
                meshType: SpriteMeshType.FullRect
            );
            return gradientSprite;
        }

        /// <summary>
        /// Fallback thresholds are used when the model supplies no balance profile.
        /// </summary>
        private float HealthyThreshold => balance != null ? balance.HealthyThreshold : 0.8f;
        private float DegradedThreshold => balance != null ? balance.DegradedThreshold : 0.4f;
        private float CriticalThreshold => balance != null ? balance.CriticalThreshold : 0.15f;

        /// <summary>
        /// Examples: 0.8 gives -(26 + 0.2 * 200) = -66, 0.4 gives -146, 0.15 gives -196, and 0
        /// gives -226. Values outside [0, 1] are clamped to the bar's ends.
        /// </summary>
        private static float HeightAtCondition(float condition) {
            // condition == 1.0 -> top of bar; condition == 0.0 -> bottom.
            float c = Mathf.Clamp01(condition);
            return -(BarTop + (1f - c) * BarHeight);
        }

        /// <summary>
        /// Labels are placed at 100%, the healthy and degraded thresholds, and 0%; the critical
        /// threshold gets a status label but no percent label.
        /// </summary>
        private void BuildPercentScale(RectTransform parent) {
            AddPercentLabel(parent, 1f, "100%");
            // The text is rounded from the threshold, for example 0.8 becomes "80%".
            AddPercentLabel(parent, HealthyThreshold, $"{Mathf.RoundToInt(HealthyThreshold * 100f)}%");
            AddPercentLabel(parent, DegradedThreshold, $"{Mathf.RoundToInt(DegradedThreshold * 100f)}%");
            AddPercentLabel(parent, 0f, "0%");
        }

        private void AddPercentLabel(RectTransform parent, float condition, string text) {
            float y = HeightAtCondition(condition);
            RectTransform rt = NewChild("Pct " + text, parent);
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            // A right-middle pivot puts the label's right edge at x = 88 and centres it on the
            // threshold line.
            rt.pivot = new Vector2(1f, 0.5f);
            rt.sizeDelta = new Vector2(PctLabelWidth, PctLabelHeight);
            rt.anchoredPosition = new Vector2(BarLeft - PctLabelGap, y);
            AddLabelComponent(rt, text, PctFontSize, FontStyles.Normal,
                TextAlignmentOptions.Right, new Color(0.85f, 0.85f, 0.85f, 1f));
        }

        private void BuildStatusLabels(RectTransform parent) {
            AddStatusLabel(parent, HealthyThreshold, Loc("maintenance_status_healthy"));
            AddStatusLabel(parent, DegradedThreshold, Loc("maintenance_status_worn"));
            AddStatusLabel(parent, CriticalThreshold, Loc("maintenance_status_critical"));
        }

        private void AddStatusLabel(RectTransform parent, float condition, string label) {
            float y = HeightAtCondition(condition);
            // 96 + 48 = 144: the tick runs from 144 to 156, and the label starts at 144 + 16 =
            // 160.
            float barRight = BarLeft + BarWidth;

            // Tick from the bar's right edge outward.
            RectTransform tick = NewChild("Tick " + label, parent);
            tick.anchorMin = new Vector2(0f, 1f);
            tick.anchorMax = new Vector2(0f, 1f);
            tick.pivot = new Vector2(0f, 0.5f);
            tick.sizeDelta = new Vector2(TickLength, 2f);
            tick.anchoredPosition = new Vector2(barRight, y);
            Image tickImage = tick.gameObject.AddComponent<Image>();
            tickImage.color = new Color(0.85f, 0.85f, 0.85f, 0.6f);
            tickImage.raycastTarget = false;

            RectTransform rt = NewChild("Status " + label, parent);
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 0.5f);
            rt.sizeDelta = new Vector2(180f, StatusLabelHeight);
            rt.anchoredPosition = new Vector2(barRight + StatusLabelGap, y);
            AddLabelComponent(rt, label, StatusFontSize, FontStyles.Normal,
                TextAlignmentOptions.Left, new Color(0.85f, 0.85f, 0.85f, 1f));
        }

        /// <summary>
        /// The row top is at -(226 + 24) = -250; the speed-restriction row follows at -(278 + 14) =
        /// -292.
        /// </summary>
        private void BuildMalfunctionRow(RectTransform parent) {
            BuildLegendRow(parent, -(BarBottom + BlockGap),
                "Malfunction", colors.Malfunctioned,
                Loc("maintenance_condition_malfunction_legend"));
        }

        private void BuildSpeedRestrictionRow(RectTransform parent) {
            BuildLegendRow(parent, -(MalfunctionBottom + RowGap),
                "Speed Restriction", colors.SpeedRestricted,
                Loc("maintenance_condition_speed_restriction_legend"));
        }

        /// <summary>
        /// The swatch hangs from rowTop at x = 24. The label is centred 14 below rowTop, the middle
        /// of the 28-high swatch, and starts at x = 64, 12 past the swatch's right edge at 52.
        /// </summary>
        private void BuildLegendRow(RectTransform parent, float rowTop, string name, Color swatchColor, string label) {
            RectTransform swatch = NewChild(name + " Swatch", parent);
            swatch.anchorMin = new Vector2(0f, 1f);
            swatch.anchorMax = new Vector2(0f, 1f);
            swatch.pivot = new Vector2(0f, 1f);
            swatch.sizeDelta = new Vector2(SwatchSize, SwatchSize);
            swatch.anchoredPosition = new Vector2(Padding, rowTop);

            Image swatchImage = swatch.gameObject.AddComponent<Image>();
            swatchImage.color = swatchColor;
            swatchImage.raycastTarget = false;

            RectTransform labelRect = NewChild(name + " Label", parent);
            labelRect.anchorMin = new Vector2(0f, 1f);
            labelRect.anchorMax = new Vector2(0f, 1f);
            labelRect.pivot = new Vector2(0f, 0.5f);
            labelRect.sizeDelta = new Vector2(380f, SwatchSize);
            labelRect.anchoredPosition = new Vector2(64f, rowTop - RowGap);
            AddLabelComponent(labelRect, label, MalfunctionFontSize, FontStyles.Normal,
                TextAlignmentOptions.Left, Color.white);
        }

        /// <summary>
        /// The pivot's x follows the anchor and its y is the top, so anchoredPos gives the label's
        /// top edge; the GameObject is named after the text.
        /// </summary>
        private void CreateLabel(RectTransform parent, string text, Vector2 anchoredPos, Vector2 size,
            float fontSize, FontStyles style, TextAlignmentOptions alignment, Color color, Vector2 anchor) {
            RectTransform rt = NewChild(text, parent);
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = new Vector2(anchor.x, 1f);
            rt.sizeDelta = size;
            rt.anchoredPosition = anchoredPos;
            AddLabelComponent(rt, text, fontSize, style, alignment, color);
        }

        /// <summary>
        /// Wrapping is off and overflow is allowed, so long translations extend past the rect
        /// instead of being cut; raycastTarget is off, so labels do not take pointer input.
        /// </summary>
        private void AddLabelComponent(RectTransform rt, string text, float fontSize, FontStyles style,
            TextAlignmentOptions alignment, Color color) {
            TextMeshProUGUI label = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) {
                label.font = font;
            }
            label.text = text;
            label.fontSize = fontSize;
            label.fontStyle = style;
            label.alignment = alignment;
            label.color = color;
            label.enableWordWrapping = false;
            label.overflowMode = TextOverflowModes.Overflow;
            label.raycastTarget = false;
        }

        /// <summary>
        /// Parenting with worldPositionStays false keeps the values local. New children default to
        /// a top-left anchor and pivot, which callers then override.
        /// </summary>
        private static RectTransform NewChild(string name, Transform parent) {
            RectTransform rt = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
            rt.SetParent(parent, false);
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            return rt;
        }

        /// <summary>
        /// If the event manager is missing, the flag stays false, so a later call can still
        /// subscribe.
        /// </summary>
        private void SubscribeHover() {
            if (hoverSubscribed) {
                return;
            }
            var eventManager = Ctx.Deps?.EventManager;
            if (eventManager == null) {
                return;
            }
            eventManager.InteractableElementHovered += OnElementHovered;
            hoverSubscribed = true;
        }

        /// <summary>
        /// The flag is cleared even when the event manager is gone, so the state always reads as
        /// unsubscribed afterwards.
        /// </summary>
        private void UnsubscribeHover() {
            if (!hoverSubscribed) {
                return;
            }
            var eventManager = Ctx.Deps?.EventManager;
            if (eventManager != null) {
                eventManager.InteractableElementHovered -= OnElementHovered;
            }
            hoverSubscribed = false;
        }

        /// <summary>
        /// Hovering anything without a condition hides this view's readout, but not messages from
        /// other callers.
        /// </summary>
        private void OnElementHovered(Game.Board.IInteractable interactable) {
            var hoverPanel = Ctx.Deps?.UI?.HoverPanel;
            if (hoverPanel == null) {
                return;
            }

            Node node = ConditionNode(interactable);
            if (node == null) {
                HideHoverReadout();
                return;
            }

            // For example, condition 0.734 rounds to 73, which is passed as the format argument.
            int pct = Mathf.RoundToInt(node.Condition * 100f);
            string status = StatusName(node.MaintenanceStatus);
            var readoutFormat = new CachedLocalizedString(
                Ctx.Deps.LocalizationController.UiTableReference,
                "maintenance_condition_hover_readout");
            string readout = readoutFormat.GetLocalizedString(pct);
            string effect = MaintenanceEffectText.GetEffectText(node);
            // The effect line is dropped when GetEffectText returns null or empty.
            string message = string.IsNullOrEmpty(effect)
                ? $"{readout}\n{status}"
                : $"{readout}\n{status}\n{effect}";
            hoverPanel.SetInputAction(null);
            // Passing this as the caller lets HideHoverReadout recognise and clear only its own
            // message.
            hoverPanel.ShowMessageImmediate(message, this);
        }

        /// <summary>
        /// A BoardNode is checked first; AutoBlock is returned as a Node. Either one counts only
        /// when HasCondition is true.
        /// </summary>
        private static Node ConditionNode(Game.Board.IInteractable interactable) {
            // A track's maintenance is its Node, a block's maintenance is its AutoBlock.
            if (interactable is BoardNode boardNode) {
                Node n = boardNode.Node;
                if (n != null && n.HasCondition) {
                    return n;
                }
            }
            if (interactable is Game.Board.AutoBlockTrack trackA) {
                Game.Railroad.AutoBlock ab = trackA.BoardAutoBlock?.AutoBlock;
                if (ab != null && ab.HasCondition) {
                    return ab;
                }
            }
            return null;
        }

        /// <summary>
        /// Statuses not listed here return an empty string, which leaves the readout's status line
        /// blank.
        /// </summary>
        private static string StatusName(MaintenanceStatus status) {
            switch (status) {
                case MaintenanceStatus.Healthy:
                    return Loc("maintenance_status_healthy");
                case MaintenanceStatus.Degraded:
                    return Loc("maintenance_status_worn");
                case MaintenanceStatus.Critical:
                    return Loc("maintenance_status_critical");
                case MaintenanceStatus.Malfunctioned:
                    return Loc("maintenance_status_malfunctioned");
                default:
                    return "";
            }
        }

        /// <summary>
        /// A fresh CachedLocalizedString is created for each lookup from the UI table.
        /// </summary>
        private static string Loc(string key) {
            var s = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, key);
            return s.GetLocalizedString();
        }

        private void HideHoverReadout() {
            var hoverPanel = Ctx.Deps?.UI?.HoverPanel;
            if (hoverPanel == null) {
                return;
            }
            // Only clear if it's the caller's message currently shown.
            if (hoverPanel.Caller == (object)this) {
                hoverPanel.HideMessage();
            }
        }
    }
}

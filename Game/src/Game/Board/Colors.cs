/*
 * Provides the game's colour palette from a single component: plain inspector colours, plus
 * properties whose getters ask PlayerSettings for a stored colour preference and pass an inspector
 * or ColorsProfile value as the fallback. Speed and transport-demand colours are copied into
 * cached fields. Each is refreshed when its own setter runs and when the EventManager raises
 * ColorPreferenceChanged. The station sign pool is loaded once in Awake, with stored overrides
 * applied over the inspector values. SetStationColorPool is the only shown method that writes the
 * pool again. Static helpers read the instance registered in Ctx.Deps.Colors to pick a station's
 * sign colour and whether it needs a contrast material.
 */
using Game.Configuration;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class Colors : MonoBehaviour, IColors
    {
        // Default colors
        [Header("Uncategorised")] public Color DefaultColor;
        public Color FreeTrackColor;
        public Color PossibleColor;
        public Color HighlightedColor;
        public Color OccupiedColor;
        public Color AllocatedColor;
        public Color AllocatedColorDark;
        public Color ShuntingColor;
        public Color SemaphoreSelectedColor;
        public Color NonActiveColor;
        public Color PossibleBuildColor;
        public Color Lod2Adjustment;
        public Color BackgroundColor;
        public Color HoverColorAdjustment;

        // Trains
        [Header("Trains")] public Color LocomotiveColor;
        public Color PassangerCarColor;
        public Color CargoCarColor;

        // Track speed
        [Header("Track speed")] [SerializeField] private Color DefaultSpeed0Color;
        [SerializeField] private Color DefaultSpeed1Color;
        [SerializeField] private Color DefaultSpeed2Color;
        [SerializeField] private Color DefaultSpeed3Color;

        /// <summary>
        /// Speed colour properties go through SetSpeedColorPreference rather than straight to
        /// PlayerSettings, so the SpeedColors snapshot is rebuilt after every write. The preference
        /// key is the property name, so renaming a property orphans values already stored under the
        /// old key.
        /// </summary>
        public Color Speed0Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed0Color, nameof(Speed0Color));
            set => SetSpeedColorPreference(nameof(Speed0Color), value);
        }

        public Color Speed1Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed1Color, nameof(Speed1Color));
            set => SetSpeedColorPreference(nameof(Speed1Color), value);
        }

        public Color Speed2Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed2Color, nameof(Speed2Color));
            set => SetSpeedColorPreference(nameof(Speed2Color), value);
        }

        public Color Speed3Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed3Color, nameof(Speed3Color));
            set => SetSpeedColorPreference(nameof(Speed3Color), value);
        }

        /// <summary>
        /// Rebuilt as a new four-element array by CacheSpeedColors, with index 0 to 3 holding
        /// Speed0Color to Speed3Color. It is null until Awake runs, and a caller that keeps an
        /// older array reference keeps stale colours.
        /// </summary>
        public Color[] SpeedColors { get; private set; }

        // Diamonds
        [Header("Diamonds")] public Color DiamondsDefaultColor;

        public Color DiamondsHoverColor;

        // UI
        [Header("UI")] public Color UiSecondaryColor;
        public Color UiHighlightColor;
        public Color UiDisabledColor;
        public Color UiTableColor;

        public Color UiTableAlternateColor;
        public Color UiTableHighlightColor;

        [Space] public Color UiRed;
        public Color UiOrange;
        public Color UiGreen;
        public Color UiLight;

        // Timeline
        [Header("Timeline")] [SerializeField] private Color DefaultTimelineBlinkingColor;

        [SerializeField]
        private Color DefaultTimelineStoppingColor;

        [SerializeField]
        private Color DefaultTimelinePassingColor;

        [SerializeField]
        private Color DefaultTimelineCurrentColor;

        [SerializeField] private Color DefaultTimelinePastColor;

        /// <summary>
        /// Timeline colours are read live on every get, so their setters need no cache refresh.
        /// </summary>
        public Color TimelineBlinkingColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelineBlinkingColor, nameof(TimelineBlinkingColor));
            set => PlayerSettings.SetColorPreference(nameof(TimelineBlinkingColor), value);
        }

        public Color TimelineStoppingColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelineStoppingColor, nameof(TimelineStoppingColor));
            set => PlayerSettings.SetColorPreference(nameof(TimelineStoppingColor), value);
        }

        public Color TimelinePassingColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelinePassingColor, nameof(TimelinePassingColor));
            set => PlayerSettings.SetColorPreference(nameof(TimelinePassingColor), value);
        }

        public Color TimelineCurrentColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelineCurrentColor, nameof(TimelineCurrentColor));
            set => PlayerSettings.SetColorPreference(nameof(TimelineCurrentColor), value);
        }

        public Color TimelinePastColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelinePastColor, nameof(TimelinePastColor));
            set => PlayerSettings.SetColorPreference(nameof(TimelinePastColor), value);
        }




        /// <summary>
        /// Every preference-backed getter funnels through here, passing the storage key and the
        /// fallback colour to PlayerSettings.GetColorPreference. Nothing is cached at this level,
        /// so each property read is a fresh preference lookup.
        /// </summary>
        private Color GetOverrideOrDefaultColor(Color defaultColor, string colorName) { return PlayerSettings.GetColorPreference(colorName, defaultColor); }

        // Stations
        [Header("Stations")] [SerializeField] private Color DefaultStationSignColor;

        /// <summary>
        /// Holds the inspector values of StationColorPool as copied in Awake, before overrides
        /// replace the live array. It supplies the fallback for each pool slot's preference lookup.
        /// </summary>
        private Color[] defaultStationColorPool;

        public Color[] StationColorPool;

        /// <summary>
        /// Read by GetStationColorRequireContrast. A station's colour index is taken modulo this
        /// array's own length, and entry 2 is the fallback. It therefore needs at least three
        /// entries, and its length may differ from StationColorPool.
        /// </summary>
        public bool[] StationColorRequireContrastMaterial;

        public Color StationSignColor
        {
            // The stored key is "StationSignColor2", built from the property name plus a suffix. A
            // preference saved under "StationSignColor" alone is never read here.
            get => GetOverrideOrDefaultColor(DefaultStationSignColor, nameof(StationSignColor) + "2");
            set => PlayerSettings.SetColorPreference(nameof(StationSignColor) + "2", value);
        }



        [SerializeField] private ColorsProfile defaultColorsProfile;


        public Color ContentDefaultColor
        {
            // The Content, Surface, Panel, Table and other profile-backed colours take their
            // fallback from the serialized defaultColorsProfile. That profile must be assigned, or
            // every one of these getters fails on a null reference.
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentDefault, nameof(ContentDefaultColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentDefaultColor), value);
        }

        public Color ContentDefaultContrastColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentDefaultContrast,
                nameof(ContentDefaultContrastColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentDefaultContrastColor), value);
        }

        public Color ContentHighlightColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentHighlight, nameof(ContentHighlightColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentHighlightColor), value);
        }

        public Color ContentToggleHighlightColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentToggleHighlight,
                nameof(ContentToggleHighlightColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentToggleHighlightColor), value);
        }

        public Color ContentPressedColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentPressed, nameof(ContentPressedColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentPressedColor), value);
        }

        public Color ContentPressedHighlightColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentPressedHighlight,
                nameof(ContentPressedHighlightColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentPressedHighlightColor), value);
        }

        public Color ContentDisabledColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentDisabled, nameof(ContentDisabledColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentDisabledColor), value);
        }



        public Color ContentCriticalColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentCritical, nameof(ContentCriticalColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentCriticalColor), value);
        }

        public Color ContentErrorColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentError, nameof(ContentErrorColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentErrorColor), value);
        }

        public Color ContentPositiveColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentPositive, nameof(ContentPositiveColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentPositiveColor), value);
        }


        // Surfaces
        public Color SurfaceMetalColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.SurfaceMetal, nameof(SurfaceMetalColor));
            set => PlayerSettings.SetColorPreference(nameof(SurfaceMetalColor), value);
        }

        public Color SurfaceMetalLightColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.SurfaceMetalLight, nameof(SurfaceMetalLightColor));
            set => PlayerSettings.SetColorPreference(nameof(SurfaceMetalLightColor), value);
        }

        public Color SurfaceContentColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.SurfaceContent, nameof(SurfaceContentColor));
            set => PlayerSettings.SetColorPreference(nameof(SurfaceContentColor), value);
        }

        public Color SurfaceHighlightColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.SurfaceHighlight, nameof(SurfaceHighlightColor));
            set => PlayerSettings.SetColorPreference(nameof(SurfaceHighlightColor), value);
        }

        // Panels

        public Color ContentPanelColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentPanel, nameof(ContentPanelColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentPanelColor), value);
        }

        public Color ContentPanelSolidColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentPanelSolid,
                nameof(ContentPanelSolidColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentPanelSolidColor), value);
        }

        public Color ContentPanelBorderColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.ContentPanelBorder,
                nameof(ContentPanelBorderColor));
            set => PlayerSettings.SetColorPreference(nameof(ContentPanelBorderColor), value);
        }

        public Color ContentPanelShadow
        {
            get =>
                GetOverrideOrDefaultColor(defaultColorsProfile.ContentPanelShadow, nameof(ContentPanelShadow));
            set => PlayerSettings.SetColorPreference(nameof(ContentPanelShadow), value);
        }

        public Color SectionPanelColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.SectionPanel, nameof(SectionPanelColor));
            set => PlayerSettings.SetColorPreference(nameof(SectionPanelColor), value);
        }

        // Tables
        public Color TableItemOddColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.TableItemOdd, nameof(TableItemOddColor));
            set => PlayerSettings.SetColorPreference(nameof(TableItemOddColor), value);
        }

        public Color TableItemEvenColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.TableItemEven, nameof(TableItemEvenColor));
            set => PlayerSettings.SetColorPreference(nameof(TableItemEvenColor), value);
        }

        // Others
        public Color CompletedColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.Completed, nameof(CompletedColor));
            set => PlayerSettings.SetColorPreference(nameof(CompletedColor), value);
        }


        public Color PassengerNeutralColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.PassengerNeutral, nameof(PassengerNeutralColor));
            set => PlayerSettings.SetColorPreference(nameof(PassengerNeutralColor), value);
        }

        // Upgrades
        public Color Upgrade1Color
        {
            // Upgrade keys are literal strings such as "Upgrade1", not nameof, so renaming these
            // properties leaves the stored keys unchanged.
            get => GetOverrideOrDefaultColor(defaultColorsProfile.Upgrade1, "Upgrade1");
            set => PlayerSettings.SetColorPreference("Upgrade1", value);
        }

        public Color Upgrade2Color
        {
            get =>
                GetOverrideOrDefaultColor(defaultColorsProfile.Upgrade2, "Upgrade2");
            set => PlayerSettings.SetColorPreference("Upgrade2", value);
        }

        public Color Upgrade3Color
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.Upgrade3, "Upgrade3");
            set => PlayerSettings.SetColorPreference("Upgrade3", value);
        }

        public Color Upgrade1AlternativeColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.Upgrade1Alternative,
                "Upgrade1Alternative");
            set => PlayerSettings.SetColorPreference("Upgrade1Alternative", value);
        }

        public Color Upgrade2AlternativeColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.Upgrade2Alternative,
                "Upgrade2Alternative");
            set => PlayerSettings.SetColorPreference("Upgrade2Alternative", value);
        }

        public Color Upgrade3AlternativeColor
        {
            get => GetOverrideOrDefaultColor(defaultColorsProfile.Upgrade3Alternative,
                "Upgrade3Alternative");
            set => PlayerSettings.SetColorPreference("Upgrade3Alternative", value);
        }

        /// <summary>
        /// Cached copies of the transport-demand colours, filled by CacheTransportDemandsColors.
        /// They hold the default Color value until Awake runs.
        /// </summary>
        private Color transportDemandNonDisclosedColor;
        private Color transportDemandUnsatisfiedColor;
        private Color transportDemandFulfillingColor;
        private Color transportDemandFulfilledColor;
        private Color transportDemandBackgroundNonDisclosedColor;
        private Color transportDemandBackgroundUnsatisfiedColor;
        private Color transportDemandBackgroundFulfillingColor;
        private Color transportDemandBackgroundFulfilledColor;

        public Color TransportDemandNonDisclosedColor
        {
            // Unlike most properties here, this getter returns the cached field instead of
            // querying PlayerSettings. A preference written by another path shows up only after
            // CacheTransportDemandsColors runs again, for example through ColorPreferenceChanged.
            get => transportDemandNonDisclosedColor;
            set => SetTransportDemandColorPreference("TransportDemandNonDisclosed", value);
        }

        public Color TransportDemandUnsatisfiedColor
        {
            get => transportDemandUnsatisfiedColor;
            set => SetTransportDemandColorPreference("TransportDemandUnsatisfied", value);
        }

        public Color TransportDemandFulfillingColor
        {
            get => transportDemandFulfillingColor;
            set => SetTransportDemandColorPreference("TransportDemandFulfilling", value);
        }

        public Color TransportDemandFulfilledColor
        {
            get => transportDemandFulfilledColor;
            set => SetTransportDemandColorPreference("TransportDemandFulfilled", value);
        }

        public Color TransportDemandBackgroundNonDisclosedColor
        {
            get => transportDemandBackgroundNonDisclosedColor;
            set => SetTransportDemandColorPreference("TransportDemandBackgroundNonDisclosed", value);
        }

        public Color TransportDemandBackgroundUnsatisfiedColor
        {
            get => transportDemandBackgroundUnsatisfiedColor;
            set => SetTransportDemandColorPreference("TransportDemandBackgroundUnsatisfied", value);
        }

        public Color TransportDemandBackgroundFulfillingColor
        {
            get => transportDemandBackgroundFulfillingColor;
            set => SetTransportDemandColorPreference("TransportDemandBackgroundFulfilling", value);
        }

        public Color TransportDemandBackgroundFulfilledColor
        {
            get => transportDemandBackgroundFulfilledColor;
            set => SetTransportDemandColorPreference("TransportDemandBackgroundFulfilled", value);
        }


        /// <summary>
        /// Both caches are filled first, so the speed and transport-demand properties are valid as
        /// soon as Awake finishes. The component then subscribes to ColorPreferenceChanged, and
        /// OnDestroy removes that handler.
        /// </summary>
        private void Awake()
        {
            CacheSpeedColors();
            CacheTransportDemandsColors();

            Ctx.Deps.EventManager.ColorPreferenceChanged += OnColorPreferencesChanged;

            // Keep the defaults, then apply any stored overrides to the station color pool
            defaultStationColorPool = new Color[StationColorPool.Length];
            // The copy must finish before the overwrite loop below.
            // GetOverrideOrDefaultColorFromStationPool reads its fallback from
            // defaultStationColorPool, and filling it afterwards would leave that array empty or
            // stale.
            for (var i = 0; i < StationColorPool.Length; i++) defaultStationColorPool[i] = StationColorPool[i];
            for (var i = 0; i < StationColorPool.Length; i++)
                StationColorPool[i] = GetOverrideOrDefaultColorFromStationPool(i);
        }


        private void OnDestroy() { Ctx.Deps.EventManager.ColorPreferenceChanged -= OnColorPreferencesChanged; }

        /// <summary>
        /// Refreshes only the speed and transport-demand caches. StationColorPool is not reloaded
        /// here, so pool changes have to go through SetStationColorPool.
        /// </summary>
        private void OnColorPreferencesChanged()
        {
            CacheSpeedColors();
            CacheTransportDemandsColors();
        }

        /// <summary>
        /// The write happens before the recache, so CacheSpeedColors reads the new value back
        /// through the property getters.
        /// </summary>
        private void SetSpeedColorPreference(string key, Color value)
        {
            PlayerSettings.SetColorPreference(key, value);
            CacheSpeedColors();
        }

        private void SetTransportDemandColorPreference(string key, Color value)
        {
            PlayerSettings.SetColorPreference(key, value);
            CacheTransportDemandsColors();
        }

        /// <summary>
        /// Re-reads all eight transport-demand colours, the foreground and background variants of
        /// four states, each with its profile fallback. The string keys must match those used by
        /// the property setters, or a stored colour is written under one key and read under
        /// another.
        /// </summary>
        public void CacheTransportDemandsColors()
        {
            transportDemandUnsatisfiedColor = GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandUnsatisfied,
                "TransportDemandUnsatisfied");
            transportDemandNonDisclosedColor =
                GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandNonDisclosed,
                    "TransportDemandNonDisclosed");
            transportDemandFulfillingColor = GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandFulfilling,
                "TransportDemandFulfilling");
            transportDemandFulfilledColor = GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandFulfilled,
                "TransportDemandFulfilled");

            transportDemandBackgroundNonDisclosedColor =
                GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandBackgroundNonDisclosed,
                    "TransportDemandBackgroundNonDisclosed");
            transportDemandBackgroundUnsatisfiedColor =
                GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandBackgroundUnsatisfied,
                    "TransportDemandBackgroundUnsatisfied");
            transportDemandBackgroundFulfillingColor =
                GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandBackgroundFulfilling,
                    "TransportDemandBackgroundFulfilling");
            transportDemandBackgroundFulfilledColor =
                GetOverrideOrDefaultColor(defaultColorsProfile.TransportDemandBackgroundFulfilled,
                    "TransportDemandBackgroundFulfilled");
        }


        /// <summary>
        /// Builds the key by appending the index, so index 3 looks up "StationSignPoolColor3" and
        /// falls back to defaultStationColorPool[3]. The index must lie within the default pool,
        /// and the pool is only filled once Awake has run.
        /// </summary>
        public Color GetOverrideOrDefaultColorFromStationPool(int colorIndex)
        {
            return PlayerSettings.GetColorPreference("StationSignPoolColor" + colorIndex,
                defaultStationColorPool[colorIndex]);
        }

        /// <summary>
        /// The loop length comes from the pool of the registered Ctx.Deps.Colors instance, not from
        /// colors.Length, so colors must have at least that many entries. Each slot updates the
        /// live array and its stored preference, and listeners are notified once after all slots
        /// are written.
        /// </summary>
        public void SetStationColorPool(Color[] colors)
        {
            for (var i = 0; i < Ctx.Deps.Colors.StationColorPool.Length; ++i)
            {
                Ctx.Deps.Colors.StationColorPool[i] = colors[i];
                PlayerSettings.SetColorPreference("StationSignPoolColor" + i, colors[i]);
            }

            Ctx.Deps.EventManager.TriggerStationColorChanged();
        }

        /// <summary>
        /// A null station, or colored signs switched off in the InterfaceController, returns the
        /// single StationSignColor. Otherwise the station's colour index wraps around the pool, so
        /// index 7 with a five-colour pool gives slot 2. The pool must be non-empty and the index
        /// non-negative, since C# % keeps the sign of the left operand.
        /// </summary>
        public static Color GetStationColor(Station station)
        {
            if (station == null || !Ctx.Deps.InterfaceController.ColoredStationSigns)
                return Ctx.Deps.Colors.StationSignColor;

            var colorIndex = station.StationColorIndex % Ctx.Deps.Colors.StationColorPool.Length;
            return Ctx.Deps.Colors.StationColorPool[colorIndex];
        }

        private void CacheSpeedColors()
        {
            // Reading through the properties means each entry is the stored override, or the
            // serialized DefaultSpeedNColor if none is stored.
            SpeedColors = new[]
            {
                Speed0Color,
                Speed1Color,
                Speed2Color,
                Speed3Color
            };
        }

        /// <summary>
        /// The checks run in a fixed order. A null station returns entry 2 of
        /// StationColorRequireContrastMaterial. A shine effect then returns false, and an inactive
        /// station while the game is in Buying mode returns true. Otherwise colored signs off gives
        /// entry 2 again, and on selects the station's colour index modulo the contrast array
        /// length, so index 5 with four entries picks entry 1.
        /// </summary>
        public static bool GetStationColorRequireContrast(Station station, bool haveShineEffect = false)
        {
            if (station == null)
                return Ctx.Deps.Colors.StationColorRequireContrastMaterial[2];
            if (haveShineEffect)
                return false;
            if (!station.Active && Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying)
                return true;
            return Ctx.Deps.Colors.StationColorRequireContrastMaterial[
                !Ctx.Deps.InterfaceController.ColoredStationSigns
                    ? 2
                    : station.StationColorIndex % Ctx.Deps.Colors.StationColorRequireContrastMaterial.Length];
        }
    }
}

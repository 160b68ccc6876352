/*
 * Drives the main-menu options page, which keeps every settings widget in step with the stored
 * PlayerSettings values. Each category (video, audio, controls, accessibility, gameplay, data
 * privacy) has a Load method and an Update method. Load copies stored values into the widgets
 * without raising change events. Update is wired to widget change events: it writes the widget
 * values back, applies them to the screen, the FMOD buses, the color registry or the locale, and
 * then raises the settings-changed event. The shared initialized flag makes every Update method
 * return early while widgets are being filled. Start waits for localization, fills the language
 * list and builds the key-rebinding rows, while each Reset method asks for confirmation and then
 * clears, reloads and re-applies one category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Game.Hud.Modals;
using Game.Hud.Options;
using Unity.Services.Analytics;
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;

namespace Game.Hud.MainMenu.Pages {
/// <summary>
/// ExecuteInEditMode makes Unity run the lifecycle callbacks below, such as Start and OnEnable, in
/// the editor as well as in play mode.
/// </summary>
[ExecuteInEditMode]
public class OptionsPage : MenuPage {
    /// <summary>
    /// Locale codes, compared against Locale.Identifier.Code, whose names appear plainly in the
    /// language dropdown; choosing any other locale opens a warning dialog that names its fallback
    /// locale before the switch happens.
    /// </summary>
    public static readonly HashSet<string> FinishedLocales = new HashSet<string> {
        "en", "cs", "es", "zh-Hans", "fr", "hu", "nl", "de", "ko", "ja-JP", "pl", "ru"
    };

    /// <summary>
    /// Codes listed here are filtered out of availableLocales in Start, so they never get a
    /// dropdown entry and cannot be chosen on this page.
    /// </summary>
    public static readonly HashSet<string> HiddenLocales = new HashSet<string> {
        "zh-HK"
    };

    /// <summary>
    /// This is the content of the Options panel. This allow us to return it when we received a navigation input on the
    /// header and expand automatically in Y if it's not the active tab.
    /// </summary>
    [SerializeField]
    private RectTransform content;

    /// <summary>
    /// The six per-tab panels; SetActiveTabHeight copies the height of the panel matching the
    /// active sub-tab index (0 video, 1 audio, 2 controls, 3 accessibility, 4 gameplay, 5 data
    /// privacy) onto content.
    /// </summary>
    [SerializeField]
    private RectTransform videoContent;

    [SerializeField]
    private RectTransform audioContent;

    [SerializeField]
    private RectTransform controlsContent;

    [SerializeField]
    private RectTransform accessibilityContent;

    [SerializeField]
    private RectTransform gameplayContent;

    [SerializeField]
    private RectTransform dataPrivacyContent;

    /// <summary>
    /// Scrolled by OnLastSelectedUpdated so the selected widget stays in view; OnEnable enables its
    /// vertical scrollbar.
    /// </summary>
    [SerializeField]
    private ScrollRect scrollRect;

    [Header("Video")]
    [SerializeField]
    private TMP_Dropdown windowModeDropdown;

    [SerializeField]
    private TMP_Dropdown resolutionsDropdown;

    [SerializeField]
    private TMP_Dropdown fpsLimitDropdown;

    /// <summary>
    /// UpdateVideoSettings enables this tooltip exactly when V-Sync is on, which is also when the
    /// frame-limit dropdown is made non-interactable.
    /// </summary>
    [SerializeField]
    private Tooltip fpsLimitDisabledTooltip;

    [SerializeField]
    private CustomCheckbox vSync;

    /// <summary>
    /// Its value is compared with previousUIScale: a difference means an unconfirmed scale change,
    /// which UpdateVideoSettings applies and FinishUIScaleSliderChange asks the player to confirm.
    /// </summary>
    [SerializeField]
    private Slider uIScaleSlider;

    [SerializeField]
    private CustomCheckbox chromaticAberration;

    [SerializeField]
    private CustomCheckbox trainParticles;

    [SerializeField]
    private CustomCheckbox lights;

    [SerializeField]
    private CustomCheckbox vignette;

    [SerializeField]
    private CustomCheckbox mouseLight;

    [Header("Audio")]
    [SerializeField]
    private Slider masterVolumeSlider;

    [SerializeField]
    private Slider uiVolumeSlider;

    [SerializeField]
    private Slider alertsVolumeSlider;

    [SerializeField]
    private Slider musicVolumeSlider;

    [SerializeField]
    private Slider ambientVolumeSlider;

    [SerializeField]
    private Slider voiceVolumeSlider;

    [SerializeField]
    private CustomCheckbox muteOnBackground;

    [Header("Controls")]
    [SerializeField]
    private RebindActionUI rebindActionUIPrefab;

    [SerializeField]
    private TextMeshProUGUI optionsHeaderPrefab;

    /// <summary>
    /// Parent of the generated headers and rebinding rows; children tagged StaticUI survive each
    /// rebuild and are moved after the construction section.
    /// </summary>
    [SerializeField]
    private GameObject controlsInputActionsContent;

    /// <summary>
    /// Only one of the Xbox, PlayStation and generic gamepad headers is shown at a time, as chosen
    /// by OnCurrentControlSchemeChanged; the keyboard header is always shown.
    /// </summary>
    [SerializeField]
    private GameObject keybindsHeaderKeyboard;

    [SerializeField]
    private GameObject keybindsHeaderXbox;

    [SerializeField]
    private GameObject keybindsHeaderPlaystation;

    [SerializeField]
    private GameObject keybindsHeaderGamepad;

    /// <summary>
    /// The three action dropdowns hold the index of an entry in the matching option list further
    /// down.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown defaultSecondaryActionDropdown;

    [SerializeField]
    private TMP_Dropdown emptySpaceSecondaryActionDropdown;

    [SerializeField]
    private TMP_Dropdown preferredBulldozingActionDropdown;

    /// <summary>
    /// The dropdown index maps straight into this array, so index 3 stores and applies 60; the
    /// value 0 is labelled "Auto".
    /// </summary>
    private readonly int[] fpsLimits = {
        0, 30, 45, 60, 75, 100, 120, 144, 165, 240,
    };

    /// <summary>
    /// Position i in these lists matches option i of the authored dropdown in both directions: Load
    /// uses IndexOf and Update uses the indexer. Reordering an entry therefore changes which stored
    /// action each dropdown option means, and a stored value missing from the list makes IndexOf
    /// return -1.
    /// </summary>
    private readonly List<ActionReference> defaultSecondaryActionOptions = new List<ActionReference> {
        ActionReference.Nothing,
        ActionReference.Bulldoze,
        ActionReference.ActionWheel,
    };

    private readonly List<ActionReference> emptySpaceSecondaryActionOptions = new List<ActionReference> {
        ActionReference.Nothing,
        ActionReference.ActivateBulldozing,
        ActionReference.CloseConstruction,
    };

    private readonly List<ActionReference> preferredBulldozingActionOptions = new List<ActionReference> {
        ActionReference.Bulldoze,
        ActionReference.SectionBulldoze,
    };

    /// <summary>
    /// Actions whose exact name is listed here get no rebinding row in CreateControlGroup; matching
    /// is by InputAction.name, so renaming an action in the input asset makes it visible again.
    /// </summary>
    private readonly HashSet<string> hiddenControls = new HashSet<string> {
        "MiddleAction",
        "CurrentInteractionPosition",
        "SecondaryInteractionPosition",
        "SecondaryTouchContact",
        "AlignToGridModifier",
        "CameraMove",
        "CameraZoom",
        "OpenSteamPage",
        "ToggleCompletion",
        "TestOnlyBoundOnKeyboard",
        "TestOnlyBoundOnXbox",
        "TestOnlyBoundOnPlaystation",
        "TestOnlyBoundOnGamepad",
        "TestBoundOnAll",
        "GamepadCursor",
        "GeneralBottomBarInterfaceConfiguration",
        "GeneralBottomBarContractManager",
        "BuildButtonShortcuts",
        "BuildButtonShortcut0",
        "BuildButtonShortcut1",
        "BuildButtonShortcut2",
        "BuildButtonShortcut3",
        "BuildButtonShortcut4",
        "BuildButtonShortcut5",
        "BuildButtonShortcut6",
        "BuildButtonShortcut7",
        "BuildButtonShortcut8",
        "BuildButtonShortcut9",
    };

    [Header("Accessibility")]
    [SerializeField]
    private CustomCheckbox subtitles;

    [SerializeField]
    private TMP_Dropdown languagesDropdown;

    [SerializeField]
    private CustomCheckbox localizedStations;

    [Space]
    [SerializeField]
    private CustomCheckbox cursorHints;

    [Space]
    [SerializeField]
    private ColorPickerPreview colorTimelineBlinking;

    [SerializeField]
    private ColorPickerPreview colorTimelineStopping;

    [SerializeField]
    private ColorPickerPreview colorTimelinePassing;

    [SerializeField]
    private ColorPickerPreview colorTimelinePast;

    [SerializeField]
    private ColorPickerPreview colorStationSignsDefault;

    /// <summary>
    /// Station-sign pickers and their labels are parallel arrays indexed by station pool position.
    /// LoadAccessibilitySettings reads indices up to Deps.Colors.StationColorPool.Length, so both
    /// arrays must have at least that many elements.
    /// </summary>
    [SerializeField]
    private ColorPickerPreview[] colorsStationSigns;

    [SerializeField]
    private TextMeshProUGUI[] colorsStationSignsLabels;

    [Space]
    [SerializeField]
    private ColorPickerPreview colorTrackSpeed0;

    [SerializeField]
    private ColorPickerPreview colorTrackSpeed1;

    [SerializeField]
    private ColorPickerPreview colorTrackSpeed2;

    [SerializeField]
    private ColorPickerPreview colorTrackSpeed3;

    [Space]
    [SerializeField]
    private ColorPickerPreview colorTransportDemandFulfilled;

    [SerializeField]
    private ColorPickerPreview colorTransportDemandFulfilledAlternate;

    [SerializeField]
    private ColorPickerPreview colorTransportDemandUnfulfilled;

    [SerializeField]
    private ColorPickerPreview colorTransportDemandUnfulfilledAlternate;

    [SerializeField]
    private ColorPickerPreview colorTransportDemandFulfilling;

    [SerializeField]
    private ColorPickerPreview colorTransportDemandFulfillingAlternate;

    [Space]
    [SerializeField]
    private TextMeshProUGUI trackSpeedOriginalText;

    [SerializeField]
    private TextMeshProUGUI trackSpeedBasicText;

    [SerializeField]
    private TextMeshProUGUI trackSpeedAdvancedText;

    [SerializeField]
    private TextMeshProUGUI trackSpeedCorridorText;

    [Header("Gameplay")]
    [SerializeField]
    private CustomCheckbox leaderboardSubmissions;

    [SerializeField]
    private Slider connectorSearchLimit;

    [SerializeField]
    private CustomCheckbox showTrackSpeeds;

    [SerializeField]
    private TMP_Dropdown platformOrdering;

    /// <summary>
    /// Same index mapping as the control option lists: dropdown option 0 is Board and option 1 is
    /// Numeric.
    /// </summary>
    private readonly List<PlatformOrdering> platformOrderingOptions = new List<PlatformOrdering> {
        PlatformOrdering.Board,
        PlatformOrdering.Numeric,
    };

    [SerializeField]
    private Slider lodZoomTreshold;

    [SerializeField]
    private CustomCheckbox trainRewardVisibility;

    [SerializeField]
    private CustomCheckbox controllerVibration;

    /// <summary>
    /// Free-text multipliers, parsed and clamped in UpdateGameplaySettings and then rewritten from
    /// the stored value.
    /// </summary>
    [SerializeField]
    private TMP_InputField secondTimeSpeedMultiplier;

    [SerializeField]
    private TMP_InputField thirdTimeSpeedMultiplier;

    [SerializeField]
    private TMP_InputField fourthTimeSpeedMultiplier;

    [Header("Data Privacy")]
    [SerializeField]
    private CustomCheckbox unityAnalyticsEnabled;

    [Header("Localisations")]
    [SerializeField]
    private CachedLocalizedString lsResetGameplayTitle;

    [SerializeField]
    private CachedLocalizedString lsResetGameplayText;

    [SerializeField]
    private CachedLocalizedString lsResetVideoTitle;

    [SerializeField]
    private CachedLocalizedString lsResetVideoText;

    [SerializeField]
    private CachedLocalizedString lsResetAudioTitle;

    [SerializeField]
    private CachedLocalizedString lsResetAudioText;

    [SerializeField]
    private CachedLocalizedString lsResetControlsTitle;

    [SerializeField]
    private CachedLocalizedString lsResetControlsText;

    [SerializeField]
    private CachedLocalizedString lsResetAccessibilityTitle;

    [SerializeField]
    private CachedLocalizedString lsResetAccessibilityText;

    [SerializeField]
    private CachedLocalizedString lsResetPrivacyTitle;

    [SerializeField]
    private CachedLocalizedString lsResetPrivacyText;

    [Space]
    [SerializeField]
    private CachedLocalizedString lsYes;

    [SerializeField]
    private CachedLocalizedString lsNo;

    /// <summary>
    /// The language warning text is filled with the fallback locale name of the chosen unfinished
    /// locale.
    /// </summary>
    [SerializeField]
    private CachedLocalizedString lsLanguageWarningTitle;

    [SerializeField]
    private CachedLocalizedString lsLanguageWarningText;

    /// <summary>
    /// Section headers placed by CreateBindingsSection ahead of each group of action maps.
    /// </summary>
    [SerializeField]
    private CachedLocalizedString lsControlsTime;

    [SerializeField]
    private CachedLocalizedString lsControlsCamera;

    [SerializeField]
    private CachedLocalizedString lsControlsUi;

    [SerializeField]
    private CachedLocalizedString lsControlsGame;

    [SerializeField]
    private CachedLocalizedString lsControlsConstruction;

    [Space]
    [SerializeField]
    private CachedLocalizedString lsTrackSpeedOriginal;

    [SerializeField]
    private CachedLocalizedString lsTrackSpeedBasic;

    [SerializeField]
    private CachedLocalizedString lsTrackSpeedAdvanced;

    [SerializeField]
    private CachedLocalizedString lsTrackSpeedCorridor;

    /// <summary>
    /// Set when a reset confirmation opens and cleared on No or after the reset finishes;
    /// CanClosePage refuses to close the page while it is set.
    /// </summary>
    public bool IsConfirmationModalShown { get; private set; }

    /// <summary>
    /// Rebuilt by LoadVideoSettings; its indices match the options of resolutionsDropdown one to
    /// one.
    /// </summary>
    private List<Resolution> availableResolutions;
    /// <summary>
    /// The UI scale as of the last LoadVideoSettings; a slider value different from it is treated
    /// as a pending change.
    /// </summary>
    private float previousUIScale;

    /// <summary>
    /// FMOD buses looked up by path in Start; UpdateAudioSettings sets their volumes.
    /// </summary>
    private Bus masterBus;
    private Bus soundsBus;
    private Bus musicBus;
    private Bus alertsBus;
    private Bus ambientBus;
    private Bus narrationsBus;

    /// <summary>
    /// The FirstSelected element of the first rebinding row created, used to hand navigation to the
    /// controls tab when it is opened.
    /// </summary>
    private Selectable firstKeyboardRebindButton;
    /// <summary>
    /// Index i here is option i of languagesDropdown, so every lookup between locale and dropdown
    /// value goes through this array.
    /// </summary>
    private Locale[] availableLocales;

    /// <summary>
    /// Cleared while widgets are filled; each Update method returns immediately while it is false.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Returning IEnumerator makes Unity run Start as a coroutine. OnEnable runs first and sets
    /// initialized to true, so it is cleared again here until the locales and binding rows are
    /// ready.
    /// </summary>
    private IEnumerator Start() {
        initialized = false;

        masterBus = RuntimeManager.GetBus("bus:/Master");
        soundsBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ui");
        musicBus = RuntimeManager.GetBus("bus:/Master/Music");
        alertsBus = RuntimeManager.GetBus("bus:/Master/Sounds/Alerts");
        ambientBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ambient");
        narrationsBus = RuntimeManager.GetBus("bus:/Master/Sounds/Narration");

        // AvailableLocales and SelectedLocale are only valid after the localization system
        // finishes initialising, so the language list waits for it.
        yield return LocalizationSettings.InitializationOperation;

        // Null entries and hidden codes are dropped; the order of the array that remains becomes
        // the order of the dropdown.
        availableLocales = LocalizationSettings.AvailableLocales
            .Locales
            .Where(locale => locale != null)
            .Where(locale => !HiddenLocales.Contains(locale.Identifier.Code))
            .ToArray();

        // Finished locales show their plain name; any other locale has its name passed through
        // StringUtils.ReplaceHighlight with a prefix. The current entry is the locale that equals
        // SelectedLocale.
        FillDropDown(languagesDropdown, availableLocales, locale => {
            if (FinishedLocales.Contains(locale.Identifier.Code))
                return locale.name;
            
            return
                $"{StringUtils.ReplaceHighlight($"[f85d] {locale.name}")}";
        }, locale => LocalizationSettings.SelectedLocale == locale);

        // Each label combines the localized tier name with Kmph applied to the same index of
        // Connection.Speeds.
        lsTrackSpeedOriginal.FillLocalizedString(s => trackSpeedOriginalText.text = $"{s} ({StringUtils.Kmph(Game.Railroad.Connection.Speeds[0])})");
        lsTrackSpeedBasic.FillLocalizedString(s => trackSpeedBasicText.text = $"{s} ({StringUtils.Kmph(Game.Railroad.Connection.Speeds[1])})");
        lsTrackSpeedAdvanced.FillLocalizedString(s => trackSpeedAdvancedText.text = $"{s} ({StringUtils.Kmph(Game.Railroad.Connection.Speeds[2])})");
        lsTrackSpeedCorridor.FillLocalizedString(s => trackSpeedCorridorText.text = $"{s} ({StringUtils.Kmph(Game.Railroad.Connection.Speeds[3])})");

        yield return CreateBindingsSection();

        initialized = true;
    }

    /// <summary>
    /// initialized is false while RefreshSettings fills every widget, so a change callback raised
    /// during loading cannot write values back.
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();
        initialized = false;

        Deps.EventManager.LocalizationChanged += OnLocalizationChanged;
        Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
        Deps.EventManager.CurrentControlSchemeChanged += OnCurrentControlSchemeChanged;
        Deps.EventManager.UIScaleReset += OnUIScaleReset;

        RefreshSettings();

        // Run as a coroutine because SetActiveTabHeight waits one frame before reading panel
        // heights.
        StartCoroutine(SetActiveTabHeight());

        initialized = true;
        scrollRect.verticalScrollbar.enabled = true;
    }

    /// <summary>
    /// Unsubscribes exactly the four handlers that OnEnable subscribed; any new subscription needs
    /// a matching removal here.
    /// </summary>
    protected override void OnDisable() {
        base.OnDisable();

        Deps.EventManager.LocalizationChanged -= OnLocalizationChanged;
        Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
        Deps.EventManager.CurrentControlSchemeChanged -= OnCurrentControlSchemeChanged;
        Deps.EventManager.UIScaleReset -= OnUIScaleReset;
    }

    /// <summary>
    /// Keeps the language dropdown in step with locale changes made elsewhere, without raising its
    /// change event; a locale missing from availableLocales gives index -1.
    /// </summary>
    private void OnLocalizationChanged(Locale locale) {
        languagesDropdown.SetValueWithoutNotify(Array.IndexOf(availableLocales, locale));
    }

    private void OnLastSelectedUpdated() {
        // Returns early when nothing is selected, because the cast below reads the transform of
        // the selected object.
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null) return;
        scrollRect.ScrollToItem(
            content,
            (RectTransform)UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform,
            0.2f
        );
    }

    /// <summary>
    /// Both scheme arguments are ignored; the choice depends only on the type of Gamepad.current. A
    /// DualShock pad shows the PlayStation header and an XInput pad shows the Xbox header. Any
    /// other pad, or no pad at all (null matches neither type test), shows the generic gamepad
    /// header.
    /// </summary>
    private void OnCurrentControlSchemeChanged(string currentControlScheme, string previousControlScheme) {
        keybindsHeaderKeyboard?.SetActive(true);

        if (Gamepad.current is DualShockGamepad) {
            keybindsHeaderXbox?.SetActive(false);
            keybindsHeaderPlaystation?.SetActive(true);
            keybindsHeaderGamepad?.SetActive(false);
        } else if (Gamepad.current is XInputController) {
            keybindsHeaderXbox?.SetActive(true);
            keybindsHeaderPlaystation?.SetActive(false);
            keybindsHeaderGamepad?.SetActive(false);
        } else {
            keybindsHeaderXbox?.SetActive(false);
            keybindsHeaderPlaystation?.SetActive(false);
            keybindsHeaderGamepad?.SetActive(true);
        }
    }

    /// <summary>
    /// Re-syncs the slider with the stored scale without notifying, so UpdateVideoSettings is not
    /// triggered.
    /// </summary>
    private void OnUIScaleReset() {
        uIScaleSlider.SetValueWithoutNotify(PlayerSettings.GetUiScale());
    }

    private void RefreshSettings() {
        LoadVideoSettings();
        LoadAudioSettings();
        LoadControlsSettings();
        LoadAccessibilitySettings();
        LoadGameplaySettings();
        LoadDataPrivacySettings();
    }

    /// <summary>
    /// Besides filling widgets, this re-enables the resolution and window-mode dropdowns that
    /// UpdateVideoSettings disables while a resolution change waits for confirmation.
    /// </summary>
    public void LoadVideoSettings() {
        windowModeDropdown.interactable = true;
        windowModeDropdown.SetValueWithoutNotify(GetIndexFromWindowMode());

        // Only width and height are copied, dropping the refresh rate, so Distinct merges sizes
        // that differ only in refresh rate; for example 1920x1080 at 60 Hz and at 144 Hz become
        // one entry. Reverse flips the order in which Screen.resolutions reports them.
        availableResolutions = Screen.resolutions.Reverse()
            .Select(resolution => new Resolution {
                width = resolution.width, height = resolution.height
            })
            .Distinct()
            .ToList();

        var resolutions2str = new List<TMP_Dropdown.OptionData>();
        var currentResolutionFound = false;
        var resolutionIndex = 0;
        for (var i = 0; i < availableResolutions.Count; i++) {
            var resolution = availableResolutions[i];
            resolutions2str.Add(new TMP_Dropdown.OptionData($"{resolution.width.ToString()} x {resolution.height.ToString()}")
            );

            // Matching is against the window size (Screen.width and Screen.height), not against
            // the monitor's current mode.
            if (resolution.width == Screen.width && resolution.height == Screen.height) {
                resolutionIndex = i;
                currentResolutionFound = true;
            }
        }

        // A window size that is not in the list, such as 1234x777 in windowed mode, is appended.
        // With five listed sizes it lands at index 5, which IndexOf returns because no earlier
        // entry matched.
        if (!currentResolutionFound) {
            var currentResolution = new Resolution {
                width = Screen.width, height = Screen.height
            };
            availableResolutions.Add(currentResolution);
            resolutions2str.Add(new TMP_Dropdown.OptionData(
                    $"{currentResolution.width.ToString()} x {currentResolution.height.ToString()}"
                )
            );
            resolutionIndex = availableResolutions.IndexOf(currentResolution);
        }

        resolutionsDropdown.ClearOptions();
        resolutionsDropdown.AddOptions(resolutions2str);
        resolutionsDropdown.SetValueWithoutNotify(resolutionIndex);
        // RemoveAllListeners clears the runtime listener added on the previous load, so repeated
        // loads don't call UpdateVideoSettings several times per change.
        resolutionsDropdown.onValueChanged.RemoveAllListeners();
        resolutionsDropdown.onValueChanged.AddListener(a => UpdateVideoSettings());
        resolutionsDropdown.interactable = true;

        // If the stored limit matches no entry, for example 90, FillDropDown leaves index 0
        // selected, which is labelled "Auto".
        FillDropDown(
            fpsLimitDropdown, fpsLimits,
            fpsLimit => fpsLimit > 0 ? $"{fpsLimit.ToString()} fps" : "Auto",
            fpsLimit => PlayerSettings.GetFpsLimit() == fpsLimit
        );

        // The frame limit can only be picked while V-Sync is off; UpdateVideoSettings applies the
        // same rule on every change.
        fpsLimitDropdown.interactable = !vSync.IsOn;

        vSync.SetIsOnWithoutNotify(PlayerSettings.GetVsync());
        uIScaleSlider.SetValueWithoutNotify(PlayerSettings.GetUiScale());
        // Baseline for detecting UI scale changes in UpdateVideoSettings and
        // FinishUIScaleSliderChange.
        previousUIScale = PlayerSettings.GetUiScale();
        chromaticAberration.SetIsOnWithoutNotify(PlayerSettings.GetChromaticAberration());
        trainParticles.SetIsOnWithoutNotify(PlayerSettings.GetTrainParticles());
        lights.SetIsOnWithoutNotify(PlayerSettings.Get2dLights());
        vignette.SetIsOnWithoutNotify(PlayerSettings.GetVignette());
        mouseLight.SetIsOnWithoutNotify(PlayerSettings.GetMouseLight());
    }

    /// <summary>
    /// The sliders hold the stored values as they are; UpdateAudioSettings converts them with
    /// DecibelToLinear before passing them to the buses.
    /// </summary>
    public void LoadAudioSettings() {
        masterVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetMasterVolume());
        uiVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetSoundVolume());
        alertsVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetAlertsVolume());
        musicVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetMusicVolume());
        ambientVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetAmbientVolume());
        voiceVolumeSlider.SetValueWithoutNotify(PlayerSettings.GetVoiceVolume());
        muteOnBackground.SetIsOnWithoutNotify(PlayerSettings.GetMuteOnBackground());
    }

    /// <summary>
    /// IndexOf turns each stored ActionReference back into the position of that action's dropdown
    /// option.
    /// </summary>
    private void LoadControlsSettings() {
        defaultSecondaryActionDropdown.interactable = true;
        defaultSecondaryActionDropdown.SetValueWithoutNotify(
            defaultSecondaryActionOptions.IndexOf(PlayerSettings.GetDefaultSecondaryAction())
        );

        emptySpaceSecondaryActionDropdown.interactable = true;
        emptySpaceSecondaryActionDropdown.SetValueWithoutNotify(
            emptySpaceSecondaryActionOptions.IndexOf(PlayerSettings.GetEmptySpaceSecondaryAction())
        );

        preferredBulldozingActionDropdown.interactable = true;
        preferredBulldozingActionDropdown.SetValueWithoutNotify(
            preferredBulldozingActionOptions.IndexOf(PlayerSettings.GetPreferredBulldozingAction())
        );
    }

    /// <summary>
    /// Each picker is handed this page and its current color from Deps.Colors.
    /// </summary>
    public void LoadAccessibilitySettings() {
        subtitles.SetIsOnWithoutNotify(PlayerSettings.GetSubtitlesEnabled());
        localizedStations.SetIsOnWithoutNotify(PlayerSettings.GetLocalizedStationsEnabled());
        cursorHints.SetIsOnWithoutNotify(PlayerSettings.GetCursorHintsEnabled());

        colorTimelineBlinking.Init(this, Deps.Colors.TimelineBlinkingColor);
        colorTimelineStopping.Init(this, Deps.Colors.TimelineStoppingColor);
        colorTimelinePassing.Init(this, Deps.Colors.TimelinePassingColor);
        colorTimelinePast.Init(this, Deps.Colors.TimelinePastColor);

        colorTrackSpeed0.Init(this, Deps.Colors.Speed0Color);
        colorTrackSpeed1.Init(this, Deps.Colors.Speed1Color);
        colorTrackSpeed2.Init(this, Deps.Colors.Speed2Color);
        colorTrackSpeed3.Init(this, Deps.Colors.Speed3Color);

        colorTransportDemandFulfilled.Init(this, Deps.Colors.TransportDemandFulfilledColor);
        colorTransportDemandFulfilledAlternate.Init(this, Deps.Colors.TransportDemandBackgroundFulfilledColor);
        colorTransportDemandUnfulfilled.Init(this, Deps.Colors.TransportDemandUnsatisfiedColor);
        colorTransportDemandUnfulfilledAlternate.Init(this, Deps.Colors.TransportDemandBackgroundUnsatisfiedColor);
        colorTransportDemandFulfilling.Init(this, Deps.Colors.TransportDemandFulfillingColor);
        colorTransportDemandFulfillingAlternate.Init(this, Deps.Colors.TransportDemandBackgroundFulfillingColor);

        colorStationSignsDefault.Init(this, Deps.Colors.StationSignColor);

        // Loops over the color registry's station pool. Each label gets its own localized string
        // with index + 1 as its argument, so pool entry 0 is labelled with 1, and each picker
        // shows the override color for that slot or the default one.
        for (var index = 0; index < Deps.Colors.StationColorPool.Length; index++) {
            var labelEl = colorsStationSignsLabels[index];
            new CachedLocalizedString(
                    Deps.LocalizationController.UiTableReference,
                    "options_accessibility_color_station_signs"
                )
                .FillLocalizedStringOnce(s => labelEl.text = s, index + 1);

            colorsStationSigns[index].Init(
                this,
                Deps.Colors.GetOverrideOrDefaultColorFromStationPool(index)
            );
        }
    }

    /// <summary>
    /// Multipliers are formatted with the current culture, which float.TryParse in
    /// UpdateGameplaySettings also uses, so the decimal separator reads back the same way.
    /// </summary>
    public void LoadGameplaySettings() {
        leaderboardSubmissions.SetIsOnWithoutNotify(PlayerSettings.GetLeaderboardSubmissionEnabled());
        connectorSearchLimit.SetValueWithoutNotify(PlayerSettings.GetConnectorSearchLimit());
        showTrackSpeeds.SetIsOnWithoutNotify(PlayerSettings.GetShowSpeedColorsConstruction());
        platformOrdering.SetValueWithoutNotify(platformOrderingOptions.IndexOf(PlayerSettings.GetPlatformOrdering()));
        lodZoomTreshold.SetValueWithoutNotify(PlayerSettings.GetLod2ZoomTreshold());
        trainRewardVisibility.SetIsOnWithoutNotify(PlayerSettings.GetTrainRewardVisibility());
        controllerVibration.SetIsOnWithoutNotify(PlayerSettings.GetControllerVibration());

        secondTimeSpeedMultiplier.SetTextWithoutNotify(PlayerSettings.GetTimeSpeed2Multiplier().ToString(CultureInfo.CurrentCulture));
        thirdTimeSpeedMultiplier.SetTextWithoutNotify(PlayerSettings.GetTimeSpeed3Multiplier().ToString(CultureInfo.CurrentCulture));
        fourthTimeSpeedMultiplier.SetTextWithoutNotify(PlayerSettings.GetTimeSpeed4Multiplier().ToString(CultureInfo.CurrentCulture));
    }

    public void LoadDataPrivacySettings() {
        unityAnalyticsEnabled.SetIsOnWithoutNotify(PlayerSettings.GetAnalyticsConsent());
    }

    /// <summary>
    /// Opens the UI scale confirmation only when the slider moved away from previousUIScale,
    /// passing this page and that previous scale; if CreateCustom returns null, no dialog is shown.
    /// </summary>
    public void FinishUIScaleSliderChange() {
        if (uIScaleSlider.value != previousUIScale)
            ModalDialogUiController.CreateCustom<UIScaleConfigurationModal>()?.Show(this, previousUIScale);
    }

    /// <summary>
    /// This is called by value changed events, so whenever any of the settings changes, settings are applied to Screen.X
    /// and save to PlayerSettings
    /// </summary>
    public void UpdateVideoSettings() {
        // During loading the widgets hold stale or partial values, so nothing is saved or applied
        // until initialized is set.
        if (!initialized) return;

        // Always save updated values
        PlayerSettings.SetFpsLimit(fpsLimits[fpsLimitDropdown.value]);
        PlayerSettings.SetVsync(vSync.IsOn);
        PlayerSettings.SetChromaticAberration(chromaticAberration.IsOn);
        PlayerSettings.SetTrainParticles(trainParticles.IsOn);
        PlayerSettings.Set2dLights(lights.IsOn);
        PlayerSettings.SetVignette(vignette.IsOn);
        PlayerSettings.SetMouseLight(mouseLight.IsOn);

        // V-Sync on locks the frame-limit dropdown and shows the tooltip that explains why.
        fpsLimitDropdown.interactable = !vSync.IsOn;
        fpsLimitDisabledTooltip.enabled = vSync.IsOn;

        // Apply
        SceneController.Get().SetFpsLimit(fpsLimits[fpsLimitDropdown.value], vSync.IsOn);

        // Applies a changed scale at once; the confirmation dialog comes from
        // FinishUIScaleSliderChange.
        if (uIScaleSlider.value != previousUIScale)
            ApplyUIScale(uIScaleSlider.value);

        var newResolution = availableResolutions[resolutionsDropdown.value];
        // A copy of the current resolution with its size overwritten by the window size, so the
        // comparison below and the value handed to the modal both describe the window.
        var currentResolution = Screen.currentResolution;
        currentResolution.width = Screen.width;
        currentResolution.height = Screen.height;
        var oldFullscreenMode = Screen.fullScreenMode;
        var newFullscreenMode = GetWindowMode();
        // Picking a different size or switching between fullscreen window and windowed counts as a
        // change; a change in only the fps, V-Sync or effects settings does not.
        var resolutionOrFullscreenChanged = currentResolution.width != newResolution.width ||
                                            currentResolution.height != newResolution.height ||
                                            newFullscreenMode != oldFullscreenMode;

        if (resolutionOrFullscreenChanged) {
            // Both dropdowns stay locked until LoadVideoSettings runs again and sets them back to
            // interactable.
            resolutionsDropdown.interactable = false;
            windowModeDropdown.interactable = false;

            if (uIScaleSlider.value == previousUIScale)
                //This needs to be done after UI scaler is disabled for Handheld Mode (steamdeck) because of how it interacts with Screen.SetResolution
                ApplyUIScale(UiScalingUtils.GetUiScaleSafeDefault());

            SetResolution(newResolution, newFullscreenMode);
            // The modal receives the old size and mode, which it can use to return to the previous
            // state.
            ModalDialogUiController.CreateCustom<ResolutionConfigurationModal>()?.Show(this, currentResolution, oldFullscreenMode);
        }

        Deps.EventManager.TriggerSettingsChanged();
    }

    /// <summary>
    /// This is called by value changed events, so whenever any of the settings changes, settings are applied to their
    /// data structures and/or bus and save to PlayerSettings
    /// </summary>
    public void UpdateAudioSettings() {
        if (!initialized) return;

        PlayerSettings.SetMasterVolume(masterVolumeSlider.value);
        PlayerSettings.SetSoundVolume(uiVolumeSlider.value);
        PlayerSettings.SetAlertsVolume(alertsVolumeSlider.value);
        PlayerSettings.SetMusicVolume(musicVolumeSlider.value);
        PlayerSettings.SetAmbientVolume(ambientVolumeSlider.value);
        PlayerSettings.SetVoiceVolume(voiceVolumeSlider.value);

        // The volumes are read back from PlayerSettings rather than taken from the sliders, so
        // each bus gets whatever value the settings store holds after the set.
        masterBus.setVolume(PlayerSettings.GetMasterVolume().DecibelToLinear());
        soundsBus.setVolume(PlayerSettings.GetSoundVolume().DecibelToLinear());
        musicBus.setVolume(PlayerSettings.GetMusicVolume().DecibelToLinear());
        alertsBus.setVolume(PlayerSettings.GetAlertsVolume().DecibelToLinear());
        ambientBus.setVolume(PlayerSettings.GetAmbientVolume().DecibelToLinear());
        narrationsBus.setVolume(PlayerSettings.GetVoiceVolume().DecibelToLinear());

        PlayerSettings.SetMuteOnBackground(muteOnBackground.IsOn);
        Deps.EventManager.TriggerSettingsChanged();
    }

    public void UpdateControlsSettings() {
        if (!initialized) return;

        // The dropdown value indexes the option list directly; a value past the end of a list
        // would throw here.
        PlayerSettings.SetDefaultSecondaryAction(
            defaultSecondaryActionOptions[defaultSecondaryActionDropdown.value]
        );
        PlayerSettings.SetEmptySpaceSecondaryAction(
            emptySpaceSecondaryActionOptions[emptySpaceSecondaryActionDropdown.value]
        );
        PlayerSettings.SetPreferredBulldozingAction(
            preferredBulldozingActionOptions[preferredBulldozingActionDropdown.value]
        );

        Deps.EventManager.TriggerSettingsChanged();
    }

    public void UpdateAccessibilitySettings() {
        if (!initialized) return;

        PlayerSettings.SetSubtitlesEnabled(subtitles.IsOn);

        // The localization-changed event fires only when the localized-stations setting actually
        // flips, passing the locale that is already selected.
        if (PlayerSettings.GetLocalizedStationsEnabled() != localizedStations.IsOn) {
            PlayerSettings.SetLocalizedStationsEnabled(localizedStations.IsOn);
            Deps.EventManager.TriggerLocalizationChanged(LocalizationSettings.SelectedLocale);
        }

        PlayerSettings.SetCursorHintsEnabled(cursorHints.IsOn);

        // The dropdown value indexes availableLocales, the same array that filled the dropdown in
        // Start.
        var newLocale = availableLocales[languagesDropdown.value];
        if (LocalizationSettings.SelectedLocale != newLocale) {
            if (!FinishedLocales.Contains(newLocale.Identifier.Code)) {
                // The warning names the locale taken from the FallbackLocale metadata of the
                // chosen locale.
                var fallbackLocaleCode = newLocale.Metadata
                    .GetMetadata<FallbackLocale>()
                    .Locale.LocaleName;

                ModalDialogUiController.CreateTopmostModalDialog()
                    .WithTitle(lsLanguageWarningTitle)
                    .WithText(lsLanguageWarningText, fallbackLocaleCode)
                    .WithButton(lsYes, () => {
                            // Yes applies the locale, stores its code and raises the localization
                            // event, the same steps as the finished-locale branch below.
                            LocalizationSettings.SelectedLocale = newLocale;
                            PlayerSettings.SetLanguage(newLocale.Identifier.Code);
                            Deps.EventManager.TriggerLocalizationChanged(newLocale);
                        }
                    )
                    .WithButton(lsNo, () => {
                            // No puts the dropdown back on the current locale. Setting value, not
                            // SetValueWithoutNotify, raises the change event; if that calls this
                            // method again, the dropdown now matches SelectedLocale, so no second
                            // dialog appears.
                            for (var index = 0; index < availableLocales.Length; index++) {
                                if (availableLocales[index] == LocalizationSettings.SelectedLocale) {
                                    languagesDropdown.value = index;
                                    return;
                                }
                            }
                        }
                    )
                    .WithWidth(1200)
                    .OverMainMenu()
                    .Show();
            } else {
                // Finished locales switch at once, with no dialog.
                LocalizationSettings.SelectedLocale = newLocale;
                PlayerSettings.SetLanguage(newLocale.Identifier.Code);
                Deps.EventManager.TriggerLocalizationChanged(newLocale);
            }
        }

        // Every picker color is copied back on each call, even when only a checkbox or the
        // language changed.
        Deps.Colors.TimelineBlinkingColor = colorTimelineBlinking.pickedColor;
        Deps.Colors.TimelineStoppingColor = colorTimelineStopping.pickedColor;
        Deps.Colors.TimelinePassingColor = colorTimelinePassing.pickedColor;
        Deps.Colors.TimelinePastColor = colorTimelinePast.pickedColor;

        Deps.Colors.Speed0Color = colorTrackSpeed0.pickedColor;
        Deps.Colors.Speed1Color = colorTrackSpeed1.pickedColor;
        Deps.Colors.Speed2Color = colorTrackSpeed2.pickedColor;
        Deps.Colors.Speed3Color = colorTrackSpeed3.pickedColor;

        Deps.Colors.TransportDemandFulfilledColor = colorTransportDemandFulfilled.pickedColor;
        Deps.Colors.TransportDemandBackgroundFulfilledColor = colorTransportDemandFulfilledAlternate.pickedColor;
        Deps.Colors.TransportDemandUnsatisfiedColor = colorTransportDemandUnfulfilled.pickedColor;
        Deps.Colors.TransportDemandBackgroundUnsatisfiedColor = colorTransportDemandUnfulfilledAlternate.pickedColor;
        Deps.Colors.TransportDemandFulfillingColor = colorTransportDemandFulfilling.pickedColor;
        Deps.Colors.TransportDemandBackgroundFulfillingColor = colorTransportDemandFulfillingAlternate.pickedColor;

        Deps.Colors.StationSignColor = colorStationSignsDefault.pickedColor;

        // The pool is rebuilt from all station-sign pickers in array order, so picker i becomes
        // pool slot i.
        var stationEnumerablePool = new Color[colorsStationSigns.Length];
        for (var index = 0; index < colorsStationSigns.Length; index++)
            stationEnumerablePool[index] = colorsStationSigns[index].pickedColor;

        Deps.Colors.SetStationColorPool(stationEnumerablePool);

        Deps.EventManager.TriggerSettingsChanged();
    }

    public void UpdateGameplaySettings() {
        // Example: 2.345 becomes Round(23.45) / 10 = 2.3; 40 is clamped to 25; 0.02 rounds to 0
        // and is then clamped up to 0.1.
        float SanitizeTimeSpeedMultiplier(float multiplier) {
            // Round to one decimal point...
            multiplier = Mathf.Round(multiplier * 10) / 10;

            // Ensure it isn't lower than 0.1x or higher than 25x...
            return Math.Clamp(multiplier, 0.1f, 25.0f);
        }

        // Placed after the local function declaration, which runs nothing, so the guard is still
        // the first statement executed.
        if (!initialized) return;

        PlayerSettings.SetLeaderboardSubmissionEnabled(leaderboardSubmissions.IsOn);
        // The cast truncates the slider value, so 7.9 is stored as 7.
        PlayerSettings.SetConnectorSearchLimit((int)connectorSearchLimit.value);
        PlayerSettings.SetShowSpeedColorsConstruction(showTrackSpeeds.IsOn);
        PlayerSettings.SetPlatformOrdering(platformOrderingOptions[platformOrdering.value]);
        PlayerSettings.SetLod2ZoomTreshold(lodZoomTreshold.value);
        PlayerSettings.SetTrainRewardVisibility(trainRewardVisibility.IsOn);
        PlayerSettings.SetControllerVibration(controllerVibration.IsOn);

        // Text that fails to parse leaves the stored multiplier unchanged. The field is then
        // always rewritten from the stored value, so "abc" reverts to the previous number and "30"
        // shows as 25.
        if (float.TryParse(secondTimeSpeedMultiplier.text, out var parsedMultiplier))
            PlayerSettings.SetTimeSpeed2Multiplier(SanitizeTimeSpeedMultiplier(parsedMultiplier));
        secondTimeSpeedMultiplier.SetTextWithoutNotify(PlayerSettings.GetTimeSpeed2Multiplier().ToString(CultureInfo.CurrentCulture));

        if (float.TryParse(thirdTimeSpeedMultiplier.text, out parsedMultiplier))
            PlayerSettings.SetTimeSpeed3Multiplier(SanitizeTimeSpeedMultiplier(parsedMultiplier));
        thirdTimeSpeedMultiplier.SetTextWithoutNotify(PlayerSettings.GetTimeSpeed3Multiplier().ToString(CultureInfo.CurrentCulture));

        if (float.TryParse(fourthTimeSpeedMultiplier.text, out parsedMultiplier))
            PlayerSettings.SetTimeSpeed4Multiplier(SanitizeTimeSpeedMultiplier(parsedMultiplier));
        fourthTimeSpeedMultiplier.SetTextWithoutNotify(PlayerSettings.GetTimeSpeed4Multiplier().ToString(CultureInfo.CurrentCulture));

        Deps.EventManager.TriggerSettingsChanged();
    }

    public void UpdatePrivacySettings() {
        if (!initialized) return;

        // The analytics service is told to opt out only when consent goes from on to off; turning
        // consent on only stores the flag.
        if (PlayerSettings.GetAnalyticsConsent() && !unityAnalyticsEnabled.IsOn) {
            AnalyticsService.Instance.OptOut();
        }

        PlayerSettings.SetAnalyticsConsent(unityAnalyticsEnabled.IsOn);

        Deps.EventManager.TriggerSettingsChanged();
    }

    #region Reset settings

    /// <summary>
    /// All six Clicked methods share one pattern: mark a confirmation as open, show a topmost
    /// dialog over the main menu, run the matching Reset on Yes, or just clear the flag on No.
    /// </summary>
    public void ResetVideoSettingsClicked() {
        IsConfirmationModalShown = true;
        ModalDialogUiController.CreateTopmostModalDialog()
            .WithTitle(lsResetVideoTitle)
            .WithText(lsResetVideoText)
            .WithButton(lsYes, ResetVideoSettings)
            .WithButton(lsNo, () => IsConfirmationModalShown = false)
            .OverMainMenu()
            .Show();
    }

    /// <summary>
    /// Clears video settings, then refreshes every UI scaler so the default scale takes effect.
    /// After that the widgets are reloaded from the defaults and UpdateVideoSettings applies them,
    /// which can include a resolution change and its confirmation modal.
    /// </summary>
    private void ResetVideoSettings() {
        PlayerSettings.ClearVideo();
        FindObjectsOfType<OurUiScaler>().ForEach(scaler => { scaler.UpdateUiScale(); });
        LoadVideoSettings();
        UpdateVideoSettings();

        IsConfirmationModalShown = false;
    }

    public void ResetAudioSettingsClicked() {
        IsConfirmationModalShown = true;
        ModalDialogUiController.CreateTopmostModalDialog()
            .WithTitle(lsResetAudioTitle)
            .WithText(lsResetAudioText)
            .WithButton(lsYes, ResetAudioSettings)
            .WithButton(lsNo, () => IsConfirmationModalShown = false)
            .OverMainMenu()
            .Show();
    }

    private void ResetAudioSettings() {
        PlayerSettings.ClearAudio();
        LoadAudioSettings();
        UpdateAudioSettings();

        IsConfirmationModalShown = false;
    }

    public void ResetControlsClicked() {
        IsConfirmationModalShown = true;
        ModalDialogUiController.CreateTopmostModalDialog()
            .WithTitle(lsResetControlsTitle)
            .WithText(lsResetControlsText)
            .WithButton(lsYes, ResetControlsSettings)
            .WithButton(lsNo, () => IsConfirmationModalShown = false)
            .OverMainMenu()
            .Show();

        // The controls dropdowns are reloaded when the dialog opens and again after confirmation.
        LoadControlsSettings();
    }

    /// <summary>
    /// Removes all binding overrides and saves the result, so the stored keybind JSON no longer
    /// holds any override. It then clears the other control settings, re-applies them and raises
    /// the keybind-updated event.
    /// </summary>
    private void ResetControlsSettings() {
        Deps.InputActions.asset.RemoveAllBindingOverrides();
        SaveUserRebinds();

        IsConfirmationModalShown = false;

        PlayerSettings.ClearControls();
        LoadControlsSettings();
        UpdateControlsSettings();
        Deps.EventManager.TriggerKeybindUpdated();
    }

    public void ResetAccessibilityClicked() {
        IsConfirmationModalShown = true;
        ModalDialogUiController.CreateTopmostModalDialog()
            .WithTitle(lsResetAccessibilityTitle)
            .WithText(lsResetAccessibilityText)
            .WithButton(lsYes, ResetAccessibility)
            .WithButton(lsNo, () => IsConfirmationModalShown = false)
            .OverMainMenu()
            .Show();
    }

    /// <summary>
    /// The transport demand colors are re-cached right after the clear and before
    /// LoadAccessibilitySettings, so the pickers are initialised from the re-cached colors.
    /// UpdateAccessibilitySettings then writes the picker colors back.
    /// </summary>
    private void ResetAccessibility() {
        PlayerSettings.ClearAccessibility();
        Deps.Colors.CacheTransportDemandsColors();
        LoadAccessibilitySettings();
        UpdateAccessibilitySettings();

        IsConfirmationModalShown = false;
        Deps.EventManager.TriggerColorPreferenceChanged();
    }

    public void ResetGameplaySettingsClicked() {
        IsConfirmationModalShown = true;
        ModalDialogUiController.CreateTopmostModalDialog()
            .WithTitle(lsResetGameplayTitle)
            .WithText(lsResetGameplayText)
            .WithButton(lsYes, ResetGameplaySettings)
            .WithButton(lsNo, () => IsConfirmationModalShown = false)
            .OverMainMenu()
            .Show();
    }

    private void ResetGameplaySettings() {
        PlayerSettings.ClearGameplay();
        LoadGameplaySettings();
        UpdateGameplaySettings();

        IsConfirmationModalShown = false;
    }

    public void ResetPrivacySettingsClicked() {
        IsConfirmationModalShown = true;
        ModalDialogUiController.CreateTopmostModalDialog()
            .WithTitle(lsResetPrivacyTitle)
            .WithText(lsResetPrivacyText)
            .WithButton(lsYes, ResetPrivacySettings)
            .WithButton(lsNo, () => IsConfirmationModalShown = false)
            .OverMainMenu()
            .Show();
    }

    /// <summary>
    /// Because the settings are cleared first, the opt-out check in UpdatePrivacySettings compares
    /// against the cleared consent value, not the value held before the reset.
    /// </summary>
    private void ResetPrivacySettings() {
        PlayerSettings.ClearPrivacy();
        LoadDataPrivacySettings();
        UpdatePrivacySettings();

        IsConfirmationModalShown = false;
    }

    #endregion

    #region Utils

    /// <summary>
    /// Rebuilds the dropdown options from input in order. The selected index is the last item for
    /// which currentCallback returns true, or 0 when none does, and it is set without raising the
    /// change event.
    /// </summary>
    public static void FillDropDown<T>(
        TMP_Dropdown dropdown,
        T[] input,
        Func<T, string> fillCallback,
        Func<T, bool> currentCallback
    ) {
        var items2Stings = new List<TMP_Dropdown.OptionData>();
        var index = 0;
        for (var i = 0; i < input.Length; i++) {
            var item = input[i];
            items2Stings.Add(new TMP_Dropdown.OptionData(fillCallback(item)));
            if (currentCallback(item)) index = i;
        }

        dropdown.ClearOptions();
        dropdown.AddOptions(items2Stings);
        dropdown.SetValueWithoutNotify(index);
    }

    /// <summary>
    /// Only fullscreen window (0) and windowed (1) have a dropdown entry; any other current mode
    /// throws, which stops LoadVideoSettings at its second line.
    /// </summary>
    private int GetIndexFromWindowMode() {
        return Screen.fullScreenMode switch {
            FullScreenMode.FullScreenWindow => 0,
            FullScreenMode.Windowed => 1,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Inverse of GetIndexFromWindowMode; any dropdown value other than 0 or 1 makes the switch
    /// expression throw.
    /// </summary>
    private FullScreenMode GetWindowMode() {
        return windowModeDropdown.value switch {
            0 => FullScreenMode.FullScreenWindow,
            1 => FullScreenMode.Windowed,
        };
    }

    public static void SetResolution(Resolution resolution, FullScreenMode fullScreenMode) {
        Debug.Log($"Setting resolution: {resolution}, mode: {fullScreenMode}");

        // Exclusive fullscreen goes through the overload that takes a fullscreen bool; every other
        // mode is passed through as it is.
        if (fullScreenMode == FullScreenMode.ExclusiveFullScreen)
            Screen.SetResolution(resolution.width, resolution.height, true);
        else
            Screen.SetResolution(
                resolution.width,
                resolution.height,
                fullScreenMode
            );
    }

    /// <summary>
    /// Stores the scale first, then has every OurUiScaler that FindObjectsOfType returns recompute
    /// its scale.
    /// </summary>
    public static void ApplyUIScale(float scale) {
        PlayerSettings.SetUiScale(scale);

        FindObjectsOfType<OurUiScaler>().ForEach(scaler => { scaler.UpdateUiScale(); });
    }

    #endregion

    /// <summary>
    /// Rebuilds the rebinding list. It destroys every generated child except the StaticUI ones,
    /// yielding after each destroy, and then recreates headers and rows section by section. The
    /// kept StaticUI children are moved after the construction section, so they sit between it and
    /// the time section. Finally it syncs the gamepad headers with the current scheme and refreshes
    /// the tab height.
    /// </summary>
    private async Task CreateBindingsSection() {
        // Cleared so the first row created in this rebuild becomes the navigation target.
        firstKeyboardRebindButton = null;

        var transformsToKeep = new List<Transform>();
        foreach (Transform child in controlsInputActionsContent.transform) {
            if (child.CompareTag("StaticUI")) {
                transformsToKeep.Add(child);
                continue;
            }

            Destroy(child.gameObject);

            await Task.Yield();
        }

        CreateHeader(lsControlsGame);
        await CreateControlGroup(Deps.InputActions.GameControls);
        await CreateControlGroup(Deps.InputActions.Modifiers);
        CreateHeader(lsControlsConstruction);
        await CreateControlGroup(Deps.InputActions.ConstructionControls);

        foreach (var transformToKeep in transformsToKeep)
            transformToKeep.SetAsLastSibling();

        CreateHeader(lsControlsTime);
        await CreateControlGroup(Deps.InputActions.TimeControls);
        CreateHeader(lsControlsCamera);
        await CreateControlGroup(Deps.InputActions.CameraControls);
        CreateHeader(lsControlsUi);
        await CreateControlGroup(Deps.InputActions.UiControls);
        OnCurrentControlSchemeChanged(
            Deps.InputController.CurrentControlScheme,
            Deps.InputController.CurrentControlScheme
        );
        await Task.Yield();
        await SetActiveTabHeight();
    }

    /// <summary>
    /// Creates one header under the controls content and fills its text with the localized title.
    /// </summary>
    private void CreateHeader(CachedLocalizedString titleText) {
        var text = Instantiate(optionsHeaderPrefab, controlsInputActionsContent.transform);
        titleText.FillLocalizedStringOnce(s => text.text = s);
    }

    /// <summary>
    /// Creates one rebinding row per action in the map, skipping names in hiddenControls and
    /// yielding whenever IsEnoughForFrame is true. Each row binds its action through an
    /// InputActionReference and saves all overrides when a rebind stops. The first row created
    /// across the whole rebuild supplies firstKeyboardRebindButton.
    /// </summary>
    private async Task CreateControlGroup(InputActionMap actionMap) {
        foreach (var inputAction in actionMap) {
            if (hiddenControls.Contains(inputAction.name))
                continue;

            if (IsEnoughForFrame) await Task.Yield();

            var btn = Instantiate(rebindActionUIPrefab, controlsInputActionsContent.transform);
            btn.actionReference = InputActionReference.Create(inputAction);
            btn.stopRebindEvent.AddListener((rebindAction, operation) => SaveUserRebinds());

            if (firstKeyboardRebindButton == null)
                firstKeyboardRebindButton = btn.FirstSelected;
        }
    }

    /// <summary>
    /// Serializes every binding override in the input asset to JSON and stores it, replacing the
    /// previously saved set.
    /// </summary>
    public void SaveUserRebinds() {
        PlayerSettings.SetKeyBinds(Deps.InputActions.asset.SaveBindingOverridesAsJson());
    }

    /// <summary>
    /// Waits one frame so the tab panels have their laid-out sizes, then copies the active tab's
    /// panel height onto content and keeps its width. An index outside 0 to 5 throws.
    /// </summary>
    private IEnumerator SetActiveTabHeight() {
        yield return null;

        switch (SubTabConfiguration.ActiveSubTabIndex) {
            case 0:
                content.sizeDelta = new Vector2(content.sizeDelta.x, videoContent.sizeDelta.y);
                break;
            case 1:
                content.sizeDelta = new Vector2(content.sizeDelta.x, audioContent.sizeDelta.y);
                break;
            case 2:
                content.sizeDelta = new Vector2(content.sizeDelta.x, controlsContent.sizeDelta.y);
                break;
            case 3:
                content.sizeDelta = new Vector2(content.sizeDelta.x, accessibilityContent.sizeDelta.y);
                break;
            case 4:
                content.sizeDelta = new Vector2(content.sizeDelta.x, gameplayContent.sizeDelta.y);
                break;
            case 5:
                content.sizeDelta = new Vector2(content.sizeDelta.x, dataPrivacyContent.sizeDelta.y);
                break;
            default: throw new IndexOutOfRangeException();
        }
    }

    /// <summary>
    /// Index 2 is the controls tab, the same numbering that SetActiveTabHeight uses.
    /// </summary>
    public override void ShowSubPage(int subPageIndex) {
        base.ShowSubPage(subPageIndex);

        StartCoroutine(SetActiveTabHeight());

        // Sub-tab clicking is done through pointer, so the first keybind UI doesn't get selected and that bugs the
        // navigation buttons.
        if (subPageIndex == 2)
            Deps.InputController.SetNavigationIfActive(firstKeyboardRebindButton.gameObject);
    }

    /// <summary>
    /// The page stays open while a reset confirmation is showing or while the modal dialog
    /// controller reports an options confirmation modal as open.
    /// </summary>
    public override bool CanClosePage() {
        return
            !IsConfirmationModalShown &&
            !Deps.UI.ModalDialog.IsOptionsConfirmationModalOpened();
    }

    /// <summary>
    /// On the controls tab, the first RebindActionUI found under the controls content provides the
    /// selection; otherwise the base page decides.
    /// </summary>
    public override GameObject GetCalculatedSubPageFirstSelected() {
        if (SubTabConfiguration.ActiveSubTabIndex == 2) {
            var rebindActionUI = controlsInputActionsContent.GetComponentInChildren<RebindActionUI>();
            if (rebindActionUI != null)
                return rebindActionUI.FirstSelected.gameObject;
        }

        return base.GetCalculatedSubPageFirstSelected();
    }

}
}

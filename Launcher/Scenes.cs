// The start does Unity's part and no more: this file builds the scenes that the editor would have saved (the first
// scene, Assets/Scenes/Main.unity, Assets/Scenes/Loader.unity) and the prefabs that the game instantiates by field or
// by address. Prefabs are blank objects carrying the game's own components; missing art stays blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game;
using Game.Board;
using Game.Building.AutoBlock;
using Game.Building.CoachYard;
using Game.Building.ConductorOffice;
using Game.Building.DispatcherOffice;
using Game.Building.MaintenanceDepot;
using Game.Building.PerpetualCircuit;
using Game.Building.Platform;
using Game.Building.RelaySensor;
using Game.Building.SchedulerOffice;
using Game.Building.Sensor;
using Game.Building.ShuntingCircuit;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingTrack;
using Game.Building.Signal;
using Game.Building.StablingSensor;
using Game.Building.StationSign;
using Game.Building.SurveyOffice;
using Game.Building.Track;
using Game.Building.Tunnel;
using Game.Building.Wall;
using Game.Board.Sensor;
using Game.Context;
using Game.Score;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Launcher
{
    public static class Scenes
    {
        public const string First = "Assets/Scenes/Start.unity";
        public const string Main = "Assets/Scenes/Main.unity";
        public const string Loader = "Assets/Scenes/Loader.unity";

        // Everything that Controllers.Awake, GameController.Awake, UI.Awake and the other lookups find in the main
        // scene, besides the five children that Controllers finds under itself.
        private static readonly Type[] MainControllers =
        {
            typeof(ScreenshotController), typeof(Game.Steam.SteamController), typeof(Game.LevelStorage.UgcStorageController),
            typeof(Game.Level.StorageController), typeof(LocalizationController), typeof(Game.Hud.Notification.NotificationController),
            typeof(Game.Narrations.NarrationController), typeof(Game.Board.Build.GameGrid), typeof(Game.Building.ConstructionController),
            typeof(Game.Placeables.PlaceableController), typeof(TrainRepository), typeof(Game.Building.BuildingItemRepository),
            typeof(NodeRepository), typeof(StationRepository), typeof(WallRepository), typeof(TopologyRepository),
            typeof(GameBoard), typeof(GameBoardBuilder), typeof(Game.Schedule.Timetable), typeof(LevelController),
            typeof(Game.Railroad.Interlocking), typeof(Game.Contract.ContractController), typeof(CameraController),
            typeof(Game.Hud.SocialLinks), typeof(HighlightController), typeof(Game.Story.StoryController), typeof(OverlayController),
            typeof(InputControl.InputController), typeof(AnalyticsController),
            typeof(InventoryController), typeof(ResearchController), typeof(Game.Hud.InterfaceController), typeof(IllustrationController),
            typeof(WavesScore), typeof(Game.Decoration.DecorationController), typeof(Game.Achievements.AchievementController),
            typeof(Game.Hud.Panels.DetailPanelController), typeof(SelectionController), typeof(RoutingController),
            typeof(FocusViewController), typeof(Game.Hud.InGame.PanelControllers.InfoPanelsController), typeof(ContextActionController),
            typeof(TransportDemandsController), typeof(Game.UI), typeof(EventManager), typeof(Multiplayer.Controllers.CommandController),
            typeof(Multiplayer.Controllers.NetworkServerController), typeof(Multiplayer.Controllers.NetworkClientController),
            typeof(Multiplayer.RailRouteNetworkManager), typeof(Game.Maintenance.DisruptionsController),
            typeof(Game.Maintenance.MaintenanceOverlayController), typeof(Game.Hud.Menu.GameButtons), typeof(BuyController),
            typeof(IncreasingScore), typeof(HintsController), typeof(ManualRoutingController), typeof(Game.Tasks.TasksController),
            typeof(TrainController), typeof(Game.Time.TimeController), typeof(TrainSpawnController), typeof(Game.Hud.ModalDialogUiController),
            typeof(Game.Hud.HoverPanel), typeof(Game.Hud.InGame.PanelControllers.BottomBarController),
            typeof(Game.Hud.InGame.ConfigurationPanelController), typeof(Game.Hud.InGame.PanelControllers.ContextPanelController),
            typeof(Game.Hud.InGame.PanelControllers.MenuButtonsController), typeof(Game.Hud.InGame.PanelControllers.FullscreenPanelController),
            typeof(MusicController), typeof(TimePanels), typeof(Game.Hud.NavigationHighlighter),
        };

        // What the saved main scene holds beyond blank objects: values set on its objects, and the parts that the code
        // finds on them or under them (beside itself, by index). The scene's object of each type is used, else one is
        // made under the Controllers object: one of its kind, which the SceneManager hands to every field of that type
        // (a widget field that these leave empty gets an object of its own).
        private static readonly (Type Type, Action<Component> Set)[] MainSceneParts =
        {
            (typeof(LocalizationController), c =>
            {
                LocalizationController l = (LocalizationController)c;
                (l.TutorialTable, l.UiTable, l.ResearchTable, l.AchievementsTable) = ("Tutorials", "UI", "Research", "Achievements");
            }),
            // The station sign colours a station takes in turn (plain ones; the art's palette is not here).
            (typeof(Game.Board.Colors), c =>
            {
                Game.Board.Colors colors = (Game.Board.Colors)c;
                colors.StationColorPool = new[] { Color.red, Color.blue, Color.green, Color.yellow, Color.cyan, Color.magenta, new Color(1f, 0.5f, 0f), new Color(0.5f, 0f, 1f) };
                colors.StationColorRequireContrastMaterial = new bool[colors.StationColorPool.Length];
                // The UI palette's colours that tell a graph's two datasets apart (this game's and the benchmark's).
                (colors.UiSecondaryColor, colors.UiOrange) = (new Color(0.3f, 0.7f, 1f), new Color(1f, 0.5f, 0f));
            }),
            (typeof(ResearchController), c => ((ResearchController)c).StringTable = new LocalizedStringTable("Research")),
            // The event whose programmer sound plays each narration by its key.
            (typeof(Game.Narrations.NarrationController), c => ((Game.Narrations.NarrationController)c).narrationEventName = FMODUnity.RuntimeManager.PathToEventReference("event:/Narration")),
            // Each illustration is a timeline of its own (with its own name) whose signals call the controller back,
            // seen through a blend camera of its own.
            (typeof(IllustrationController), c =>
            {
                IllustrationController i = (IllustrationController)c;
                i.OfficeIntroIllustrationTimeline = Timeline(i, "Office Intro", i.Hello, i.StopOfficeIntroIllustration);
                i.TrainArrivalIllustrationTimeline = Timeline(i, "Train Arrival", i.TrainArrivalCoffee, i.TrainArrivalContract, i.StopTrainArrivalIllustration);
                i.JozicWatchIllustrationTimeline = Timeline(i, "Jozic Watch", i.StopJozicWatchIllustration);
                i.JozicCreditsIllustrationTimeline = Timeline(i, "Jozic Credits", i.StopCreditsIllustration);
                i.JozicOutIllustrationTimeline = Timeline(i, "Jozic Out", i.StopJozicOutIllustration);
                i.FullTrainsIllustrationTimeline = Timeline(i, "Full Trains", i.StopFullTrainsIllustration);
                i.JozicEndIllustrationTimeline = Timeline(i, "Jozic End", i.StopJozicEndIllustration);
                i.BlendCamera = Child(i.gameObject, typeof(Cinemachine.CinemachineVirtualCamera)).GetComponent<Cinemachine.CinemachineVirtualCamera>();
            }),
            (typeof(Game.Hud.StationSignUi), c => c.gameObject.AddComponent<Game.Hud.BoardViewJuice>()),
            // The board destroys everything under it when it is cleared: its canvas group sits on itself and the path
            // decoration it copies is a prefab.
            (typeof(GameBoard), c =>
            {
                Set(c, "gameBoardGroup", c.gameObject.AddComponent<CanvasGroup>());
                ((GameBoard)c).PathDecoration = (PathDecoration)PrefabFor(typeof(PathDecoration));
            }),
            // The editor's share panel: a left panel (closed with the others); its share and copy buttons and its two store
            // toggles carry a tooltip beside them.
            (typeof(Game.Hud.MainMenu.ShareLevelPanel), c =>
            {
                c.gameObject.AddComponent<Game.Hud.Menu.LeftPanel>();
                foreach (var (field, type) in new[] { ("ShareButton", typeof(UnityEngine.UI.Button)), ("CopyButton", typeof(UnityEngine.UI.Button)), ("WorkshopToggle", typeof(UIElements.MultiTargetToggle)), ("ModioToggle", typeof(UIElements.MultiTargetToggle)) })
                {
                    Set(c, field, Child(c.gameObject, type, typeof(Game.Hud.Tooltip)).GetComponent(type));
                }
            }),
            // The editor's map settings: a left panel (closed with the others); the error message's text; the modes in the
            // order of its Mode (timetable, endless, rush hour) and the difficulties by their value (0 to 5 pips).
            (typeof(Game.LevelEditor.SettingsPanel), c =>
            {
                c.gameObject.AddComponent<Game.Hud.Menu.LeftPanel>();
                Game.LevelEditor.SettingsPanel panel = (Game.LevelEditor.SettingsPanel)c;
                panel.ErrorMessage = Child(c.gameObject, typeof(TMPro.TextMeshProUGUI));
                panel.ModeDropdown = Dropdown(c, "Timetable", "Endless", "Rush Hour");
                panel.Difficulty = Dropdown(c, "0", "1", "2", "3", "4", "5");
                // Its texts are entries of the UI table (the dialog it opens waits for them).
                UiTexts(c);
            }),
            // The main menu's texts are entries of the UI table (the quit question waits for them); the saves lists of its
            // saves page and map detail page make their items from an item prefab asset.
            (typeof(Game.Hud.MainMenu.GameMenu), c =>
            {
                UiTexts(c);
                foreach (var (page, list) in new[] { ("savesPage", "savesList"), ("mapDetailsPage", "mapListSaves") })
                {
                    Set(Part(Part(c, page), list), "mapItemSavePrefab", PrefabFor(typeof(Game.Hud.MainMenu.MapItemSave)));
                }
            }),
            // The editor's start time: the minute of the hour.
            (typeof(Game.Time.TimeSlider), c => Set(c, "timeMinutesSlider", Slider(c, 0f, 59f, true))),
            // The main menu's tabs: 0 the maps list, 1 the current game, 2 the options, 3 add game; a tab's page is its rect,
            // active while the tab is shown.
            (typeof(Game.Hud.MainMenu.Pages.TabController), c => Set(c, "tabConfiguration",
                new Game.Hud.MainMenu.MainTabLayer { Tabs = new[] { typeof(Game.Hud.MainMenu.Pages.MapsMenu), typeof(Game.Hud.MainMenu.Pages.CurrentGamePage), typeof(Game.Hud.MainMenu.Pages.OptionsPage), typeof(Game.Hud.MainMenu.Pages.EditorPage) }
                    .Select(t => Child(c.gameObject, t).GetComponent(t)).Select(p => new Game.Hud.MainMenu.TabConfig { MenuPage = (Game.Hud.MainMenu.Pages.MenuPage)p, TabRect = (RectTransform)p.transform }).ToArray() })),
            // The maps menu's four lists are its sub tabs: 0 the rush hour maps, 1 the endless ones, 2 the timetable ones,
            // each map list showing the maps of its category, and 3 the tutorials. Each list's items sit in its scroll
            // view: Scroll View (ScrollRect) > Viewport (mask) > the items.
            (typeof(Game.Hud.MainMenu.Pages.MapsMenu), c =>
            {
                List<Component> pages = new List<Component>();
                foreach (var (field, category) in new[] { ("rushHourMapList", Game.Level.LevelCategory.Waves), ("endlessMapList", Game.Level.LevelCategory.Endless), ("timetableMapList", Game.Level.LevelCategory.Timetable) })
                {
                    Game.Hud.MainMenu.MapList list = Child(c.gameObject, typeof(Game.Hud.MainMenu.MapList)).GetComponent<Game.Hud.MainMenu.MapList>();
                    UnityEngine.UI.ScrollRect view = Child(list.gameObject, typeof(UnityEngine.UI.ScrollRect)).GetComponent<UnityEngine.UI.ScrollRect>();
                    view.content = Holder(Child(view.gameObject, typeof(UnityEngine.UI.RectMask2D)), "Items");
                    list.ItemList = view.content;
                    Set(list, "displayedCategory", category);
                    // It shows and hides by its canvas: it stays active, as the maps menu activates it before showing it.
                    list.ControlVisibilityByCanvas = true;
                    Set(c, field, list);
                    pages.Add(list);
                }
                Component tutorials = Child(c.gameObject, typeof(Game.Hud.MainMenu.Pages.TutorialList)).GetComponent<Game.Hud.MainMenu.Pages.TutorialList>();
                UnityEngine.UI.ScrollRect tutorialsView = Child(tutorials.gameObject, typeof(UnityEngine.UI.ScrollRect)).GetComponent<UnityEngine.UI.ScrollRect>();
                tutorialsView.content = Holder(Child(tutorialsView.gameObject, typeof(UnityEngine.UI.RectMask2D)), "Tutorials");
                Set(tutorials, "scrollRect", tutorialsView);
                Set(tutorials, "itemList", tutorialsView.content);
                Set(c, "tutorialList", tutorials);
                pages.Add(tutorials);
                ((Game.Hud.MainMenu.Pages.MenuPage)c).SubTabConfiguration = SubTabs(c, pages);
            }),
            // The upgrades menu's three pages, one a research type, each listing its upgrades from the item prefab; the
            // pages are its sub tabs (green, red, blue).
            (typeof(Game.Hud.SystemUpgrades.SystemUpgradesMenu), c =>
            {
                List<Component> pages = new List<Component>();
                foreach (var (field, type) in new[] { ("greenSystemUpgradesPage", ResearchController.ResearchType.Green), ("redSystemUpgradesPage", ResearchController.ResearchType.Red), ("blueSystemUpgradesPage", ResearchController.ResearchType.Blue) })
                {
                    Component page = Child(c.gameObject, typeof(Game.Hud.SystemUpgrades.SystemUpgradesPage)).GetComponent<Game.Hud.SystemUpgrades.SystemUpgradesPage>();
                    Set(page, "pageUpgradeType", type);
                    // Its upgrades, by tier, in a scroll view: Scroll View (ScrollRect) > Viewport (mask) > the upgrades.
                    UnityEngine.UI.ScrollRect view = Child(page.gameObject, typeof(UnityEngine.UI.ScrollRect)).GetComponent<UnityEngine.UI.ScrollRect>();
                    view.content = Holder(Child(view.gameObject, typeof(UnityEngine.UI.RectMask2D)), "Upgrades");
                    Set(page, "scrollRect", view);
                    Set(page, "upgradesContent", view.content);
                    foreach (string tier in new[] { "tier1UpgradesContent", "tier2UpgradesContent", "tier3UpgradesContent" })
                    {
                        Set(page, tier, Holder(view.content.gameObject, tier));
                    }
                    // Its buttons are made when it shows: the fallback selection is none (a page without upgrades selects nothing).
                    UnityEngine.UI.Selectable none = Child(page.gameObject, typeof(UnityEngine.UI.Selectable)).GetComponent<UnityEngine.UI.Selectable>();
                    none.enabled = false;
                    Set(page, "firstSelected", none);
                    Set(c, field, page);
                    pages.Add(page);
                }
                Set(c, "subTabConfiguration", SubTabs(c, pages));
                // It shows and hides by its canvas: it stays active, as the jump to an upgrade scrolls it while it opens.
                ((Game.Controller.AbstractUiView)c).ControlVisibilityByCanvas = true;
            }),
            // The upgrades menu's context panel view makes an upgrade's additional content from the prefabs of the elements
            // that it names (a tutorial button, a video).
            (typeof(Game.Hud.SystemUpgrades.SystemUpgradesMenu), c =>
            {
                Component view = Child(c.gameObject, typeof(Game.Hud.InGame.ContextPanel.SystemUpgradeContextPanelView)).GetComponent<Game.Hud.InGame.ContextPanel.SystemUpgradeContextPanelView>();
                Set(view, "elementPrefabs", new[] { typeof(Game.Hud.Elements.PlayTutorialButton), typeof(Game.Hud.Elements.Video) }
                    .Select(t => (Game.Hud.Elements.AbstractElement)Prefab(t.Name, t).GetComponent(t)).ToList());
                Set(c, "systemUpgradeContextPanelView", view);
            }),
            // The contracts menu's two pages under its pages object (0 the active contracts, 1 the offered ones) are its sub
            // tabs; the tab selector's object is the one it shows and hides.
            (typeof(Game.Hud.Contracts.ContractsMenu), c =>
            {
                GameObject pages = Holder(c.gameObject, "Pages").gameObject;
                Set(c, "pages", pages);
                Component active = ContractsPage(pages, typeof(Game.Hud.Contracts.ActiveContractsView), "activeContractsPanel", typeof(Game.Hud.Contracts.ActiveContractsPanel));
                Component offered = ContractsPage(pages, typeof(Game.Hud.Contracts.OfferedContractsView), "offeredContractsPanel", typeof(Game.Hud.Contracts.OfferedContractsPanel));
                Set(c, "activeContractsView", active);
                Set(c, "offeredContractsView", offered);
                Game.Hud.MainMenu.SubTabLayer tabs = SubTabs(c, new[] { active, offered });
                Set(c, "tabSelector", tabs.SubTabSelector.gameObject);
                Set(c, "subTabConfiguration", tabs);
                // It shows and hides by its canvas: it stays active, as opening it on a contract shows that contract's page.
                ((Game.Controller.AbstractUiView)c).ControlVisibilityByCanvas = true;
            }),
            // The clock: the play mode's time UI is the time panel, holding its five time buttons (pause, normal and the
            // three speeds), each carrying its TimeButton of that speed ordinal.
            (typeof(TimePanels), c =>
            {
                GameObject play = Child(c.gameObject, typeof(Game.Time.TimePanel));
                Set(c, "playModeTimeUI", play);
                string[] buttons = { "pauseTimeButton", "normalTimeButton", "fast5TimeButton", "fast15TimeButton", "fast25TimeButton" };
                for (int i = 0; i < buttons.Length; i++)
                {
                    GameObject button = Child(play, typeof(UIElements.NormalButton), typeof(Game.Time.TimeButton));
                    Set(play.GetComponent<Game.Time.TimePanel>(), buttons[i], button.GetComponent<UIElements.NormalButton>());
                    Set(button.GetComponent<Game.Time.TimeButton>(), "timeSpeedOrdinal", i);
                }
            }),
            // The menu's message log is closed until the player opens it (MenuController.MessageLogShown).
            (typeof(Game.Hud.MessageLogPanel), c => c.gameObject.SetActive(false)),
            // The editor's waves setup: a left panel (closed with the others) holding its phase list and the list of
            // the contracts in the shown phase.
            (typeof(Game.LevelEditor.RushHour.WaveOnsetPhasesPanel), c =>
            {
                c.gameObject.AddComponent<Game.Hud.Menu.LeftPanel>();
                Set(c, "waveOnsetPhasesList", Child(c.gameObject, typeof(Game.LevelEditor.WaveOnsetPhasesList)).GetComponent<Game.LevelEditor.WaveOnsetPhasesList>());
                Set(c, "waveOnsetPhaseContractList", Child(c.gameObject, typeof(Game.LevelEditor.RushHour.WaveOnsetPhaseContractList)).GetComponent<Game.LevelEditor.RushHour.WaveOnsetPhaseContractList>());
            }),
            // The modals that the code opens by type: placeholder prefabs carrying the game's own modal component.
            (typeof(Game.Hud.ModalDialogUiController), c => ((Game.Hud.ModalDialogUiController)c).ModalPrefabs = new[]
                {
                    typeof(Game.Hud.Modals.GenericModal), typeof(Game.Hud.Modals.MainWelcome), typeof(Game.Hud.Modals.SaveGameModal), typeof(Game.Hud.Modals.GameModeSelect),
                    typeof(Game.Hud.Modals.PlayTutorialModal), typeof(Game.Hud.Modals.PlayMapModal), typeof(Game.Hud.Modals.GameOverModal), typeof(Game.Hud.Notification.UnlockPopup),
                    typeof(Game.Hud.Modals.SlideBanner), typeof(Game.Hud.Modals.StopContractRejectionModal), typeof(Game.Hud.Modals.TrialTrainResultModal),
                    typeof(Game.Hud.Modals.ResolutionConfigurationModal), typeof(Game.Hud.Modals.UIScaleConfigurationModal), typeof(Game.Hud.Modals.ColorPickerModal),
                    typeof(Game.Hud.Modals.ModIoTerms), typeof(Game.Hud.Modals.EnableExpectDelaysModal), typeof(VictoryScreenTimetable), typeof(VictoryScreenRushHour), typeof(VictoryScreenEndless),
                }
                .Select(t => (Game.Hud.Modals.AbstractModal)Prefab(t.Name, t).GetComponent(t)).ToArray()),
            // The side panels' views that the code shows in them, placeholder prefabs carrying the game's own view.
            (typeof(Game.Hud.InGame.ConfigurationPanelController), c => Set(c, "configurationPanelViewPrefabs", new[]
                {
                    typeof(Game.Hud.InGame.ConfigurationPanel.NodeConfigurationPanelView), typeof(Game.Hud.InGame.ConfigurationPanel.ObjectConfigurationPanelView),
                    typeof(Game.Hud.InGame.ConfigurationPanel.Variants.InterfaceConfigurationPanelView), typeof(Game.Hud.InGame.ConfigurationPanel.AutomatedContractsManagerPanelView),
                }.Select(t => (Game.Hud.InGame.ConfigurationPanel.ConfigurationPanelView)Prefab(t.Name, t).GetComponent(t)).ToList())),
            (typeof(Game.Hud.InGame.PanelControllers.ContextPanelController), c => Set(c, "contextPanelViewPrefabs", new List<Game.Hud.InGame.ContextPanel.ContextPanelView>
                {
                    Prefab(nameof(Game.Hud.InGame.ContextPanel.Variants.BuildButtonContextPanelView), typeof(Game.Hud.InGame.ContextPanel.Variants.BuildButtonContextPanelView)).GetComponent<Game.Hud.InGame.ContextPanel.Variants.BuildButtonContextPanelView>(),
                })),
            // A colour picker and its label for each station sign colour. The dropdowns whose options the page does not
            // fill itself list them in the order of its lists (the window modes: full-screen window, windowed); the sliders span
            // the settings' ranges: volumes in decibels, the UI scale setting, the connector search limit in cells and
            // the zoom past which the board shows its farthest level of detail.
            (typeof(Game.Hud.MainMenu.Pages.OptionsPage), c =>
            {
                Set(c, "colorsStationSigns", Children<Game.Hud.ColorPickerPreview>(c, 8));
                Set(c, "colorsStationSignsLabels", Children<TMPro.TextMeshProUGUI>(c, 8));
                Set(c, "windowModeDropdown", Dropdown(c, "Full-screen window", "Windowed"));
                foreach (string field in new[] { "defaultSecondaryAction", "emptySpaceSecondaryAction", "preferredBulldozingAction" })
                {
                    Set(c, field + "Dropdown", Dropdown(c, ((System.Collections.IEnumerable)Get(c, field + "Options")).Cast<object>().Select(o => o.ToString()).ToArray()));
                }
                Set(c, "platformOrdering", Dropdown(c, ((System.Collections.IEnumerable)Get(c, "platformOrderingOptions")).Cast<object>().Select(o => o.ToString()).ToArray()));
                foreach (string field in new[] { "masterVolumeSlider", "uiVolumeSlider", "alertsVolumeSlider", "musicVolumeSlider", "ambientVolumeSlider", "voiceVolumeSlider" })
                {
                    Set(c, field, Slider(c, -80f, 0f, false));
                }
                Set(c, "uIScaleSlider", Slider(c, 15f, 100f, false));
                Set(c, "connectorSearchLimit", Slider(c, 10f, 200f, true));
                Set(c, "lodZoomTreshold", Slider(c, 1400f, 5000f, false));
            }),
            // Mirror: a networked component carries its NetworkIdentity beside it.
            (typeof(Multiplayer.Controllers.NetworkServerController), c => c.gameObject.AddComponent<Mirror.NetworkIdentity>()),
            (typeof(Multiplayer.Controllers.NetworkClientController), c => c.gameObject.AddComponent<Mirror.NetworkIdentity>()),
            // The contract lists' item prefabs (each with its train stops) are prefab assets, not objects of the scene.
            (typeof(Game.Hud.Contracts.ActiveContractsPanel), c => Set(c, "activeContractItem", PrefabFor(typeof(Game.Hud.Contracts.ActiveContractItem)))),
            (typeof(Game.Hud.Contracts.OfferedContractsPanel), c => Set(c, "offeredContractItem", PrefabFor(typeof(Game.Hud.Contracts.OfferedContractItem)))),
            (typeof(Game.Hud.Contracts.EditorContractsPanel), c => Set(c, "editorContractItem", PrefabFor(typeof(Game.Hud.Contracts.EditorContractItem)))),
            // The info panels' three containers (on the left, on the right, on the board), each with a prefab for each kind
            // of info panel: the view and the draggable panel that InfoPanelView.Init finds beside it (see NestedParts).
            (typeof(Game.Hud.InGame.PanelControllers.InfoPanelsController), c =>
            {
                List<Game.Hud.InGame.InfoPanel.InfoPanelView> prefabs = typeof(Controllers).Assembly.GetTypes()
                    .Where(t => typeof(Game.Hud.InGame.InfoPanel.InfoPanelView).IsAssignableFrom(t) && !t.IsAbstract)
                    .Select(t => (Game.Hud.InGame.InfoPanel.InfoPanelView)Prefab(t.Name, false, NestedParts.First(p => p.View.IsAssignableFrom(t)).Beside.Prepend(t).ToArray()).GetComponent(t)).ToList();
                foreach (var (field, location) in new[] { ("infoPanelsContainerLeft", Game.Hud.InGame.InfoPanel.InfoPanelModel.PanelLocation.Left), ("infoPanelsContainerRight", Game.Hud.InGame.InfoPanel.InfoPanelModel.PanelLocation.Right), ("infoPanelsContainerBoard", Game.Hud.InGame.InfoPanel.InfoPanelModel.PanelLocation.Board) })
                {
                    Component container = Child(c.gameObject, typeof(Game.Hud.InGame.InfoPanel.InfoPanelsContainer)).GetComponent<Game.Hud.InGame.InfoPanel.InfoPanelsContainer>();
                    Set(container, "panelsAnchor", location);
                    Set(container, "infoPanelPrefabs", prefabs);
                    Set(c, field, container);
                }
            }),
        };

        // What the saved prefabs hold beyond blank objects: set on each of their objects of the type.
        private static readonly (Type Type, Action<Component> Set)[] PrefabParts =
        {
            (typeof(Game.Hud.StationSignUi), c => c.gameObject.AddComponent<Game.Hud.BoardViewJuice>()),
            // A saved renderer carries its material asset (blank here: no art).
            (typeof(Renderer), c => ((Renderer)c).sharedMaterial ??= new Material((Shader)null) { name = c.name }),
            // A board icon pops in (its juice), sorts as a group and is clicked through its collider, all beside it.
            (typeof(Game.GameIcons.GameIcon), c =>
            {
                c.gameObject.AddComponent<Game.Hud.GameIconSpawnJuice>();
                c.gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
                c.gameObject.AddComponent<BoxCollider2D>();
            }),
            // A train's stop list inside a prefab sits in a scroll view: Scroll View (ScrollRect) > Viewport (mask) > the list.
            // The parts the list orders among its stops sit in the stops' holder.
            (typeof(Game.Hud.Schedule.TrainStops), c =>
            {
                foreach (string part in new[] { "previousInstanceSection", "finishToSinkIcon", "finishToCoachYardIcon", "nextInstanceSection" })
                {
                    (Get(c, part) is GameObject go ? go.transform : ((Component)Get(c, part)).transform).SetParent((Transform)Get(c, "trainStopsHolder"), false);
                }
                if (c.transform.parent == null)
                {
                    return;
                }
                GameObject view = Child(c.transform.parent.gameObject, typeof(UnityEngine.UI.ScrollRect));
                GameObject viewport = Child(view, typeof(UnityEngine.UI.RectMask2D));
                c.transform.SetParent(viewport.transform, false);
                view.GetComponent<UnityEngine.UI.ScrollRect>().content = (RectTransform)c.transform;
            }),
            // The building items sit in a scroll view: Scroll View (ScrollRect) > Viewport (mask) > the items' holder.
            (typeof(UIElements.BuildingButtonsView), c =>
            {
                UnityEngine.UI.ScrollRect view = (UnityEngine.UI.ScrollRect)Get(c, "buildingItemsScrollRect");
                RectTransform holder = (RectTransform)Get(c, "buildingsItemsHolder");
                holder.SetParent(Child(view.gameObject, typeof(UnityEngine.UI.RectMask2D)).transform, false);
                view.content = holder;
            }),
            // The shunting queue bar's train stops sit in a scroll view: Scroll View (ScrollRect) > Viewport (mask) > the holder.
            (typeof(Game.Hud.InGame.BottomBar.Variants.ShuntingQueueFocusBottomBarView), c =>
            {
                UnityEngine.UI.ScrollRect view = (UnityEngine.UI.ScrollRect)Get(c, "trainStopsScrollRect");
                Transform holder = (Transform)Get(c, "trainStopsHolder");
                holder.SetParent(Child(view.gameObject, typeof(UnityEngine.UI.RectMask2D)).transform, false);
                view.content = (RectTransform)holder;
            }),
            // A contract's endless checkbox explains itself in a tooltip beside it.
            (typeof(Game.Hud.InGame.InfoPanel.Variants.ContractDetailView), c => ((Component)Get(c, "endlessCheckbox")).gameObject.AddComponent<Game.Hud.Tooltip>()),
            // The contract editor's train type checkboxes (commuter, urban, intercity, freight, regional) and a vehicle
            // icon for each vehicle code (the font's glyphs are art: blank).
            (typeof(Game.Hud.InGame.InfoPanel.Variants.ContractEditorView), c => Set(c, "trainTypeCheckboxes", FilledChildren<UIElements.CustomCheckbox>(c, 5).ToList())),
            (typeof(Game.Hud.InGame.InfoPanel.TrainVehicleButton), c => Set(c, "vehicleIcons", Enum.GetNames(typeof(Game.Hud.InGame.InfoPanel.Variants.VehicleCode)).Select(n => "").ToList())),
            // An office's configuration picks the office's station.
            (typeof(Game.Building.Office.FocusView.ContractOfficeConfigurationViewBase), c => ((Game.Automation.SelectObject)Get(c, "stationSelector")).Type = Game.Automation.SelectObject.SelectType.Station),
            // The save modal's name field flashes its own image when the name is empty.
            (typeof(Game.Hud.Modals.SaveGameModal), c =>
            {
                TMPro.TMP_InputField field = (TMPro.TMP_InputField)Get(c, "newSaveNameField");
                field.image = field.gameObject.AddComponent<UnityEngine.UI.Image>();
            }),
            // A list of saves sits in a scroll view: Scroll View (ScrollRect) > Viewport (mask) > the saves.
            (typeof(Game.Hud.MainMenu.MapListSaves), c =>
            {
                UnityEngine.UI.ScrollRect view = (UnityEngine.UI.ScrollRect)Get(c, "savesScrollRect");
                RectTransform saves = (RectTransform)Get(c, "saveList");
                saves.SetParent(Child(view.gameObject, typeof(UnityEngine.UI.RectMask2D)).transform, false);
                view.content = saves;
            }),
            // A material for each of the board camera's three levels of detail.
            (typeof(BoardTrackLine), c =>
            {
                BoardTrackLine line = (BoardTrackLine)c;
                (line.TrackMaterial, line.TrackShineMaterial, line.BuyModeTrackMaterial, line.BuyModeTrackShineMaterial) = (Materials(3), Materials(3), Materials(3), Materials(3));
                // Each particle effect emits from a particle system of its own; the build dust, detached when it plays,
                // destroys itself after its particles' lifetime.
                foreach (BoardTrackLine.TrackParticleEffect effect in new[] { line.HighlighteForBuyEffect, line.PossibleToBuyEffect, line.PossibleRouteDestinationEffect })
                {
                    effect.Particles = Child(line.gameObject, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                }
                line.BuildDustEffect.Particles = Child(line.gameObject, typeof(ParticleSystem), typeof(DestroyAfterTime)).GetComponent<ParticleSystem>();
            }),
            // The station info panel's platform checkboxes are navigated (turned off there) through a NavigationUI beside them.
            (typeof(Game.Hud.InGame.InfoPanel.Variants.StationInfoPanelView), c => ((Component)Get(c, "panelSettingsCheckboxPrefab")).gameObject.AddComponent<UIElements.NavigationUI>()),
            // An options page's key-bind row: a row for each control scheme holding its rebind and composite rebind buttons,
            // its own reset and remove buttons and texts, the cancel action of the game's asset, the UI table for the
            // action's name with English to fall back on.
            (typeof(Game.Hud.Options.RebindActionUI), c =>
            {
                foreach (string scheme in new[] { "Keyboard", "Xbox", "Playstation", "Gamepad" })
                {
                    GameObject row = (GameObject)Get(c, "m_ActionKeybind" + scheme);
                    Set(c, "m_RebindAction" + scheme, Child(row, typeof(UIElements.NormalButton)).GetComponent<UIElements.NormalButton>());
                    Set(c, "m_RebindActionComposite" + scheme, Child(row, typeof(UIElements.NormalButton)).GetComponent<UIElements.NormalButton>());
                }
                foreach (string field in new[] { "m_ResetBindingOverrideButton", "m_RemoveBindingButton" })
                {
                    Set(c, field, Child(c.gameObject, typeof(UIElements.NormalButton)).GetComponent<UIElements.NormalButton>());
                }
                foreach (string field in new[] { "m_ActionLabel", "m_BindingText" })
                {
                    Set(c, field, Child(c.gameObject, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
                }
                Set(c, "m_RebindText", Child((GameObject)Get(c, "m_RebindOverlay"), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
                Set(c, "m_CancelRebindAction", UnityEngine.InputSystem.InputActionReference.Create(InputActionsAsset.FindAction("UIEvents/Cancel")));
                Set(c, "m_StringTable", new LocalizedStringTable("UI"));
                Set(c, "m_FallbackLocale", UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales.First(l => l.Identifier.Code == "en"));
            }),
            // A star bar's three thresholds (stars at three values), each with its own texts, marks, stars and particles.
            (typeof(StarRewardBar), c =>
            {
                FieldInfo field = c.GetType().GetField("starThresholds", BindingFlags.Instance | BindingFlags.NonPublic);
                System.Collections.IList stars = (System.Collections.IList)Activator.CreateInstance(field.FieldType);
                Type star = field.FieldType.GetGenericArguments()[0];
                for (int i = 0; i < 3; i++)
                {
                    object threshold = Activator.CreateInstance(star);
                    foreach (FieldInfo part in star.GetFields().Where(p => typeof(Object).IsAssignableFrom(p.FieldType)))
                    {
                        GameObject go = new GameObject(part.Name, typeof(RectTransform));
                        go.transform.SetParent(c.transform, false);
                        part.SetValue(threshold, part.FieldType == typeof(GameObject) ? go : go.GetComponent(part.FieldType) ?? go.AddComponent(part.FieldType));
                    }
                    stars.Add(threshold);
                }
                field.SetValue(c, stars);
            }),
            // The rush hour screen lists the unlocked build items in their section of its content (shown once set).
            (typeof(VictoryScreenRushHour), c =>
            {
                GameObject section = (GameObject)Get(c, "unlockedBuildItemsSection");
                section.transform.SetParent(((VictoryScreenRushHour)c).Content.transform, false);
                ((Component)Get(c, "unlockedBuildItemList")).transform.SetParent(section.transform, false);
            }),
            // The unlock popup's station sign sits in a row of its own in the content, which the popup shows for a
            // transport demand only.
            (typeof(Game.Hud.Notification.UnlockPopup), c =>
            {
                ((Component)Get(c, "station")).transform.SetParent(Holder(((Game.Hud.Notification.UnlockPopup)c).Content, "Station Row"), false);
            }),
            // A perpetual circuit sits 24 units beside its signal; its small (building mode) collider is its own one, on
            // the signal's point.
            (typeof(BoardPerpetualCircuit), c =>
            {
                BoxCollider2D small = Child(c.gameObject, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
                (small.offset, small.size) = (new Vector2(24f * Mathf.Cos(1.35f), 24f * Mathf.Sin(1.35f)), new Vector2(16f, 16f));
                Set(c, "smallCollider", small);
            }),
            // A shunting circuit sits 38.4 units behind its signal (turned to face it); its collider reaches the signal.
            (typeof(BoardShuntingCircuit), c =>
            {
                BoxCollider2D box = (BoxCollider2D)typeof(Game.Placeables.Items.BuildableBoardPlaceable<ShuntingCircuit>).GetField("boxCollider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);
                (box.offset, box.size) = (new Vector2(19.2f, 0f), new Vector2(64f, 24f));
            }),
            // A sensor sits beside its track; its collider reaches from it to the track's point where it was built.
            (typeof(BoardTrackAccessory), c =>
            {
                BoardTrackAccessory accessory = (BoardTrackAccessory)c;
                (accessory.Collider.offset, accessory.Collider.size) = (new Vector2(0f, -accessory.SensorYOffset / 2f), new Vector2(32f, Mathf.Abs(accessory.SensorYOffset) + 32f));
            }),
            // The arrival sensor's view picks a signal and a station with two pickers of its own (each field has its own).
            (typeof(Game.FocusViews.ArrivalSensor.ArrivalSensorConfigurationView), c => ((Game.Automation.SelectObject)Get(c, "stationSelector")).Type = Game.Automation.SelectObject.SelectType.Station),
            // An arrival platform's entry carries the platform's indicator view.
            (typeof(Game.FocusViews.ArrivalSensor.ArrivalPlatformConfigurationView), c => FilledChildren<Game.Placeables.Items.PlatformIndicatorView>(c, 1)),
            // A sprite slot for each level of detail; the art is missing, so the slots stay empty.
            (typeof(Game.BoardPoint), c => ((Game.BoardPoint)c).Sprites = new Sprite[3]),
            (typeof(Game.Placeables.ILodSpriteHolder), c => SerializedFields(c.GetType()).FirstOrDefault(f => f.Name == "sprites")?.SetValue(c, new Sprite[3])),
            (typeof(BoardSemaphore), c =>
            {
                BoardSemaphore semaphore = (BoardSemaphore)c;
                (semaphore.AutoSemaphoreSprite, semaphore.ShuntingSemaphoreSprite, semaphore.NotActingSemaphoreSprite, semaphore.ManualSemaphoreSprite) = (new Sprite[3], new Sprite[3], new Sprite[3], new Sprite[3]);
            }),
            // A vehicle's train is set when the train takes the vehicle: the saved vehicle has none. The vehicle is a body
            // whose collider, as long as a vehicle's piece of the train and narrower than the tracks' spacing, touches other trains.
            (typeof(BoardVehicle), c =>
            {
                BoardVehicle vehicle = (BoardVehicle)c;
                vehicle.ParentTrain = null;
                vehicle.gameObject.AddComponent<Rigidbody2D>();
                vehicle.ClickCollider.size = new Vector2(TrainMetrics.PieceLength, 16f);
                (vehicle.SpriteLoco, vehicle.SpriteLocoShunting, vehicle.SpritePassenger, vehicle.SpriteCargo) = (new Sprite[3], new Sprite[3], new Sprite[3], new Sprite[3]);
            }),
            // A task's list of subtasks makes its rows from a row prefab (an asset, not a row of its own).
            (typeof(Game.Tasks.Visuals.SubTaskPanel), c =>
            {
                Object.DestroyImmediate(((Component)Get(c, "SubTaskPanelItem")).gameObject);
                Set(c, "SubTaskPanelItem", PrefabFor(typeof(Game.Tasks.Visuals.SubTaskPanelItem)));
            }),
            // A picker's selection calls its view back, as the event saved on the picker does.
            (typeof(Game.Building.RoutingSensor.FocusView.RoutingSensorConfigurationView), c => OnSelection(c, "signalSelector", ((Game.Building.RoutingSensor.FocusView.RoutingSensorConfigurationView)c).SignalSelected)),
            (typeof(Game.Building.RelaySensor.FocusView.RelaySensorConfigurationView), c => OnSelection(c, "signalSelector", ((Game.Building.RelaySensor.FocusView.RelaySensorConfigurationView)c).SignalSelected)),
            (typeof(Game.Building.Office.FocusView.ContractOfficeConfigurationViewBase), c => OnSelection(c, "stationSelector", ((Game.Building.Office.FocusView.ContractOfficeConfigurationViewBase)c).StationSelected)),
            // A contract's accept button accepts it; the contract editor's (its contract detail's) accepts the edited contract, as the events saved on them do.
            (typeof(Game.Hud.InGame.InfoPanel.Variants.ContractDetailView), c =>
            {
                if (c.GetComponentInParent<Game.Hud.InGame.InfoPanel.Variants.ContractEditorView>() == null)
                {
                    OnClick(c, "acceptButton", ((Game.Hud.InGame.InfoPanel.Variants.ContractDetailView)c).AcceptClicked);
                }
            }),
            (typeof(Game.Hud.InGame.InfoPanel.Variants.ContractEditorView), c => OnClick((Component)Get(c, "contractDetailView"), "acceptButton", ((Game.Hud.InGame.InfoPanel.Variants.ContractEditorView)c).AcceptedClicked)),
            (typeof(Game.FocusViews.ArrivalSensor.ArrivalSensorConfigurationView), c =>
            {
                OnSelection(c, "signalSelector", ((Game.FocusViews.ArrivalSensor.ArrivalSensorConfigurationView)c).SignalSelected);
                OnSelection(c, "stationSelector", ((Game.FocusViews.ArrivalSensor.ArrivalSensorConfigurationView)c).StationSelected);
            }),
            (typeof(Game.Hud.InGame.ConfigurationPanel.AutomatedContractsManagerPanelView), c => OnSelection(c, "mandatoryStationSelector", ((Game.Hud.InGame.ConfigurationPanel.AutomatedContractsManagerPanelView)c).MandatoryStationSelected)),
            // A modal's buttons call it back, as the events saved on them do.
            (typeof(Game.Hud.Modals.GenericModal), c =>
            {
                OnClick(c, "firstButton", ((Game.Hud.Modals.GenericModal)c).FirstButtonClicked);
                OnClick(c, "secondButton", ((Game.Hud.Modals.GenericModal)c).SecondButtonClicked);
            }),
            (typeof(Game.Hud.Modals.GameOverModal), c =>
            {
                OnClick(c, "restartButton", ((Game.Hud.Modals.GameOverModal)c).RestartClicked);
                OnClick(c, "loadLastSaveButton", ((Game.Hud.Modals.GameOverModal)c).LoadLastSaveClicked);
            }),
            // The map offer's answers close it (and resume the clock) before the answers that its Show adds.
            (typeof(Game.Hud.Modals.PlayMapModal), c =>
            {
                OnClick(c, "yesButton", ((Game.Hud.Modals.PlayMapModal)c).Hide);
                OnClick(c, "noButton", ((Game.Hud.Modals.PlayMapModal)c).Hide);
            }),
            // A build button's click activates its item, as the event saved on the button does.
            (typeof(UIElements.BuildButton), c => UnityEditor.Events.UnityEventTools.AddPersistentListener(((UIElements.BuildButton)c).OnClick, ((UIElements.BuildButton)c).ButtonClicked)),
        };

        // Prefabs served by address: address, then the game's components on the prefab's root (board view, builder,
        // bulldozer). The first prefab carrying a type also serves the prefab fields of that type (GameBoard.TrackPrefab...).
        private static readonly (string Address, Type[] Components)[] AddressedPrefabs =
        {
            ("Assets/Prefabs/Track Prefab.prefab", new[] { typeof(BoardTrack), typeof(TrackBuilder), typeof(TrackBulldozer), typeof(Game.BoardObjectAnimator) }),
            ("Assets/Prefabs/Switch Prefab.prefab", new[] { typeof(BoardSwitch) }),
            ("Assets/Prefabs/Sink Prefab.prefab", new[] { typeof(BoardSink) }),
            ("Assets/Prefabs/Sink Entry Prefab.prefab", new[] { typeof(BoardSinkEntry) }),
            ("Assets/Prefabs/Tunnel Portal Prefab.prefab", new[] { typeof(BoardTunnelPortal), typeof(TunnelBuilder), typeof(TunnelBulldozer), typeof(BoxCollider2D) }),
            ("Assets/Prefabs/Tunnel.prefab", new[] { typeof(BoardTunnel) }),
            ("Assets/Prefabs/Wall Prefab.prefab", new[] { typeof(BoardWall), typeof(WallBuilder), typeof(WallBulldozer), typeof(WallCollider) }),
            ("Assets/Prefabs/Manual Semaphore Prefab.prefab", new[] { typeof(BoardSemaphore), typeof(ManualSignalBuilder), typeof(SignalBulldozer) }),
            ("Assets/Prefabs/Auto Semaphore Prefab.prefab", new[] { typeof(BoardSemaphore), typeof(AutoSignalBuilder), typeof(SignalBulldozer) }),
            ("Assets/Prefabs/AutoBlock Prefab.prefab", new[] { typeof(BoardAutoBlock), typeof(AutoBlockBuilder), typeof(AutoBlockBulldozer) }),
            ("Assets/Prefabs/Station Sign Prefab.prefab", new[] { typeof(StationSign), typeof(StationBuilder), typeof(StationBulldozer), typeof(Game.BoardObjectAnimator) }),
            ("Assets/Prefabs/Platform Prefab.prefab", new[] { typeof(BoardPlatform), typeof(PlatformBuilder), typeof(PlatformBulldozer) }),
            ("Assets/Prefabs/Shunting Circuit Prefab.prefab", new[] { typeof(BoardShuntingCircuit), typeof(ShuntingCircuitBuilder), typeof(ShuntingCircuitBulldozer) }),
            ("Assets/Prefabs/Perpetual Circuit Prefab.prefab", new[] { typeof(BoardPerpetualCircuit), typeof(PerpetualCircuitBuilder), typeof(PerpetualCircuitBulldozer) }),
            ("Assets/Prefabs/Coach Yard Entry Prefab.prefab", new[] { typeof(BoardCoachYardEntry), typeof(CoachYardBuilder), typeof(CoachYardBulldozer) }),
            ("Assets/Prefabs/Coach Yard Prefab.prefab", new[] { typeof(BoardCoachYard) }),
            ("Assets/Prefabs/Maintenance Depot Entry Prefab.prefab", new[] { typeof(BoardMaintenanceDepotEntry), typeof(MaintenanceDepotBuilder), typeof(MaintenanceDepotBulldozer) }),
            ("Assets/Prefabs/Maintenance Depot Prefab.prefab", new[] { typeof(BoardMaintenanceDepot) }),
            ("Assets/Prefabs/Building/RelaySensor/Relay Sensor.prefab", new[] { typeof(BoardRelaySensor), typeof(RelaySensorBuilder), typeof(RelaySensorBulldozer) }),
            ("Assets/Prefabs/Automation/Arrival Sensor Prefab.prefab", new[] { typeof(BoardArrivalSensor), typeof(ArrivalSensorBuilder), typeof(ArrivalSensorBulldozer) }),
            ("Assets/Prefabs/Automation/Departure Sensor Prefab.prefab", new[] { typeof(BoardDepartureSensor), typeof(DepartureSensorBuilder), typeof(DepartureSensorBulldozer) }),
            ("Assets/Prefabs/Automation/Routing Sensor Prefab.prefab", new[] { typeof(BoardRoutingSensor), typeof(RoutingSensorBuilder), typeof(RoutingSensorBulldozer) }),
            ("Assets/Prefabs/Building/StablingSensor/Stabling Sensor.prefab", new[] { typeof(BoardStablingSensor), typeof(StablingSensorBuilder), typeof(StablingSensorBulldozer) }),
            ("Assets/Prefabs/Building/ShuntingSensor/Shunting Sensor.prefab", new[] { typeof(BoardShuntingSensor), typeof(ShuntingSensorBuilder), typeof(ShuntingSensorBulldozer) }),
            ("Assets/Prefabs/Building/ShuntingTrack/Shunting Track.prefab", new[] { typeof(BoardShuntingTrack), typeof(ShuntingTrackBuilder), typeof(ShuntingTrackBulldozer) }),
            ("Assets/Prefabs/Building/SurveyOffice/Survey Office Prefab.prefab", new[] { typeof(BoardSurveyOffice), typeof(SurveyOfficeBuilder), typeof(SurveyOfficeBulldozer) }),
            ("Assets/Prefabs/Building/DispatcherOffice/Dispatcher Office Prefab.prefab", new[] { typeof(BoardDispatcherOffice), typeof(DispatcherOfficeBuilder), typeof(DispatcherOfficeBulldozer) }),
            ("Assets/Prefabs/Building/ConductorOffice/Conductor Office Prefab.prefab", new[] { typeof(BoardConductorOffice), typeof(ConductorOfficeBuilder), typeof(ConductorOfficeBulldozer) }),
            ("Assets/Prefabs/Building/SchedulerOffice/Scheduler Office Prefab.prefab", new[] { typeof(BoardSchedulerOffice), typeof(SchedulerOfficeBuilder), typeof(SchedulerOfficeBulldozer) }),
            ("Assets/Prefabs/Train Prefab.prefab", new[] { typeof(BoardTrain), typeof(BoardTrainSounds) }),
            // The general bottom bar lists the upcoming trains (each entry made from its item prefab).
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/General Bottom Bar.prefab", new[] { typeof(Game.Placeables.Items.BoardPlaceable), typeof(Game.Hud.Schedule.UpcomingTrains) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Train Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.TrainBottomBarView) }),
            ("Assets/Prefabs/Placeables/Game Icons/Offered Contracts View.prefab", new[] { typeof(Game.Placeables.Items.Contracts.OfferedContractsView) }),
            ("Placeables/Context Actions Cursor.prefab", new[] { typeof(Game.Hud.ContextActions.ContextActionsCursorView) }),
            ("Placeables/Construction Cursor.prefab", new[] { typeof(Game.Board.Build.ConstructionCursor) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Building Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.BuildingBottomBarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Hints Bottom Bar.prefab", new[] { typeof(Game.Placeables.Items.BoardPlaceable) }),
            ("Assets/Mods/EndlessHints/Prefabs/Welcome Hint Message.prefab", new[] { typeof(Mods.EndlessHints.Hints.WelcomeHintMessage) }),
            ("Placeables/Game Icons/Waiting Train Icon.prefab", new[] { typeof(Game.GameIcons.WaitingTrain.WaitingTrainIcon) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/System Upgrades Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.SystemUpgradesBottomBarView) }),
            ("Assets/Prefabs/Building/Waypoint/Waypoint.prefab", new[] { typeof(Game.Building.Waypoint.BoardWaypoint), typeof(Game.Building.Waypoint.WaypointBuilder), typeof(Game.Building.Waypoint.WaypointBulldozer) }),
        };

        // Views served by address only (focus views, panels, icons, board marks, hint messages): the view that the
        // placeable casts itself to in SetPlaceable or that the caller GetComponent<>s; an info panel also carries its
        // MovableBoardPlaceable and the DraggableInfoPanelView (with a title bar where its view looks one up) that
        // InfoPanelView.Init finds beside it. They serve no prefab field by type: such a field is the object's own part.
        private static readonly (string Address, Type[] Components)[] ViewPrefabs =
        {
            ("Assets/Mods/MusicPlayer/Music Mixer Info Panel.prefab", new[] { typeof(Game.Placeables.Items.MovableBoardPlaceable), typeof(Mods.MusicPlayer.MusicPlayerPanelView), typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Info Panels/Station Info Panel.prefab", new[] { typeof(Game.Placeables.Items.MovableBoardPlaceable), typeof(Game.Hud.InGame.InfoPanel.Variants.StationInfoPanelView), typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Contract Detail View.prefab", new[] { typeof(Game.Placeables.Items.MovableBoardPlaceable), typeof(Game.Hud.InGame.InfoPanel.Variants.ContractDetailView), typeof(Game.Hud.InGame.InfoPanel.DraggableInfoPanelView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Station Visit Indicator View.prefab", new[] { typeof(Game.Placeables.Items.StationVisitIndicatorView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Waypoint Visit Indicator View.prefab", new[] { typeof(Game.Placeables.Items.WaypointVisitIndicatorView) }),
            ("Assets/Prefabs/Placeables/Platform Indicator.prefab", new[] { typeof(Game.Placeables.Items.PlatformIndicatorView) }),
            ("Placeables/Rectangle.prefab", new[] { typeof(Game.Placeables.Items.BoardRectanglePlaceable) }),
            ("Placeables/Sprite Placeable.prefab", new[] { typeof(Game.Placeables.Items.BoardSpritePlaceable) }),
            ("Assets/Prefabs/UI/Board/Visit Timeline View.prefab", new[] { typeof(Game.Hud.Schedule.VisitTimelineView) }),
            ("Assets/Prefabs/UI/Board/Train Timeline View.prefab", new[] { typeof(Game.Hud.Schedule.TrainTimelineView) }),
            ("Assets/Prefabs/UI/Board/Contract Timeline View.prefab", new[] { typeof(Game.Hud.Schedule.ContractTimelineView) }),
            ("Assets/Prefabs/UI/Board/Timeline Intermission View.prefab", new[] { typeof(Game.Placeables.Items.TimelineIntermissionView) }),
            ("Assets/Prefabs/UI/Board/Multi Timelines View.prefab", new[] { typeof(Game.Placeables.Items.MultiTimelinesView) }),
            ("Placeables/Game Icons/Missing Signal Icon.prefab", new[] { typeof(Game.GameIcons.MissingSignal.MissingSignalIcon) }),
            ("Placeables/Game Icons/Incoming Service Loco Icon.prefab", new[] { typeof(Game.GameIcons.IncomingServiceLoco.IncomingServiceLocoIcon) }),
            ("Placeables/Game Icons/Offered Contract Icon.prefab", new[] { typeof(Game.GameIcons.OfferedContract.OfferedContractIconView) }),
            ("Placeables/Game Icons/Train Reuse Confirmation icon.prefab", new[] { typeof(Game.GameIcons.TrainReuseConfirmationIcon.TrainReuseConfirmationIcon) }),
            ("Placeables/Game Icons/Custom Contract Icon.prefab", new[] { typeof(Game.GameIcons.CustomContract.CustomContractIconView) }),
            // The reward icon grows with the zoom as it flies, has a tooltip and gives click juice, all beside itself.
            ("Placeables/Game Icons/Train Reward Icon.prefab", new[] { typeof(Game.GameIcons.TrainReward.TrainRewardIcon), typeof(Game.Hud.ScaleWithZoom), typeof(Game.Hud.Tooltip), typeof(Game.Hud.ButtonJuice) }),
            ("Placeables/Game Icons/Demand Icon.prefab", new[] { typeof(Game.GameIcons.Demand.DemandIcon) }),
            ("Placeables/Game Icons/Incident Marker.prefab", new[] { typeof(Game.GameIcons.GameIcon) }),
            // The task icon on the board: its hover collider beside it (the icon takes it in Awake and turns it on and off
            // as it shows and hides its panel).
            ("Placeables/Task Icon.prefab", new[] { typeof(Game.Tasks.Visuals.TaskBoardIcon), typeof(BoxCollider2D) }),
            ("Placeables/Context Actions Hint.prefab", new[] { typeof(Game.Hud.ContextActions.ContextActionsHintView) }),
            ("Assets/Prefabs/Placeables/Building/Track To Build View.prefab", new[] { typeof(Game.Building.Track.TrackToBuildView) }),
            ("Assets/Prefabs/Placeables/Building/Tunnel To Build View.prefab", new[] { typeof(Game.Building.Tunnel.TunnelToBuildView) }),
            ("Assets/Prefabs/Placeables/Building/Wall To Build View.prefab", new[] { typeof(Game.Building.Wall.WallToBuildView) }),
            ("Assets/Prefabs/Placeables/Building/Builder Connector View.prefab", new[] { typeof(Game.Building.Connector.BuilderConnectorView) }),
            ("Assets/Prefabs/Building/Track Endpoint Mark.prefab", new[] { typeof(Game.Building.Connector.EndpointMark) }),
            ("Assets/Prefabs/Building/Wall Endpoint Mark.prefab", new[] { typeof(Game.Building.Connector.EndpointMark) }),
            ("Assets/Prefabs/Building/Connector Endpoint Mark.prefab", new[] { typeof(Game.Building.Connector.EndpointMark) }),
            ("Assets/Prefabs/Placeables/Focus Views/Waypoint Configuration View.prefab", new[] { typeof(Game.Building.Waypoint.WaypointConfigurationView) }),
            ("Assets/Prefabs/UI/Blocks/Node Panel/Semaphore Detail.prefab", new[] { typeof(Game.Hud.Detail.NodePanel.SemaphoreDetail) }),
            ("Assets/Prefabs/UI/Blocks/Node Panel/Tunnel Details Panel.prefab", new[] { typeof(Game.Hud.Detail.NodePanel.TunnelDetail) }),
            ("Assets/Prefabs/Building/SurveyOffice/Travel Demands View.prefab", new[] { typeof(Game.Building.SurveyOffice.TransportDemandsView) }),
            ("Assets/Prefabs/Building/RelaySensor/Configurable Route View.prefab", new[] { typeof(Game.Building.RelaySensor.FocusView.ConfigurableRouteView) }),
            ("Assets/Prefabs/Building/RelaySensor/Relay Sensor Configuration View.prefab", new[] { typeof(Game.Building.RelaySensor.FocusView.RelaySensorConfigurationView) }),
            ("Assets/Prefabs/Building/ConductorOffice/Conductor Office Configuration View.prefab", new[] { typeof(Game.Building.ConductorOffice.FocusView.ConductorOfficeConfigurationView) }),
            ("Assets/Prefabs/Building/DispatcherOffice/Dispatcher Office Configuration View.prefab", new[] { typeof(Game.Building.DispatcherOffice.FocusView.DispatcherOfficeConfigurationView) }),
            ("Assets/Prefabs/Building/SchedulerOffice/Scheduler Office Configuration View.prefab", new[] { typeof(Game.Building.SchedulerOffice.FocusView.SchedulerOfficeConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting Sensor/Shunting Sensor Configuration View.prefab", new[] { typeof(Game.Building.ShuntingSensor.FocusView.ShuntingSensorConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting Sensor/Shunting Rule View.prefab", new[] { typeof(Game.Building.ShuntingSensor.FocusView.ShuntingRuleView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting Sensor/Shunting Rule Point View.prefab", new[] { typeof(Game.Building.ShuntingSensor.FocusView.ShuntingRulePointView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Stabling Sensor/Stabling Sensor Configuration View.prefab", new[] { typeof(Game.Building.StablingSensor.FocusView.StablingSensorConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Stabling Sensor/Stabling Rule View.prefab", new[] { typeof(Game.Building.StablingSensor.FocusView.StablingRuleView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Stabling Sensor/Stabling Sensor Command Queue View.prefab", new[] { typeof(Game.FocusViews.StablingSensor.CommandQueueView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting Track Configuration View.prefab", new[] { typeof(Game.Building.ShuntingTrack.ShuntingTrackConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Routing Sensor/Routing Sensor Configuration View.prefab", new[] { typeof(Game.Building.RoutingSensor.FocusView.RoutingSensorConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Routing Sensor/Route Configuration View.prefab", new[] { typeof(Game.FocusViews.RoutingSensor.RouteConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Routing Sensor/Route Destination View.prefab", new[] { typeof(Game.FocusViews.RoutingSensor.RouteDestinationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Arrival Sensor/Arrival Sensor Configuration View.prefab", new[] { typeof(Game.FocusViews.ArrivalSensor.ArrivalSensorConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Arrival Sensor/Arrival platform Priority View.prefab", new[] { typeof(Game.FocusViews.ArrivalSensor.ArrivalPlatformPriorityView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Arrival Sensor/Arrival Platfrom Configuration View.prefab", new[] { typeof(Game.FocusViews.ArrivalSensor.ArrivalPlatformConfigurationView) }),
            ("Assets/Prefabs/Shunting/Train Shunting Queue View.prefab", new[] { typeof(Game.Shunting.TrainShuntingCommandQueueView) }),
            // A shunting command's view is clicked and hovered through the command view beside it.
            ("Assets/Prefabs/Shunting/Go To Shunting Group Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToShuntingGroup.GoToShuntingGroupShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Shunting/Go To Platform Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToPlatform.GoToPlatformShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Shunting/Detach Loco Shunting Command View.prefab", new[] { typeof(Game.Shunting.DetachLoco.DetachLocoShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Shunting/Attach Loco Shunting Command View.prefab", new[] { typeof(Game.Shunting.AttachLoco.AttachLocoShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Go To Signal Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToSignal.GoToSignalShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Exit Via Sink Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToSignal.GoToSignalShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Reverse Shunting Command View.prefab", new[] { typeof(Game.Shunting.Reverse.ReverseShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Reuse Shunting Command View.prefab", new[] { typeof(Game.Shunting.Reuse.ReuseShuntingCommandView), typeof(Game.Shunting.ShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting Queue/Missing Shunting Circuit View.prefab", new[] { typeof(Game.FocusViews.Placeables.ShuntingQueue.MissingShuntingCircuitView) }),
            ("Assets/Prefabs/TransportDemands/Transport Demand Detail Panel.prefab", new[] { typeof(Game.TransportDemand.TransportDemandDetail) }),
            ("Assets/Prefabs/TransportDemands/Travel Detail Panel.prefab", new[] { typeof(Game.TransportDemand.TravelDetail) }),
            ("Assets/Prefabs/TransportDemands/Travel.prefab", new[] { typeof(Game.TransportDemand.TravelView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Station Visit View.prefab", new[] { typeof(Game.FocusViews.Placeables.StationVisitView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Connector Placeable.prefab", new[] { typeof(Game.FocusViews.Placeables.ConnectorView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Node Point Sprite View.prefab", new[] { typeof(Game.FocusViews.Placeables.NodePointSpriteView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Train Sprite View.prefab", new[] { typeof(Game.FocusViews.Placeables.TrainSpriteView) }),
            ("Assets/Prefabs/Placeables/Train Stop View.prefab", new[] { typeof(Game.FocusViews.Placeables.TrainStopView), typeof(TrainStop), typeof(Game.Hud.StationSignUi) }),
            ("Assets/Prefabs/Placeables/Focus Views/Track Path HDR.prefab", new[] { typeof(Game.FocusViews.Placeables.TrackPathView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Dotted Path View.prefab", new[] { typeof(Game.FocusViews.Placeables.TrackPathView) }),
            ("Assets/Prefabs/Placeables/Onboard UI/Track Path.prefab", new[] { typeof(Game.FocusViews.Placeables.TrackPathView) }),
            ("Assets/Prefabs/Decorations/Path Decoration Prefab.prefab", new[] { typeof(Game.Placeables.Items.BoardPlaceable), typeof(Game.Board.PathDecoration) }),
            ("Assets/Prefabs/Decorations/Highlight Path Decoration Prefab.prefab", new[] { typeof(Game.Board.HighlightPathDecoration) }),
            ("Assets/Prefabs/Placeables/Focus Views/Offered Contract/Contract Leg.prefab", new[] { typeof(Game.Placeables.Items.BoardPlaceable) }),
            ("Assets/Prefabs/Placeables/Focus Views/Offered Contract/Average Speed View.prefab", new[] { typeof(Game.FocusViews.Placeables.OfferedContract.AverageSpeedView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Switch Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.SwitchConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Semaphore Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.SemaphoreConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Tunnel Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.TunnelConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Track Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.TrackConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/AutoBlock Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.AutoBlockConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Coach Yard Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.CoachYardConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Maintenance Depot Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.MaintenanceDepotConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Maintenance Depot/Maintenance Depot Routes Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Configuration.MaintenanceDepotRoutesConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Station/Station Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Stations.StationConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Station/Platform Configuration View.prefab", new[] { typeof(Game.FocusViews.Placeables.Stations.PlatformConfigurationView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Station/Contract Icons.prefab", new[] { typeof(Game.FocusViews.Placeables.Stations.ContractIconsView) }),
            ("Assets/Prefabs/UI/New Blocks/System Upgrades/Happiness Cycle Report.prefab", new[] { typeof(Game.Hud.Score.HappinessCycleReport) }),
            ("Assets/Prefabs/UI/New Blocks/System Upgrades/Experience Cycle Report.prefab", new[] { typeof(Game.Hud.SystemUpgrades.ExperienceCycleReport) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Focus Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.FocusBottomBarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Contract Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.ContractBottomBarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Contract Focus Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.ContractFocusBottomBarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Shunting Queue Focus Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.ShuntingQueueFocusBottomBarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Service Route Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.ServiceRouteFocusBottomBarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Active Contracts Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.ActiveContractsBottomBarView) }),
            // The other contract lists' bars: the bar view that the bottom bar controller looks up on each bar (the game
            // has no variant of its own for them; the active contracts' one adds nothing to the plain bar).
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Offered Contracts Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.ActiveContractsBottomBarView) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Editor Contracts Bottom Bar.prefab", new[] { typeof(Game.Hud.InGame.BottomBar.Variants.ActiveContractsBottomBarView) }),
            // The mod's hint messages: shown as they are; two carry a script of their own.
            ("Assets/Mods/EndlessHints/Prefabs/Recurrent Contract Hint Message.prefab", new[] { typeof(Mods.EndlessHints.Hints.RecurrentContractHintMessage) }),
            ("Assets/Mods/EndlessHints/Prefabs/Tiers Hint Message.prefab", new[] { typeof(Mods.EndlessHints.Hints.TiersHintMessage) }),
            ("Assets/Mods/EndlessHints/Prefabs/Experience Points Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/OneOff Contract Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/Happy Passengers DLC Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/Offered Contracts Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/Trial Train Hint Message.prefab", Type.EmptyTypes),
        };

        // A view that a prefab holds as a nested prefab carries that prefab's other parts beside it (the first entry that
        // applies): a timeline part's train stop view its stop row and station sign, an info panel its draggable panel
        // (with a title bar where the view looks one up), also inside another panel (a contract editor's detail, a
        // visit's station panel).
        private static readonly (Type View, Type[] Beside)[] NestedParts =
        {
            (typeof(Game.FocusViews.Placeables.TrainStopView), new[] { typeof(TrainStop), typeof(Game.Hud.StationSignUi) }),
            // A subtask row's UI task icon is the board task icon's prefab with the UI part beside it.
            (typeof(Game.Tasks.Visuals.TaskUiIcon), new[] { typeof(Game.Tasks.Visuals.TaskBoardIcon), typeof(BoxCollider2D) }),
            (typeof(Game.Hud.InGame.InfoPanel.Variants.StationInfoPanelView), new[] { typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            (typeof(Game.Hud.InGame.InfoPanel.Variants.ExpectDelaysInfoPanelView), new[] { typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            (typeof(Game.Hud.InGame.InfoPanel.Variants.NotificationInfoPanelView), new[] { typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            (typeof(Game.Hud.InGame.InfoPanel.Variants.MaintenanceConditionView), new[] { typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            (typeof(Game.Hud.InGame.InfoPanel.Variants.TasksInfoPanelView), new[] { typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            (typeof(Mods.MusicPlayer.MusicPlayerPanelView), new[] { typeof(Game.Hud.InGame.InfoPanel.InfoPanelWithTitlebarView) }),
            // A contract's visit panel carries its visit view (with the visit's platform toggles) beside it.
            (typeof(Game.FocusViews.Placeables.StationVisitWithTimelineView), new[] { typeof(Game.FocusViews.Placeables.StationVisitView), typeof(Game.Hud.InGame.InfoPanel.DraggableInfoPanelView) }),
            (typeof(Game.Hud.InGame.InfoPanel.InfoPanelView), new[] { typeof(Game.Hud.InGame.InfoPanel.DraggableInfoPanelView) }),
        };

        private static readonly Dictionary<Type, GameObject> prefabsByType = new Dictionary<Type, GameObject>();

        private static UnityEngine.InputSystem.InputActionAsset inputActionsAsset;

        // The game's input actions asset (the .inputactions file its generated class was made from), which the main
        // scene's PlayerInput and the prefabs' action references point at.
        private static UnityEngine.InputSystem.InputActionAsset InputActionsAsset => inputActionsAsset ??= new InputControl.InputActions().asset;

        // The videos that the upgrades and the build items name (Sprites/upgrades/<name>.webm): no art ships, each is a blank clip.
        private static readonly string[] Videos =
        {
            "advanced-arrival-sensor", "advanced-routing-sensor", "auto-accept", "auto-block", "auto-contract-manager-financial", "auto-contract-manager-regional",
            "auto-contract-manager-structural", "auto-reverse", "auto-routing", "coach-yard", "conductor-office", "custom-contracts", "departure-sensor",
            "dispatcher-office", "faster-switch", "freights", "intercity", "loco-coupling", "manual-route-preview", "more-contracts", "more-contracts-2",
            "more-contracts-3", "perpetual-circuit", "platform-management", "platform-sensor", "relay-sensor", "routing-sensor", "shunting-commands",
            "shunting-sensor", "shunting-tracks", "signal-safety", "stabling-sensor", "station-limit-1", "station-limit-2", "station-limit-3",
            "timetable-management", "track-120", "track-200", "track-80", "train-alerts", "tunnel", "urban-transit",
        };

        // A prefab made for a prefab field (an item a list instantiates) serves the prefab fields of its type only: a
        // widget field of that type elsewhere (a checkbox, a toggle) is the object's own.
        private static readonly Dictionary<Type, GameObject> madePrefabs = new Dictionary<Type, GameObject>();

        // The first scene: the Controllers object that SceneController.Awake publishes (with the EventManager and the
        // AnalyticsController that it and its Awake reach), the SceneController with its GoGController, the
        // ModController. --disableMods: the ModController is saved disabled, so its Start (which loads the mods) never runs.
        public static void Register(bool modsEnabled)
        {
            foreach (var (address, components) in AddressedPrefabs)
            {
                Addressables.RegisterAsset(address, Prefab(System.IO.Path.GetFileNameWithoutExtension(address), components));
            }
            foreach (var (address, components) in ViewPrefabs)
            {
                Addressables.RegisterAsset(address, Prefab(System.IO.Path.GetFileNameWithoutExtension(address), false, components));
            }
            foreach (string video in Videos)
            {
                Addressables.RegisterAsset("Sprites/upgrades/" + video + ".webm", new UnityEngine.Video.VideoClip());
            }
            SceneManager.RegisterScene(First, () =>
            {
                new GameObject("Controllers", typeof(RectTransform), typeof(Controllers), typeof(EventManager), typeof(AnalyticsController));
                GameObject boot = new GameObject("SceneController", typeof(RectTransform), typeof(GoGController));
                ModController mods = new GameObject("ModController", typeof(RectTransform)).AddComponent<ModController>();
                mods.enabled = modsEnabled;
                SceneController scene = boot.AddComponent<SceneController>();
                scene.ModController = mods;
                scene.goGController = boot.GetComponent<GoGController>();
                scene.OverrideSceneToLoad = "Default";
            });
            Addressables.RegisterScene(Main, BuildMain);
            Addressables.RegisterScene(Loader, () => new GameObject("Loader", typeof(RectTransform), typeof(LoaderController)));
        }

        public static void LoadFirst()
        {
            SceneManager.LoadNow(First, LoadSceneMode.Single);
        }

        private static void BuildMain()
        {
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            // The scene's interface sits under a canvas.
            GameObject root = new GameObject("Controllers", typeof(RectTransform), typeof(Controllers), typeof(Canvas));
            GameController game = Child(root, typeof(GameController), typeof(CryptoCurrencyWallet), typeof(UnlimitedWallet)).GetComponent<GameController>();
            game.PlayWalletInternal = game.GetComponent<CryptoCurrencyWallet>();
            game.EditorWalletInternal = game.GetComponent<UnlimitedWallet>();
            Child(root, typeof(Game.LevelEditor.EditorController));
            Child(root, typeof(MenuController));
            GameObject camera = Child(root, typeof(Camera), typeof(BoardCamera), typeof(Cinemachine.CinemachineBrain));
            camera.tag = "MainCamera";
            // The camera that draws the illustrations into their render texture: off until an illustration starts.
            GameObject textureCamera = Child(camera, typeof(Camera));
            textureCamera.SetActive(false);
            camera.GetComponent<BoardCamera>().RenderTextureCamera = textureCamera.GetComponent<Camera>();
            Child(root, typeof(InputControl.PlayerInputController), typeof(UnityEngine.InputSystem.PlayerInput)).GetComponent<UnityEngine.InputSystem.PlayerInput>().actions = InputActionsAsset;
            Child(root, typeof(Game.Board.Colors));
            foreach (Type t in MainControllers)
            {
                Child(root, t);
            }
            foreach (var (type, set) in MainSceneParts)
            {
                set(root.GetComponentInChildren(type, true) ?? Child(root, type).GetComponent(type));
            }
            Child(root.GetComponentInChildren<InputControl.PlayerInputController>().gameObject, typeof(Canvas));
            Child(root, typeof(Game.Hud.Detail.DetailPanel));
            Child(root, typeof(Game.Hud.Detail.DetailPanel)).GetComponent<Game.Hud.Detail.DetailPanel>().EditModeDetail = true;
            // Each train enter panel (the train detail's, the overview's train item's) has its own track selector with its
            // eleven track buttons.
            foreach (Game.Hud.Detail.DetailPanel panel in root.GetComponentsInChildren<Game.Hud.Detail.DetailPanel>(true))
            {
                TrackSelector(Part(panel, "TrainDetail"));
                TrackSelector(Part(Part(Part(Part(panel, "OverviewPanel"), "OverviewTrainList"), "TrainItem"), "TrainOverviewEnterGroup"));
            }
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                SetPrefabFields(c);
            }
        }

        // An in-game menu's sub tabs: each page a sub tab with its canvas group and its canvas, and the menu's tab selector.
        // A hidden page stays active with its canvas off (a page is scrolled to an item while it slides in): the first shows.
        private static Game.Hud.MainMenu.SubTabLayer SubTabs(Component menu, IEnumerable<Component> pages)
        {
            Game.Hud.MainMenu.SubTabConfig[] tabs = pages.Select((page, i) =>
            {
                Canvas canvas = page.gameObject.AddComponent<Canvas>();
                canvas.enabled = i == 0;
                return new Game.Hud.MainMenu.SubTabConfig { TabRect = (RectTransform)page.transform, TabGroup = page.gameObject.AddComponent<CanvasGroup>(), TabCanvas = canvas };
            }).ToArray();
            Game.Hud.MainMenu.Pages.TabSelector selector = Child(menu.gameObject, typeof(Game.Hud.MainMenu.Pages.TabSelector)).GetComponent<Game.Hud.MainMenu.Pages.TabSelector>();
            // The selector holds a tab button for each sub tab.
            Set(selector, "tabNames", Children<UIElements.TextButton>(selector, tabs.Length).ToList());
            return new Game.Hud.MainMenu.SubTabLayer { SubTabs = tabs, SubTabSelector = selector };
        }

        // A contracts page and its list panel, whose items sit in the page's scroll view: Scroll View (ScrollRect) >
        // Viewport (mask) > the items.
        private static Component ContractsPage(GameObject parent, Type pageType, string panelField, Type panelType)
        {
            Component page = Child(parent, pageType).GetComponent(pageType);
            Component panel = Child(page.gameObject, panelType).GetComponent(panelType);
            UnityEngine.UI.ScrollRect view = Child(panel.gameObject, typeof(UnityEngine.UI.ScrollRect)).GetComponent<UnityEngine.UI.ScrollRect>();
            view.content = Holder(Child(view.gameObject, typeof(UnityEngine.UI.RectMask2D)), "Items");
            Set(panel, "ItemList", view.content);
            Set(panel, "itemScrollRect", view);
            Set(page, "scrollRect", view);
            Set(page, panelField, panel);
            return page;
        }

        private static UnityEngine.Playables.PlayableDirector Timeline(Component owner, string name, params Action[] signals)
        {
            GameObject go = Child(owner.gameObject, typeof(UnityEngine.Playables.PlayableDirector), typeof(TimelineSignals));
            go.name = name;
            UnityEngine.Playables.PlayableDirector director = go.GetComponent<UnityEngine.Playables.PlayableDirector>();
            director.extrapolationMode = UnityEngine.Playables.DirectorWrapMode.Hold;
            (go.GetComponent<TimelineSignals>().Director, go.GetComponent<TimelineSignals>().Signals) = (director, signals);
            return director;
        }

        // The component's texts: each an entry of the UI table named after its field.
        private static void UiTexts(Component c)
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => f.FieldType == typeof(Utils.CachedLocalizedString)))
            {
                f.SetValue(c, new Utils.CachedLocalizedString("UI", f.Name));
            }
        }

        private static object Get(Component c, string field)
        {
            return c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(c);
        }

        private static void Set(Component c, string field, object value)
        {
            c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(c, value);
        }

        private static void OnSelection(Component c, string selector, UnityEngine.Events.UnityAction call)
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(((Game.Automation.SelectObject)Get(c, selector)).OnSelection, call);
        }

        private static void OnClick(Component c, string button, UnityEngine.Events.UnityAction call)
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(((UIElements.CustomButton)Get(c, button)).OnClick, call);
        }

        private static T[] Children<T>(Component parent, int count) where T : Component
        {
            return Enumerable.Range(0, count).Select(i => Child(parent.gameObject, typeof(T)).GetComponent<T>()).ToArray();
        }

        private static TMPro.TMP_Dropdown Dropdown(Component parent, params string[] options)
        {
            TMPro.TMP_Dropdown dropdown = Child(parent.gameObject, typeof(TMPro.TMP_Dropdown)).GetComponent<TMPro.TMP_Dropdown>();
            dropdown.AddOptions(options.Select(o => new TMPro.TMP_Dropdown.OptionData(o)).ToList());
            return dropdown;
        }

        private static UnityEngine.UI.Slider Slider(Component parent, float min, float max, bool wholeNumbers)
        {
            UnityEngine.UI.Slider slider = Child(parent.gameObject, typeof(UnityEngine.UI.Slider)).GetComponent<UnityEngine.UI.Slider>();
            Set(slider, "m_WholeNumbers", wholeNumbers);
            (slider.minValue, slider.maxValue) = (min, max);
            return slider;
        }

        // Children made by a prefab part, their own references filled as the prefab's are.
        private static T[] FilledChildren<T>(Component parent, int count) where T : Component
        {
            T[] children = Children<T>(parent, count);
            foreach (T child in children)
            {
                Fill(child.gameObject);
            }
            return children;
        }

        private static Material[] Materials(int count)
        {
            return Enumerable.Range(0, count).Select(i => new Material((Shader)null)).ToArray();
        }

        // A part of the owner held by the field: an object of its own under the owner.
        private static Component Part(Component owner, string field)
        {
            Type type = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FieldType;
            Component part = Child(owner.gameObject, type).GetComponent(type);
            Set(owner, field, part);
            return part;
        }

        private static void TrackSelector(Component owner)
        {
            Children(Part(Part(owner, "TrainEnterPanel"), "TrackSelector"), 11, typeof(UIElements.MultiTargetButton), typeof(Game.Hud.Tooltip));
        }

        private static void Children(Component parent, int count, params Type[] components)
        {
            for (int i = 0; i < count; i++)
            {
                Child(parent.gameObject, components);
            }
        }

        // A plain UI object under the parent: a holder of items, a row.
        private static RectTransform Holder(GameObject parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return (RectTransform)go.transform;
        }

        private static GameObject Child(GameObject parent, params Type[] components)
        {
            GameObject go = new GameObject(components[0].Name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A prefab: a blank asset object with the given components, its own references filled the way the editor
        // would have saved them (see Fill).
        private static GameObject Prefab(string name, params Type[] components)
        {
            return Prefab(name, true, components);
        }

        private static GameObject Prefab(string name, bool servesFields, Type[] components)
        {
            // A board object finds its animator beside itself: a board node by GetComponent, a buildable view (an office,
            // a sensor, a circuit) by its field; the animator finds the object beside itself.
            if (components.Any(t => typeof(Game.BoardNode).IsAssignableFrom(t) || SerializedFields(t).Any(f => f.FieldType == typeof(Game.BoardObjectAnimator)))
                && !components.Contains(typeof(Game.BoardObjectAnimator)))
            {
                components = components.Append(typeof(Game.BoardObjectAnimator)).ToArray();
            }
            using (PlayerLoop.AssetScope())
            {
                GameObject go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
                foreach (Type t in components.Where(t => servesFields && !prefabsByType.ContainsKey(t)))
                {
                    prefabsByType[t] = go;
                }
                Fill(go);
                foreach (var (type, set) in PrefabParts)
                {
                    foreach (Component c in go.GetComponentsInChildren<Component>(true).Where(type.IsInstanceOfType))
                    {
                        set(c);
                    }
                }
                return go;
            }
        }

        private static Object PrefabFor(Type type)
        {
            if (!prefabsByType.TryGetValue(type, out GameObject go) && !madePrefabs.TryGetValue(type, out go))
            {
                go = Prefab(type.Name, false, type == typeof(GameObject) ? new Type[0] : (NestedParts.FirstOrDefault(p => p.View.IsAssignableFrom(type)).Beside ?? Type.EmptyTypes).Prepend(type).ToArray());
                madePrefabs[type] = go;
            }
            return type == typeof(GameObject) ? go : go.GetComponent(type);
        }

        private static bool IsPrefabField(FieldInfo f)
        {
            Type t = f.FieldType;
            bool prefabType = t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !typeof(Transform).IsAssignableFrom(t);
            // By type only for the game's own components (a board view, a builder): an engine part such as a collider,
            // or a UI view such as a button or a checkbox, is the object's own one, never another prefab's.
            bool gameType = t.Assembly == typeof(Controllers).Assembly && !typeof(Game.Controller.AbstractUiView).IsAssignableFrom(t);
            return prefabType && (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || prefabsByType.ContainsKey(t) && gameType);
        }

        private static void SetPrefabFields(Component c)
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => IsPrefabField(f) && f.GetValue(c) as Object == null))
            {
                f.SetValue(c, PrefabFor(f.FieldType));
            }
            // A scene saves its own object for each Transform or GameObject field (never the first one in the scene).
            foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => (f.FieldType == typeof(GameObject) || typeof(Transform).IsAssignableFrom(f.FieldType)) && f.GetValue(c) as Object == null))
            {
                GameObject child = new GameObject(f.Name, typeof(RectTransform));
                child.transform.SetParent(c.transform, false);
                f.SetValue(c, f.FieldType == typeof(GameObject) ? child : child.transform);
            }
            // Material assets: blank ones (no art).
            foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => f.FieldType == typeof(Material) && f.GetValue(c) as Object == null))
            {
                f.SetValue(c, new Material((Shader)null) { name = f.Name });
            }
        }

        // Fills the null serialized references of the game's components inside a prefab: prefab fields with prefabs,
        // a component type with the part beside or above the owner, else the one part of that type that the prefab
        // really has (its root component, a view it carries), else a new child of its own under the owner (a widget
        // field: each its own text, button, image), a GameObject or Transform with a new child; plain values (strings,
        // lists, arrays, serializable classes) with empty ones.
        private static void Fill(GameObject prefab)
        {
            HashSet<Component> done = new HashSet<Component>();
            // The objects made for a field: each is that field's own, never another field's.
            HashSet<Component> made = new HashSet<Component>();
            List<Component> todo;
            while ((todo = prefab.GetComponentsInChildren<Component>(true).Where(c => !done.Contains(c) && Own(c.GetType())).ToList()).Count > 0)
            {
                foreach (Component c in todo)
                {
                    done.Add(c);
                    foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => typeof(Component).IsAssignableFrom(f.FieldType) && !typeof(Transform).IsAssignableFrom(f.FieldType) && f.GetValue(c) as Object == null))
                    {
                        Component own = PrefabPart(prefab, c, f.FieldType, made);
                        if (own != null)
                        {
                            f.SetValue(c, own);
                        }
                    }
                    SetPrefabFields(c);
                    foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => f.GetValue(c) == null || f.GetValue(c) is Object o && o == null))
                    {
                        object value = Blank(f, c);
                        if (value is Component part)
                        {
                            made.Add(part);
                        }
                        f.SetValue(c, value);
                    }
                }
            }
        }

        private static Component PrefabPart(GameObject prefab, Component owner, Type t, HashSet<Component> made)
        {
            for (Transform up = owner.transform; up != null; up = up.parent)
            {
                Component near = up.gameObject.GetComponent(t);
                if (near != null && near != owner)
                {
                    return near;
                }
            }
            Component[] parts = prefab.GetComponentsInChildren<Component>(true).Where(p => t.IsInstanceOfType(p) && p != owner && !made.Contains(p)).ToArray();
            return parts.Length == 1 ? parts[0] : null;
        }

        private static object Blank(FieldInfo f, Component owner)
        {
            // A field of an abstract widget type holds a plain one of its own: a text (a board view's world-space text),
            // an image, a button that clicks (the base button raises no click).
            Type t = f.FieldType == typeof(TMPro.TMP_Text) ? typeof(TMPro.TextMeshPro) : f.FieldType == typeof(UnityEngine.UI.Graphic) ? typeof(UnityEngine.UI.Image)
                : f.FieldType == typeof(UIElements.CustomButton) ? typeof(UIElements.NormalButton) : f.FieldType;
            // A reference to a component of the owner's own kind (a linked icon, a parent item) is another object that
            // the placeholder does not have: it stays empty.
            if (t.IsInstanceOfType(owner))
            {
                return null;
            }
            if (t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            {
                if (IsSceneObject(t))
                {
                    return null;
                }
                GameObject child = new GameObject(f.Name, typeof(RectTransform));
                child.transform.SetParent(owner.transform, false);
                foreach (Type beside in NestedParts.FirstOrDefault(p => p.View.IsAssignableFrom(t)).Beside ?? Type.EmptyTypes)
                {
                    child.AddComponent(beside);
                }
                return t == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(t) ? child.transform : child.AddComponent(t);
            }
            // A reference to an input action exists only for an action: a prefab saves none.
            if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(UnityEngine.InputSystem.InputActionReference))
            {
                return ScriptableObject.CreateInstance(t);
            }
            if (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
            {
                return null;
            }
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            return (list || t.IsSerializable) && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
        }

        // A prefab cannot point at a scene's controllers: such references stay empty. Views (AbstractUiView: buttons,
        // toggles, panels) are the prefab's own parts.
        private static bool IsSceneObject(Type t)
        {
            bool controller = typeof(Game.Controller.AbstractController).IsAssignableFrom(t) && !typeof(Game.Controller.AbstractUiView).IsAssignableFrom(t);
            return controller || t.Name.EndsWith("Controller") || t.Name.EndsWith("Repository");
        }

        // The game's and the mod's own code (the components whose saved fields a prefab holds).
        private static bool Own(Type t)
        {
            return t.Assembly == typeof(Controllers).Assembly || t.Assembly == typeof(Mods.EndlessHints.Hints.WelcomeHintMessage).Assembly;
        }

        // Unity's rule for the game's own components: public or [SerializeField] instance fields, not readonly.
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && Own(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (marked && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }
    }
}

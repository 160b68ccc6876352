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
        // made; the SceneManager hands it to every field of that type.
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
            }),
            (typeof(ResearchController), c => ((ResearchController)c).StringTable = new LocalizedStringTable("Research")),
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
            (typeof(Game.Hud.TrackSelector), c => Children(c, 11, typeof(UIElements.MultiTargetButton), typeof(Game.Hud.Tooltip))),
            (typeof(UnityEngine.UI.Button), c => c.gameObject.AddComponent<Game.Hud.Tooltip>()),
            (typeof(UIElements.MultiTargetToggle), c => c.gameObject.AddComponent<Game.Hud.Tooltip>()),
            (typeof(TMPro.TMP_InputField), c => ((UnityEngine.UI.Selectable)c).image = c.gameObject.AddComponent<UnityEngine.UI.Image>()),
            // The text that text fields without an object of their own get (made before the error message's text).
            (typeof(TMPro.TextMeshProUGUI), c => { }),
            (typeof(Game.LevelEditor.SettingsPanel), c => ((Game.LevelEditor.SettingsPanel)c).ErrorMessage = Child(c.gameObject, typeof(TMPro.TextMeshProUGUI))),
            // The main menu's tabs: 0 the maps list, 1 the current game, 2 the options, 3 add game.
            (typeof(Game.Hud.MainMenu.Pages.TabController), c => Set(c, "tabConfiguration",
                new Game.Hud.MainMenu.MainTabLayer { Tabs = new[] { typeof(Game.Hud.MainMenu.Pages.MapsMenu), typeof(Game.Hud.MainMenu.Pages.MenuPage), typeof(Game.Hud.MainMenu.Pages.OptionsPage), typeof(Game.Hud.MainMenu.Pages.MenuPage) }
                    .Select(t => new Game.Hud.MainMenu.TabConfig { MenuPage = (Game.Hud.MainMenu.Pages.MenuPage)Child(c.gameObject, t).GetComponent(t) }).ToArray() })),
            // The upgrades menu's three pages, one a research type, each listing its upgrades from the item prefab.
            (typeof(Game.Hud.SystemUpgrades.SystemUpgradesMenu), c =>
            {
                foreach (var (field, type) in new[] { ("greenSystemUpgradesPage", ResearchController.ResearchType.Green), ("redSystemUpgradesPage", ResearchController.ResearchType.Red), ("blueSystemUpgradesPage", ResearchController.ResearchType.Blue) })
                {
                    Component page = Child(c.gameObject, typeof(Game.Hud.SystemUpgrades.SystemUpgradesPage)).GetComponent<Game.Hud.SystemUpgrades.SystemUpgradesPage>();
                    Set(page, "pageUpgradeType", type);
                    Set(c, field, page);
                }
            }),
            // The modals that the code opens by type (placeholders: the tutorial offer, the generic dialog, the
            // timetable victory screen).
            (typeof(Game.Hud.ModalDialogUiController), c => ((Game.Hud.ModalDialogUiController)c).ModalPrefabs = new[] { typeof(Game.Hud.Modals.PlayTutorialModal), typeof(Game.Hud.Modals.GenericModal), typeof(VictoryScreenTimetable) }
                .Select(t => (Game.Hud.Modals.AbstractModal)Prefab(t.Name, t).GetComponent(t)).ToArray()),
            // The info panels that a tutorial's task looks for (placeholder: the shunting command queue, dragged as
            // every info panel is).
            (typeof(Game.Hud.InGame.InfoPanel.InfoPanelsContainer), c => Set(c, "infoPanelPrefabs", new List<Game.Hud.InGame.InfoPanel.InfoPanelView> { (Game.Hud.InGame.InfoPanel.InfoPanelView)Prefab("Shunting Command Queue View", typeof(Game.Hud.InGame.InfoPanel.Variants.ShuntingCommandQueueView), typeof(Game.Hud.InGame.InfoPanel.DraggableInfoPanelView)).GetComponent(typeof(Game.Hud.InGame.InfoPanel.Variants.ShuntingCommandQueueView)) })),
            // A colour picker and its label for each station sign colour.
            (typeof(Game.Hud.MainMenu.Pages.OptionsPage), c =>
            {
                Set(c, "colorsStationSigns", Children<Game.Hud.ColorPickerPreview>(c, 8));
                Set(c, "colorsStationSignsLabels", Children<TMPro.TextMeshProUGUI>(c, 8));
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
            (typeof(Game.Hud.Schedule.TrainStops), c =>
            {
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
            // A shunting track shows its group's letter in a text of its own.
            (typeof(Game.Building.ShuntingTrack.BoardShuntingTrack), c => Set(c, "shuntingGroup", Child(c.gameObject, typeof(TMPro.TextMeshPro)).GetComponent<TMPro.TextMeshPro>())),
            // A sensor sits beside its track; its collider reaches from it to the track's point where it was built.
            (typeof(BoardTrackAccessory), c =>
            {
                BoardTrackAccessory accessory = (BoardTrackAccessory)c;
                (accessory.Collider.offset, accessory.Collider.size) = (new Vector2(0f, -accessory.SensorYOffset / 2f), new Vector2(32f, Mathf.Abs(accessory.SensorYOffset) + 32f));
            }),
            // The arrival sensor's view picks a signal and a station with two pickers of its own.
            (typeof(Game.FocusViews.ArrivalSensor.ArrivalSensorConfigurationView), c =>
            {
                Game.Automation.SelectObject station = Child(c.gameObject, typeof(Game.Automation.SelectObject)).GetComponent<Game.Automation.SelectObject>();
                station.Type = Game.Automation.SelectObject.SelectType.Station;
                Set(c, "stationSelector", station);
                Fill(c.transform.root.gameObject);
            }),
            // A sprite slot for each level of detail; the art is missing, so the slots stay empty.
            (typeof(Game.BoardPoint), c => ((Game.BoardPoint)c).Sprites = new Sprite[3]),
            (typeof(BoardSemaphore), c =>
            {
                BoardSemaphore semaphore = (BoardSemaphore)c;
                (semaphore.AutoSemaphoreSprite, semaphore.ShuntingSemaphoreSprite, semaphore.NotActingSemaphoreSprite, semaphore.ManualSemaphoreSprite) = (new Sprite[3], new Sprite[3], new Sprite[3], new Sprite[3]);
            }),
            // A vehicle's train is set when the train takes the vehicle: the saved vehicle has none.
            (typeof(BoardVehicle), c =>
            {
                BoardVehicle vehicle = (BoardVehicle)c;
                vehicle.ParentTrain = null;
                (vehicle.SpriteLoco, vehicle.SpriteLocoShunting, vehicle.SpritePassenger, vehicle.SpriteCargo) = (new Sprite[3], new Sprite[3], new Sprite[3], new Sprite[3]);
            }),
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
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/General Bottom Bar.prefab", new[] { typeof(Game.Placeables.Items.BoardPlaceable) }),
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
            ("Placeables/Game Icons/Train Reward Icon.prefab", new[] { typeof(Game.GameIcons.TrainReward.TrainRewardIcon) }),
            ("Placeables/Game Icons/Demand Icon.prefab", new[] { typeof(Game.GameIcons.Demand.DemandIcon) }),
            ("Placeables/Game Icons/Incident Marker.prefab", new[] { typeof(Game.GameIcons.GameIcon) }),
            ("Placeables/Task Icon.prefab", new[] { typeof(Game.Tasks.Visuals.TaskBoardIcon) }),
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
            ("Assets/Prefabs/Shunting/Go To Shunting Group Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToShuntingGroup.GoToShuntingGroupShuntingCommandView) }),
            ("Assets/Prefabs/Shunting/Go To Platform Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToPlatform.GoToPlatformShuntingCommandView) }),
            ("Assets/Prefabs/Shunting/Detach Loco Shunting Command View.prefab", new[] { typeof(Game.Shunting.DetachLoco.DetachLocoShuntingCommandView) }),
            ("Assets/Prefabs/Shunting/Attach Loco Shunting Command View.prefab", new[] { typeof(Game.Shunting.AttachLoco.AttachLocoShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Go To Signal Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToSignal.GoToSignalShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Exit Via Sink Shunting Command View.prefab", new[] { typeof(Game.Shunting.GoToSignal.GoToSignalShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Reverse Shunting Command View.prefab", new[] { typeof(Game.Shunting.Reverse.ReverseShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting/Reuse Shunting Command View.prefab", new[] { typeof(Game.Shunting.Reuse.ReuseShuntingCommandView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Shunting Queue/Missing Shunting Circuit View.prefab", new[] { typeof(Game.FocusViews.Placeables.ShuntingQueue.MissingShuntingCircuitView) }),
            ("Assets/Prefabs/TransportDemands/Transport Demand Detail Panel.prefab", new[] { typeof(Game.TransportDemand.TransportDemandDetail) }),
            ("Assets/Prefabs/TransportDemands/Travel Detail Panel.prefab", new[] { typeof(Game.TransportDemand.TravelDetail) }),
            ("Assets/Prefabs/TransportDemands/Travel.prefab", new[] { typeof(Game.TransportDemand.TravelView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Station Visit View.prefab", new[] { typeof(Game.FocusViews.Placeables.StationVisitView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Connector Placeable.prefab", new[] { typeof(Game.FocusViews.Placeables.ConnectorView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Node Point Sprite View.prefab", new[] { typeof(Game.FocusViews.Placeables.NodePointSpriteView) }),
            ("Assets/Prefabs/Placeables/Focus Views/Train Sprite View.prefab", new[] { typeof(Game.FocusViews.Placeables.TrainSpriteView) }),
            ("Assets/Prefabs/Placeables/Train Stop View.prefab", new[] { typeof(Game.FocusViews.Placeables.TrainStopView), typeof(TrainStop) }),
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
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Offered Contracts Bottom Bar.prefab", new[] { typeof(Game.Placeables.Items.BoardPlaceable) }),
            ("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Editor Contracts Bottom Bar.prefab", new[] { typeof(Game.Placeables.Items.BoardPlaceable) }),
            // The mod's hint messages: shown as they are; two carry a script of their own.
            ("Assets/Mods/EndlessHints/Prefabs/Recurrent Contract Hint Message.prefab", new[] { typeof(Mods.EndlessHints.Hints.RecurrentContractHintMessage) }),
            ("Assets/Mods/EndlessHints/Prefabs/Tiers Hint Message.prefab", new[] { typeof(Mods.EndlessHints.Hints.TiersHintMessage) }),
            ("Assets/Mods/EndlessHints/Prefabs/Experience Points Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/OneOff Contract Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/Happy Passengers DLC Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/Offered Contracts Hint Message.prefab", Type.EmptyTypes),
            ("Assets/Mods/EndlessHints/Prefabs/Trial Train Hint Message.prefab", Type.EmptyTypes),
        };

        private static readonly Dictionary<Type, GameObject> prefabsByType = new Dictionary<Type, GameObject>();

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
            GameObject root = new GameObject("Controllers", typeof(RectTransform), typeof(Controllers));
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
            Child(root, typeof(InputControl.PlayerInputController), typeof(UnityEngine.InputSystem.PlayerInput));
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
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                SetPrefabFields(c);
            }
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

        private static object Get(Component c, string field)
        {
            return c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(c);
        }

        private static void Set(Component c, string field, object value)
        {
            c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(c, value);
        }

        private static T[] Children<T>(Component parent, int count) where T : Component
        {
            return Enumerable.Range(0, count).Select(i => Child(parent.gameObject, typeof(T)).GetComponent<T>()).ToArray();
        }

        private static Material[] Materials(int count)
        {
            return Enumerable.Range(0, count).Select(i => new Material((Shader)null)).ToArray();
        }

        private static void Children(Component parent, int count, params Type[] components)
        {
            for (int i = 0; i < count; i++)
            {
                Child(parent.gameObject, components);
            }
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
            // A board node or a buildable board object (sensor, office, circuit) finds its animator beside itself.
            if (components.Any(t => typeof(Game.BoardNode).IsAssignableFrom(t) || typeof(Game.Building.IBoardObject).IsAssignableFrom(t) && typeof(Game.Placeables.Items.BoardPlaceable).IsAssignableFrom(t))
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
            if (!prefabsByType.TryGetValue(type, out GameObject go))
            {
                go = Prefab(type.Name, type == typeof(GameObject) ? new Type[0] : new[] { type });
                prefabsByType[type] = go;
            }
            return type == typeof(GameObject) ? go : go.GetComponent(type);
        }

        private static bool IsPrefabField(FieldInfo f)
        {
            Type t = f.FieldType;
            bool prefabType = t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !typeof(Transform).IsAssignableFrom(t);
            // By type only for the game's own components (a board view, a builder): an engine part such as a collider
            // is the object's own one, never another prefab's.
            bool gameType = t.Assembly == typeof(Controllers).Assembly;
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
        // a component type with the prefab's own component of that type or a new child carrying it, a GameObject or
        // Transform with a new child; plain values (strings, lists, arrays, serializable classes) with empty ones.
        private static void Fill(GameObject prefab)
        {
            HashSet<Component> done = new HashSet<Component>();
            List<Component> todo;
            while ((todo = prefab.GetComponentsInChildren<Component>(true).Where(c => !done.Contains(c) && Own(c.GetType())).ToList()).Count > 0)
            {
                foreach (Component c in todo)
                {
                    done.Add(c);
                    // A reference to a component type that the prefab carries is its own one.
                    foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => typeof(Component).IsAssignableFrom(f.FieldType) && !typeof(Transform).IsAssignableFrom(f.FieldType) && f.GetValue(c) as Object == null))
                    {
                        Component own = prefab.GetComponentInChildren(f.FieldType, true);
                        if (own != null && own != c)
                        {
                            f.SetValue(c, own);
                        }
                    }
                    SetPrefabFields(c);
                    foreach (FieldInfo f in SerializedFields(c.GetType()).Where(f => f.GetValue(c) == null || f.GetValue(c) is Object o && o == null))
                    {
                        f.SetValue(c, Blank(f, c, prefab));
                    }
                }
            }
        }

        private static object Blank(FieldInfo f, Component owner, GameObject prefab)
        {
            Type t = f.FieldType;
            // A reference to a component of the owner's own kind (a linked icon, a parent item) is another object that
            // the placeholder does not have: it stays empty.
            if (t.IsInstanceOfType(owner))
            {
                return null;
            }
            if (t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            {
                Component existing = typeof(Transform).IsAssignableFrom(t) || t == typeof(GameObject) ? null : prefab.GetComponentInChildren(t, true);
                if (existing != null || IsSceneObject(t))
                {
                    return existing;
                }
                GameObject child = new GameObject(f.Name, typeof(RectTransform));
                child.transform.SetParent(owner.transform, false);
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

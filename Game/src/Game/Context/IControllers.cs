/*
 * Declares the one contract through which game code reaches its shared services: controllers,
 * repositories, input, camera, grid, board, timetable, multiplayer networking and maintenance
 * systems. Each member is a get-only property except CurrentMode, which also has a setter, so
 * callers take references from the implementer instead of building services themselves. The
 * interface sets no order of calls and no lifetime, and it has no methods or events. Three members
 * carry Obsolete attributes that point callers to DetailPanelController instead.
 */
using System;
using Game.Achievements;
using Game.Board;
using Game.Building;
using Game.Building.Connector;
using Game.Contract;
using Game.Decoration;
using Game.Hints;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.InGame.PanelControllers;
using Game.Hud.Menu;
using Game.Hud.Notification;
using Game.Hud.Panels;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Narrations;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Steam;
using Game.Story;
using Game.Topology;
using Game.Train;
using InputControl;
using UnityEngine;

namespace Game.Context
{
    /// <summary>
    /// Service locator giving access to every game controller and repository.
    /// </summary>
    public interface IControllers
    {
        SceneController SceneController { get; }

        IGameController GameController { get; }

        MenuController MenuController { get; }

        EditorController EditorController { get; }

        IGameControllers GameControllers { get; }

        ISteamController SteamController { get; }

        IUgcStorageController UgcStorageController { get; }

        ILocalizationController LocalizationController { get; }

        IPlaceableController PlaceableController { get; }

        IContextActionController ContextActionController { get; }

        Level.IStorageController StorageController { get; }

        IModController ModController { get; }

        INotificationController NotificationController { get; }

        INarrationController NarrationController { get; }

        IInventoryController InventoryController { get; }

        IResearchController ResearchController { get; }

        Hud.IInterfaceController InterfaceController { get; }

        IAchievementController AchievementController { get; }
        
        IRoutingController RoutingController { get; }

        /// <summary>
        /// The camera used for screen-to-world conversion.
        /// </summary>
        Camera MainCamera { get; }

        IScreenshotController ScreenshotController { get; }

        IInputController InputController { get; }

        Colors Colors { get; }

        /// <summary>
        /// The grid the board is laid on.
        /// </summary>
        Board.Build.GameGrid GameGrid { get; }

        IConstructionController ConstructionController { get; }

        ILevelController LevelController { get; }

        IInterlocking Interlocking { get; }

        /// <summary>
        /// Provides access to IConductor related stuff.
        /// </summary>
        IContractController ContractController { get; }

        ICameraController CameraController { get; }

        ISocialLinks SocialLinks { get; }

        INodeRepository NodeRepository { get; }

        IStationRepository StationRepository { get; }

        ITrainRepository TrainRepository { get; }

        IBuildingItemRepository BuildingItemRepository { get; }

        IWallRepository WallRepository { get; }

        ITopologyRepository TopologyRepository { get; }

        ITimetable Timetable { get; }

        /// <summary>
        /// The board facade for creating and removing track objects.
        /// </summary>
        IGameBoard GameBoard { get; }

        IEventManager EventManager { get; }

        /// <summary>
        /// Obsolete, like the two panel properties below it; the attribute message names
        /// DetailPanelController, declared further down, as the replacement.
        /// </summary>
        [Obsolete("Will be replaced by DetailPanelController")]
        Hud.Detail.DetailPanel ActiveDetailPanel { get; }

        [Obsolete("Will be replaced by DetailPanelController")]
        Hud.Detail.DetailPanel DetailPanelEditMode { get; }

        [Obsolete("Will be replaced by DetailPanelController")]
        Hud.Detail.DetailPanel DetailPanelPlayMode { get; }

        /// <summary>
        /// The replacement named by the three Obsolete detail panel properties above.
        /// </summary>
        IDetailPanelController DetailPanelController { get; }

        GameButtons GameButtons { get; }

        InputActions InputActions { get; }

        IHighlightController HighlightController { get; }

        IStoryController StoryController { get; }

        IOverlayController OverlayController { get; }

        IIllustrationController IllustrationController { get; }

        AnalyticsController AnalyticsController { get; }

        IMusicController MusicController { get; }

        IWavesScore WavesScore { get; }

        ISelectionController SelectionController { get; }

        IFocusViewController FocusViewController { get; }

        IInfoPanelsController InfoPanelsController { get; }

        ITransportDemandsController TransportDemandsController { get; }

        IUI UI { get; }

        /// <summary>
        /// These four Multiplayer members use names qualified from Game because no using directive
        /// imports that namespace, which lets Game.Context resolve them.
        /// </summary>
        Multiplayer.Controllers.ICommandController CommandController { get; }

        Multiplayer.Controllers.INetworkServerController NetworkServerController { get; }

        Multiplayer.Controllers.INetworkClientController NetworkClientController { get; }

        Multiplayer.IRailRouteNetworkManager RailRouteNetworkManager { get; }

        /// <summary>
        /// These Maintenance members, like the Configuration profile after them, are also qualified
        /// from Game rather than imported by a using directive.
        /// </summary>
        Maintenance.IDisruptionSystem DisruptionSystem { get; }

        Maintenance.IMaintenanceOverlayController MaintenanceOverlayController { get; }

        Maintenance.MaintenanceBalanceProfile MaintenanceBalanceProfile { get; }

        Maintenance.Routes.ServiceRouteController ServiceRouteController { get; }

        Configuration.DelaysBalanceProfile DelaysBalance { get; }

        /// <summary>
        /// Switching it changes the game between playing and level-editor behaviour.
        /// </summary>
        GameMode CurrentMode { get; set; }

        string ApplicationVersion { get; }
    }
}

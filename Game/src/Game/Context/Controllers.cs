/*
 * Gathers the game's controllers, repositories and UI pieces into one object so other code can
 * reach them through the IControllers properties. In Awake it sets up DOTween and FMOD and looks
 * up each component once, some only under this object and most across the scene. It also creates
 * the ServiceRouteController and the InputActions, loads saved keybinds into the actions before
 * enabling them, and records the application version. Apart from CurrentMode, nothing here changes
 * after Awake. The CurrentMode setter raises a mode-change event through the EventManager
 * reference found in Awake.
 */
using System;
using System.Linq;
using DG.Tweening;
using Extensions;
using Game.Achievements;
using Game.Board;
using Game.Board.Build;
using Game.Building;
using Game.Contract;
using Game.Decoration;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.Menu;
using Game.Hud.Notification;
using Game.Hud.Panels;
using Game.Level;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Narrations;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Steam;
using Game.Story;
using InputControl;
using UnityEngine;
using UnityEngine.InputSystem;
using DetailPanel = Game.Hud.Detail.DetailPanel;

namespace Game.Context
{
    /// <summary>
    /// Service locator attached to the main context object; Awake fills every property once, so
    /// nothing here should be read before this object's Awake has run.
    /// </summary>
    public class Controllers : MonoBehaviour, IControllers
    {
        /// <summary>
        /// Until the first assignment this holds GameMode's default value, so assigning that same
        /// value first is ignored and raises no event.
        /// </summary>
        private GameMode currentMode;

        public GameMode CurrentMode
        {
            get => currentMode;
            // Setting the same mode again is ignored, so listeners only hear about real changes.
            set
            {
                if (currentMode == value)
                {
                    return;
                }
                // The field is updated before the event fires, so listeners that read CurrentMode
                // during the event see the new mode.
                currentMode = value;
                // EventManager is found in Awake; assigning a new mode before Awake has run would
                // dereference null here.
                EventManager.TriggerGameModeChanged();
            }
        }

        /// <summary>
        /// Filled from Application.version as the last step of Awake; it stays null until then.
        /// </summary>
        public string ApplicationVersion { get; private set; } 
        public SceneController SceneController { get; private set; } 

        /// <summary>
        /// If no matching component exists under this object, both this and GameControllers stay
        /// null, because casting a null reference gives null.
        /// </summary>
        public IGameController GameController { get; private set;}
        public EditorController EditorController { get; private set; }

        public MenuController MenuController{ get; private set; }

        [Obsolete("Moved into Deps")]
        public IGameControllers GameControllers { get; private set; }

        public ISteamController SteamController { get; private set; }

        public IUgcStorageController UgcStorageController { get; private set; }

        public IContextActionController ContextActionController { get; private set; }

        public IStorageController StorageController { get; private set; }
        public IModController ModController { get; private set; }

        public INotificationController NotificationController { get; private set; }

        public INarrationController NarrationController { get; private set; }

        public ILocalizationController LocalizationController { get; private set; }


        public ITrainRepository TrainRepository { get; private set; }

        public IBuildingItemRepository BuildingItemRepository { get; private set; }

        public IWallRepository WallRepository { get; private set; }

        public ITopologyRepository TopologyRepository { get; private set; }

        public ITimetable Timetable { get; private set; }

        public IGameBoard GameBoard { get; private set; }

        public IConstructionController ConstructionController { get; private set; }

        public ILevelController LevelController { get; private set; }

        public IInterlocking Interlocking { get; private set; }

        public IContractController ContractController { get; private set; }

        public INodeRepository NodeRepository { get; private set; }

        public IStationRepository StationRepository { get; private set; }

        public IPlaceableController PlaceableController { get; private set; }

        public IInventoryController InventoryController { get; private set; }
        public IResearchController ResearchController { get; private set; }

        public IInterfaceController InterfaceController { get; private set; }
        public IAchievementController AchievementController { get; private set; }
        /// <summary>
        /// This is not Camera.main; it is the first active Camera that GetComponentInChildren finds
        /// beneath this object.
        /// </summary>
        public Camera MainCamera { get; private set; }
        public IScreenshotController ScreenshotController { get; private set; }
        public IInputController InputController { get; private set; }
        public Colors Colors { get; private set; }
        
        public GameGrid GameGrid { get; private set; }
        public ICameraController CameraController { get; private set; }
        public ISocialLinks SocialLinks { get; private set; }
        public IEventManager EventManager { get; private set; }
        /// <summary>
        /// Picks the edit-mode panel only in Editor mode; every other mode uses the play-mode
        /// panel.
        /// </summary>
        public DetailPanel ActiveDetailPanel => CurrentMode == GameMode.Editor ? DetailPanelEditMode : DetailPanelPlayMode;
        /// <summary>
        /// ActiveDetailPanel chooses between this and DetailPanelPlayMode, and either one stays
        /// null when Awake finds no panel with the matching flag.
        /// </summary>
        public DetailPanel DetailPanelEditMode { get; private set; }
        public DetailPanel DetailPanelPlayMode { get; private set; }

        public IDetailPanelController DetailPanelController { get; private set; }
        public GameButtons GameButtons { get; private set; }
        public InputActions InputActions { get; private set; }
        public IHighlightController HighlightController { get; private set; }
        public IStoryController StoryController { get; private set; }
        public IOverlayController OverlayController { get; private set; }
        public IIllustrationController IllustrationController { get; private set; }
        public AnalyticsController AnalyticsController { get; private set; }

        /// <summary>
        /// Unlike the other properties, this is not cached in Awake; it reads the static Instance
        /// on every access, so it always returns whatever that singleton holds at the time of the
        /// call.
        /// </summary>
        public IMusicController MusicController => Game.MusicController.Instance;

        public IWavesScore WavesScore { get; private set; }
        
        public IDecorationController DecorationController { get; private set; }

        public IFocusViewController FocusViewController { get; private set; }
        public IUI UI { get; private set;  }

        public ISelectionController SelectionController { get; private set; }
        public IRoutingController RoutingController { get; private set; }
        public Hud.InGame.PanelControllers.IInfoPanelsController InfoPanelsController { get; private set; }
        public ITransportDemandsController TransportDemandsController { get; private set; }
        public Multiplayer.Controllers.ICommandController CommandController { get; private set; }
        public Multiplayer.Controllers.INetworkServerController NetworkServerController { get; private set; }
        public Multiplayer.Controllers.INetworkClientController NetworkClientController { get; private set; }
        public Multiplayer.IRailRouteNetworkManager RailRouteNetworkManager { get; private set; }
        public Maintenance.IDisruptionSystem DisruptionSystem { get; private set; }
        public Maintenance.IMaintenanceOverlayController MaintenanceOverlayController { get; private set; }
        /// <summary>
        /// The balance asset is held by the maintenance overlay controller; null without one.
        /// </summary>
        public Maintenance.MaintenanceBalanceProfile MaintenanceBalanceProfile => MaintenanceOverlayController?.BalanceProfile;
        /// <summary>
        /// Created with new in Awake rather than found in the scene, so this object owns the only
        /// instance reachable through this property.
        /// </summary>
        public Maintenance.Routes.ServiceRouteController ServiceRouteController { get; private set; }
        /// <summary>
        /// Assigned in the Unity inspector; DelaysBalance returns it unchanged, so it is null when
        /// left unassigned.
        /// </summary>
        [SerializeField] private Configuration.DelaysBalanceProfile delaysBalance;
        public Configuration.DelaysBalanceProfile DelaysBalance => delaysBalance;

        /// <summary>
        /// FindObjectOfType and GetComponentInChildren skip inactive objects and return null when
        /// nothing matches, so any property filled here can be null if its component is absent or
        /// inactive when Awake runs.
        /// </summary>
        private void Awake()
        {
            // Tween defaults must be set before any child controller starts creating tweens.
            DOTween.Init(true, true, LogBehaviour.Default);
            // With AutoPlay.None, every tween created anywhere in the game must be started
            // explicitly with Play.
            DOTween.defaultAutoPlay = AutoPlay.None;
            // Reserves room for 4000 tweeners and 1500 sequences up front so the pools do not have
            // to grow during play.
            DOTween.SetTweensCapacity(4000, 1500);
            // Changes the shared FMOD settings instance, so it affects every event started after
            // this point, not just events owned by this object.
            FMODUnity.Settings.Instance.StopEventsOutsideMaxDistance = true;

            // FindObjectOfType searches all loaded scenes and returns a single match; if several
            // objects of a type exist, Unity does not define which one is returned.
            SceneController = FindObjectOfType<SceneController>();
            // The same GameController instance backs both the current property and the obsolete
            // GameControllers alias.
            GameControllers = (Game.GameController) (GameController = GetComponentInChildren<GameController>());
            // Like GameController, these two are searched only beneath this object, so copies
            // elsewhere in the scene are never picked up.
            EditorController = GetComponentInChildren<EditorController>();
            MenuController = GetComponentInChildren<MenuController>();
            // These four are searched only under this object, unlike the scene-wide lookups below.
            MainCamera = GetComponentInChildren<Camera>();
            Colors = GetComponentInChildren<Colors>();
            ScreenshotController = FindObjectOfType<ScreenshotController>();

            SteamController = FindObjectOfType<SteamController>();
            UgcStorageController = FindObjectOfType<UgcStorageController>();
            StorageController = FindObjectOfType<StorageController>();
            LocalizationController = FindObjectOfType<LocalizationController>();
            ModController = FindObjectOfType<ModController>();

            NotificationController = FindObjectOfType<NotificationController>();
            NarrationController = FindObjectOfType<NarrationController>();
            GameGrid = FindObjectOfType<GameGrid>();
            ConstructionController = FindObjectOfType<ConstructionController>();
            PlaceableController = FindObjectOfType<PlaceableController>();
            TrainRepository = FindObjectOfType<TrainRepository>();
            BuildingItemRepository = FindObjectOfType<BuildingItemRepository>();
            NodeRepository = FindObjectOfType<NodeRepository>();
            StationRepository = FindObjectOfType<StationRepository>();
            WallRepository = FindObjectOfType<WallRepository>();
            TopologyRepository = FindObjectOfType<TopologyRepository>();
            GameBoard = FindObjectOfType<GameBoard>();
            Timetable = FindObjectOfType<Timetable>();
            LevelController = FindObjectOfType<LevelController>();
            Interlocking = FindObjectOfType<Interlocking>();
            ContractController = FindObjectOfType<ContractController>();
            CameraController = FindObjectOfType<CameraController>();
            SocialLinks = FindObjectOfType<SocialLinks>();
            HighlightController = FindObjectOfType<HighlightController>();
            StoryController = FindObjectOfType<StoryController>();
            OverlayController = FindObjectOfType<OverlayController>();
            InputController = FindObjectOfType<InputController>();
            AnalyticsController = FindObjectOfType<AnalyticsController>();
            InventoryController = FindObjectOfType<InventoryController>();
            ResearchController = FindObjectOfType<ResearchController>();
            InterfaceController = FindObjectOfType<InterfaceController>();
            IllustrationController = FindObjectOfType<IllustrationController>();
            WavesScore = FindObjectOfType<WavesScore>();
            DecorationController = FindObjectOfType<DecorationController>();
            AchievementController = FindObjectOfType<AchievementController>();
            DetailPanelController = FindObjectOfType<DetailPanelController>();
            SelectionController = FindObjectOfType<SelectionController>();
            RoutingController = FindObjectOfType<RoutingController>();
            FocusViewController = FindObjectOfType<FocusViewController>();
            InfoPanelsController = FindObjectOfType<Hud.InGame.PanelControllers.InfoPanelsController>();
            ContextActionController = FindObjectOfType<ContextActionController>();
            TransportDemandsController = FindObjectOfType<TransportDemandsController>();
            UI = FindObjectOfType<UI>();
            // The CurrentMode setter depends on this reference, so mode changes are only safe
            // after this line has run.
            EventManager = FindObjectOfType<EventManager>();
            CommandController = FindObjectOfType<Multiplayer.Controllers.CommandController>();
            NetworkServerController = FindObjectOfType<Multiplayer.Controllers.NetworkServerController>();
            NetworkClientController = FindObjectOfType<Multiplayer.Controllers.NetworkClientController>();
            RailRouteNetworkManager = FindObjectOfType<Multiplayer.RailRouteNetworkManager>();
            // FindObjectOfType needs a component type, not an interface, so this scans every
            // active MonoBehaviour and takes the first one that implements IDisruptionSystem, or
            // null if none does.
            DisruptionSystem = FindObjectsOfType<MonoBehaviour>().OfType<Maintenance.IDisruptionSystem>().FirstOrDefault();
            MaintenanceOverlayController = FindObjectOfType<Maintenance.MaintenanceOverlayController>();
            // Constructed directly rather than looked up, so it exists even when the scene has no
            // related object.
            ServiceRouteController = new Maintenance.Routes.ServiceRouteController();
            // Each panel's EditModeDetail flag decides its role; if several share a flag, the
            // first one found wins, and a missing one leaves that property null.
            var detailPanels = FindObjectsOfType<DetailPanel>();
            DetailPanelEditMode = detailPanels.FirstOrDefault(detailPanel => detailPanel.EditModeDetail);
            DetailPanelPlayMode = detailPanels.FirstOrDefault(detailPanel => !detailPanel.EditModeDetail);
            GameButtons = FindObjectOfType<GameButtons>();
            // The custom interaction must be registered before InputActions is constructed, or
            // bindings that use it would fail to resolve.
            InputSystem.RegisterInteraction<CustomHoldingInteraction>();
            InputActions = new InputActions();
            // Overrides are applied before Enable so the actions start out with the saved keys.
            InitializeKeybinds();
            InputActions.Enable();
            
            // Application.version returns the version string set in the Unity project settings.
            ApplicationVersion = Application.version;
        }

        /// <summary>
        /// Applies saved binding overrides; a null or empty setting leaves the defaults in place.
        /// </summary>
        private void InitializeKeybinds()
        {
            // The stored string goes straight to LoadBindingOverridesFromJson, so it must use the
            // JSON format that the Input System's SaveBindingOverridesAsJson writes.
            var bindings = PlayerSettings.GetKeyBinds();
            if (!string.IsNullOrEmpty(bindings))
            {
                try
                {
                    // Called before InputActions.Enable in Awake, so the overrides are in place
                    // before any action can fire.
                    InputActions.asset.LoadBindingOverridesFromJson(bindings);
                }
                catch (Exception ex)
                {
                    Debug.LogError(
                        $"Error while loading binding overrides, Overrides will be reset. cause: {ex}");
                    // Clears the stored setting so the same unreadable string is not loaded again
                    // on the next start.
                    PlayerSettings.SetKeyBinds(null);
                    // Drops any overrides applied before the failure, so every action goes back to
                    // its default bindings instead of a partly loaded set.
                    InputActions.asset.RemoveAllBindingOverrides();
                }
            }
        }
    }
}

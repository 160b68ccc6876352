/*
 * Holds references to the in-game HUD parts and exposes them through IUI. The indicators, scroll
 * text, UI hider and in-game root come from serialized fields set in the scene. The panel
 * controllers, hover panel and modal dialog are looked up once in Awake.
 */
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Hud;
using UnityEngine;

namespace Game
{
    public class UI : AbstractController, IUI
    {
        public HoverPanel HoverPanel { get; private set; }
        public ModalDialogUiController ModalDialog { get; private set; }
        
        /// <summary>
        /// Serialized private fields are assigned in the Unity inspector; the read-only properties
        /// only pass them through.
        /// </summary>
        [SerializeField] 
        private ScrollText ScrollTextInternal;
        public ScrollText ScrollText => ScrollTextInternal;
        
        [SerializeField] private UiHider uiHider;
        public UiHider UiHider => this.uiHider;

        [SerializeField] 
        private RectTransform inGameUI;
        public RectTransform InGameUI => this.inGameUI;

        /// <summary>
        /// Three separate SavedIndicator instances are used, for import success, import failure and
        /// export.
        /// </summary>
        [SerializeField] 
        private global::Game.Hud.SavedIndicator importedIndicator;
        public global::Game.Hud.SavedIndicator ImportedIndicator => this.importedIndicator;

        [SerializeField] 
        private global::Game.Hud.SavedIndicator importFailedIndicator;

        public global::Game.Hud.SavedIndicator ImportFailedIndicator => this.importFailedIndicator;

        [SerializeField] 
        private global::Game.Hud.SavedIndicator exportedIndicator;
        public global::Game.Hud.SavedIndicator ExportedIndicator => this.exportedIndicator;
        
        public Hud.InGame.PanelControllers.IBottomBarController BottomBarController { get; private set; }
        public Hud.InGame.IConfigurationPanelController ConfigurationPanelController { get; private set; }
        public Hud.InGame.PanelControllers.IContextPanelController ContextPanelController { get; private set; }
        public Hud.InGame.PanelControllers.IInfoPanelsController InfoPanelsController { get; private set; }
        public Hud.InGame.PanelControllers.IMenuButtonsController MenuButtonsController { get; private set; }
        public Hud.InGame.PanelControllers.IFullscreenPanelController FullscreenPanelController { get; private set; }

        /// <summary>
        /// Each lookup uses FindObjectOfType, which returns an active loaded object of the concrete
        /// type or null if none exists, so a missing HUD component leaves its property null. The
        /// found concrete controllers are stored behind their interface types.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.HoverPanel = FindObjectOfType<HoverPanel>();
            this.ModalDialog = FindObjectOfType<ModalDialogUiController>();
            this.BottomBarController = FindObjectOfType<Hud.InGame.PanelControllers.BottomBarController>();
            this.ConfigurationPanelController = FindObjectOfType<Hud.InGame.ConfigurationPanelController>();
            this.ContextPanelController = FindObjectOfType<Hud.InGame.PanelControllers.ContextPanelController>();
            this.InfoPanelsController = FindObjectOfType<Hud.InGame.PanelControllers.InfoPanelsController>();
            this.MenuButtonsController = FindObjectOfType<Hud.InGame.PanelControllers.MenuButtonsController>();
            this.FullscreenPanelController = FindObjectOfType<Hud.InGame.PanelControllers.FullscreenPanelController>();
        }
    }
}

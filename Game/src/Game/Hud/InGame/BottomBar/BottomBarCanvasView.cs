namespace Game.Hud.InGame.BottomBar {
    using Game.Controller;

    /// <summary>
    /// Thin view over the bottom-bar Canvas; its visibility is controlled
    /// through the canvas.
    /// </summary>
    public class BottomBarCanvasView : AbstractUiView {
        /// <summary>
        /// The flag is set before base.Awake so the base class reads it during its own setup.
        /// </summary>
        protected override void Awake() {
            ControlVisibilityByCanvas = true;
            base.Awake();
        }
    }
}

/*
 * Shows and hides one fullscreen panel (so far only the hints view) on its own canvas, and keeps
 * the blur overlay and bottom bar in step with it. ShowFullscreenPanel and HideFullscreenPanel
 * each complete any running DOTween sequence before building a new one, so only one transition is
 * pending at a time. activeFullscreenPanel and FullscreenPanelActive change at once, while the
 * canvas is switched by sequence callbacks.
 */
using DG.Tweening;
using Game.Context;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.FullscreenPanel.Variants;
using UnityEngine;

namespace Game.Hud.InGame.PanelControllers
{
    public class FullscreenPanelController : MonoBehaviour, IFullscreenPanelController
    {
        public enum FullscreenPanelType
        {
            None,
            Hints
        }

        [SerializeField] private Canvas canvas;
        [SerializeField] private HintsView hintsPanel;
        
        public HintsView HintsPanel => hintsPanel;
        public bool FullscreenPanelActive { get; private set; }
        
        private FullscreenPanelType activeFullscreenPanel;
        /// <summary>
        /// The pending show or hide transition; OnKill resets it to null, so null means nothing is
        /// pending.
        /// </summary>
        private Sequence panelAnimation;

        #region Event Functions
        private void Awake()
        {
            hintsPanel.HidePanel(true);
            canvas.enabled = false;
        }

        private void OnDestroy()
        {
            // Kill(true) completes the sequence before killing it, so pending callbacks such as
            // disabling the canvas still run.
            panelAnimation?.Kill(true);
        }
        #endregion

        #region Public Functions 

        
        public void ShowFullscreenPanel(FullscreenPanelType type)
        {
            // Runs before the same-type check, so system upgrades are hidden even when the
            // requested panel is already open.
            Ctx.Deps.MenuController.HideSystemUpgrades();
            if (activeFullscreenPanel == type)
                return;
            
            if (type == FullscreenPanelType.None)
            {
                Debug.LogWarning("Received call to show fullscreenpanel none, please use HideFullscreenPanel");
                HideFullscreenPanel(type);
                return;
            }
            Ctx.Deps.OverlayController.ShowBlurOverlay();

            FullscreenPanelActive = true;
            // Complete(true) jumps the previous transition to its end and fires its callbacks
            // before the new sequence replaces it.
            panelAnimation?.Complete(true);
            panelAnimation = DOTween.Sequence().OnKill(() => { panelAnimation = null; });
            
            if (activeFullscreenPanel != FullscreenPanelType.None)
            {
                switch (activeFullscreenPanel)
                {
                    case FullscreenPanelType.Hints:
                        panelAnimation.PrependCallback(() => hintsPanel.HidePanel())
                                      .AppendInterval(.5f);
                        break;
                }
            }

            if (type == FullscreenPanelType.Hints)
            {
                Ctx.Deps.UI.BottomBarController.ShowBottomBar(new HintsBottomBarPlaceable());
                // Prepended after the hide step, so the canvas is enabled first; the show callback
                // lands after the 0.5 s interval when an old panel was open.
                panelAnimation.PrependCallback(() => canvas.enabled = true)
                              .AppendCallback(() => hintsPanel.ShowPanel());
            }
            
            activeFullscreenPanel = type;
            panelAnimation.Play();
        }
        
        /// <summary>
        /// Returns true only when it starts hiding a panel; None hides whatever is open, and any
        /// other type is ignored unless it is the one shown.
        /// </summary>
        public bool HideFullscreenPanel(FullscreenPanelType type = FullscreenPanelType.None)
        {
            if (activeFullscreenPanel == FullscreenPanelType.None)
            {
                // Nothing is tracked as open, but a stray enabled canvas or set flag is still
                // reset and the mode's bottom bar restored.
                if (canvas.enabled || FullscreenPanelActive)
                {
                    canvas.enabled = false;
                    FullscreenPanelActive = false;
                    HideFullscreenPanelBottomBar();
                }
                return false; 
            }

            if (activeFullscreenPanel != type && type != FullscreenPanelType.None)
                return false;

            Ctx.Deps.OverlayController.HideBlurOverlay();
            
            panelAnimation?.Complete(true);
            panelAnimation = DOTween.Sequence().OnKill(() => { panelAnimation = null; });
            if (activeFullscreenPanel == FullscreenPanelType.Hints)
            {
                // The bar is replaced only if the hints bar is still the one shown, so a bar shown
                // elsewhere in the meantime is kept.
                if (Ctx.Deps.UI.BottomBarController.ActiveBottomBar is HintsBottomBarPlaceable)
                {
                    HideFullscreenPanelBottomBar();
                }

                panelAnimation.PrependCallback(() => hintsPanel.HidePanel())
                              .AppendInterval(.5f);
            }
            panelAnimation.AppendCallback(() => canvas.enabled = false).Play();

            // State resets at once, so IsFullscreenPanelShown is already false while the hide
            // transition is still running.
            activeFullscreenPanel = FullscreenPanelType.None;
            FullscreenPanelActive = false;

            return true;
        }
        
        public void HideFullscreenPanelButton() => HideFullscreenPanel();
        
        public bool IsFullscreenPanelShown(FullscreenPanelType type) => FullscreenPanelActive && activeFullscreenPanel == type;
        #endregion

        private void HideFullscreenPanelBottomBar()
        {
            // Only Routing and Building have a bar to restore; in any other mode the current bar
            // is left as it is.
            switch (Ctx.Deps.GameController.CurrentGameMode)
            {
                case GameController.GameMode.Routing:
                    Ctx.Deps.UI.BottomBarController.ShowBottomBar(new GeneralBottomBarPlaceable());
                    break;
                case GameController.GameMode.Building:
                    Ctx.Deps.UI.BottomBarController.ShowBottomBar(new BuildingBottomBarPlaceable());
                    break;
            }
        }
    }
}

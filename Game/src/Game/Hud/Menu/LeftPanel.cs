/*
 * Wraps a sibling AbstractUiView as a left-side panel: Show and the CloseAllPanels event show or
 * hide that view, while Close asks the editor or game button set to close everything, depending on
 * the current mode.
 */
using Game.Context;
using Game.Controller;
using UnityEngine;

namespace Game.Hud.Menu {
    [RequireComponent(typeof(AbstractUiView))]
    public class LeftPanel : AbstractController {
        private AbstractUiView controlledView;
        
        protected override void Awake() {
            base.Awake();
            // RequireComponent ensures the view exists on the same GameObject.
            controlledView = GetComponent<AbstractUiView>();
            Deps.EventManager.CloseAllPanels += Hide;
        }

        private void OnDestroy() {
            // Mirrors the subscription in Awake so the event no longer targets this destroyed
            // panel.
            Ctx.Deps.EventManager.CloseAllPanels -= Hide;
        }

        public void Show() {
            controlledView.Show();
        }

        private void Hide() {
            controlledView.Hide();
        }

        public void Close() {
            if (Ctx.Deps.CurrentMode == GameMode.Editor) {
                Deps.EditorController.EditorGameButtons.CloseAll();
            } else {
                Deps.GameButtons.CloseAll();
                
            }
        }
    }
}

/*
 * Offers an upgrade from a manual semaphore to another type, and a downgrade back, only in levels
 * whose definition enables unrestricted building. On each UI update, the semaphore type decides
 * which single button is visible. A click finds the matching NextType or PreviousType construction
 * action through the node's SignalBulldozer and executes it through the construction controller
 * with board animations suppressed. It then reshows the detail panel so the panels are rebuilt for
 * the changed node.
 */
using System.Linq;
using Game.Building.Signal;
using Game.Context;
using Game.LevelEditor;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;
using Ctx = Game.Context.Ctx;

namespace Game.Hud.Detail.NodePanel
{
    public class SemaphoreTypeDetail : Controller.AbstractUiView
    {
        public Button UpgradeButton;
        public Button DowngradeButton;

        private Semaphore semaphore;

        public void SetNode(Node node)
        {
            semaphore = (Semaphore)node;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (semaphore == null)
                return;
            
            // Until a research controller and a current level exist, the buttons keep their
            // previous visibility.
            if (Ctx.Deps.ResearchController == null)
                return;

            if (Ctx.Deps.LevelController.CurrentLevel == null)
                return;

            if (!Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.UnrestrictedBuildingEnabled)
            {
                UpgradeButton.gameObject.SetActiveWithCheck(false);
                DowngradeButton.gameObject.SetActiveWithCheck(false);
                return;
            }

            // Manual semaphores can only be upgraded. Any other type can only be downgraded, and
            // the downgrade button is clickable only while the semaphore's state permits
            // construction.
            if (semaphore.Type == Semaphore.SemaphoreType.Manual)
            {                
                DowngradeButton.gameObject.SetActiveWithCheck(false);
                UpgradeButton.gameObject.SetActiveWithCheck(true);
            }
            else
            {
                UpgradeButton.gameObject.SetActiveWithCheck(false);
                DowngradeButton.interactable = semaphore.StatePermitsConstruction;
                DowngradeButton.gameObject.SetActiveWithCheck(true);
            }
        }

        public void UpgradeSemaphore()
        {
            // A null semaphore, or one whose state forbids construction, does not compare equal to
            // true and exits here.
            if (semaphore?.StatePermitsConstruction != true)
                return;

            var bulldozer = semaphore.BoardNode.gameObject.GetComponent<SignalBulldozer>();
            var action = bulldozer.EvaluateConstructionActions(semaphore.GridPoint)
                .FirstOrDefault(a => a.ActionType == Building.ConstructionAction.Type.NextType);
            
            // If no such action is available, the error is logged and the semaphore is left
            // unchanged.
            if (action == null)
            {
                Debug.LogError($"NextType action not available for {semaphore}");
                return;
            }

            // Animations are suppressed only around the Execute call, so the type change happens
            // without board animation, and are then restored.
            semaphore.BoardNode.SuppressAnimations = true;
            Ctx.Deps.ConstructionController.Execute(action, bulldozer, semaphore.GridPoint);
            semaphore.BoardNode.SuppressAnimations = false;
            
            // recreate context 
            Deps.DetailPanelController.ShowDetailPanel(semaphore);
        }

        public void DowngradeSemaphore()
        {
            if (semaphore?.StatePermitsConstruction != true)
                return;
            
            var bulldozer = semaphore.BoardNode.gameObject.GetComponent<SignalBulldozer>();
            var action = bulldozer.EvaluateConstructionActions(semaphore.GridPoint)
                .FirstOrDefault(a => a.ActionType == Building.ConstructionAction.Type.PreviousType);
            
            if (action == null)
            {
                Debug.LogError($"PreviousType action not available for {semaphore}");
                return;
            }
            
            semaphore.BoardNode.SuppressAnimations = true;
            Ctx.Deps.ConstructionController.Execute(action);
            semaphore.BoardNode.SuppressAnimations = false;
            
            // recreate context 
            Deps.DetailPanelController.ShowDetailPanel(semaphore);
        }
    }
}

/*
 * Shows how a semaphore is signaling and lets the player act on it. For manual semaphores, a
 * colored glyph shows whether the semaphore is allocated. For auto semaphores, the current route
 * and the perpetual toggle are shown instead. SetNode only stores the semaphore, and everything
 * visible is refreshed on each UI update. ChangeManualSignalState forwards to the board
 * semaphore's primary or secondary action. DeallocateAutoSignalRoute drops any perpetual target
 * and the current path, then passes the semaphore back to routing.
 */
using Game.Context;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Ctx = Game.Context.Ctx;

namespace Game.Hud.Detail.NodePanel
{
    public class SemaphoreSignalingDetail : Controller.AbstractUiView
    {
        [Header("Manual Signal")]
        public GameObject ManualHolder;
        public TextMeshProUGUI Signaling;

        [Header("Auto Signal")]
        public GameObject AutoHolder;
        public Toggle PerpetualToggle;
        public Tooltip PerpetualToggleTooltip;
        public RouteItem CurrentRoute;

        public CachedLocalizedString LsPerpetualToggleTooltipDisabled;
        public CachedLocalizedString LsPerpetualToggleTooltip;
        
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
            if (semaphore.Type == Semaphore.SemaphoreType.Manual)
            {
                ManualHolder.SetActive(true);
                AutoHolder.SetActive(false);

                // Allocated is shown in the dark allocated color; every other state uses the
                // occupied color.
                if (semaphore.AllocationState == Node.State.Allocated)
                {
                    Signaling.color = Ctx.Deps.Colors.AllocatedColorDark;
                    Signaling.text = "\uF638";
                }
                else
                {
                    Signaling.color = Ctx.Deps.Colors.OccupiedColor;
                    Signaling.text = "\uF63A";
                }
            }
            else if (semaphore.Type == Semaphore.SemaphoreType.Auto)
            {
                ManualHolder.SetActive(false);
                AutoHolder.SetActive(true);
                
                // The current route reuses the queue row view, with -1 as ordinal and the
                // single-item flag set.
                CurrentRoute.Init(semaphore, semaphore.CurrentRouteTo, -1, true);

                // Each update sets the toggle as interactable and assigns its enabled tooltip
                // text.
                PerpetualToggle.interactable = true;
                PerpetualToggleTooltip.Text = LsPerpetualToggleTooltip.GetLocalizedString();
            }
        }

        public void ChangeManualSignalState()
        {
            // Nothing happens without a manual routing controller. States other than Allocated and
            // Free are also ignored.
            if (semaphore == null || Ctx.Deps.GameControllers.ManualRoutingController == null)
                return;
            
            if (semaphore.AllocationState == Node.State.Allocated)
            {
                semaphore.BoardSemaphore.OnSecondaryAction();
            }
            else if (semaphore.AllocationState == Node.State.Free)
            {
                semaphore.BoardSemaphore.OnPrimaryAction();
            }
        }

        public void DeallocateAutoSignalRoute()
        {
            if (semaphore == null)
                return;
            
            // The steps run in this order: the perpetual target is cleared first, then the path is
            // deleted, and finally the semaphore is handed to NodeSelectedForRoute.
            if (semaphore.PerpetualAutoRouteTo != null)
                semaphore.PerpetualAutoRouteTo = null;

            Deps.RoutingController.DeletePathFromSemaphore(semaphore);
            Deps.RoutingController.NodeSelectedForRoute(semaphore);
        }
    }
}

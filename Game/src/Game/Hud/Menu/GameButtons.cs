using System;
using System.Collections;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Hud.Menu
{
    /// <summary>
    /// Provides interface to in-game panel buttons
    /// </summary>
    [Obsolete("In progress of being replaced by new UI")]
    public class GameButtons : MonoBehaviour
    {
        [Header("Play Mode - Left panels")]
        [SerializeField] private GameObject playModeLeftPanels;
        [SerializeField] private DebugPanel debugPanel;
        private        GamePanel    activePanel = GamePanel.None;
        private        bool         isEnabled = true;

        private enum GamePanel
        {
            None,
            Research,
            Contracts,
            ActiveContracts,
            Debug // Debug at the end to not shift existing indices
        }
        
        private void Awake()
        {
            if (!isEnabled)
            {
                return;
            }
            
            Ctx.Deps.EventManager.GameModeChanged += OnGameModeChanged;
            // Applies the current mode right away, since the event fires only on later mode
            // changes.
            OnGameModeChanged();
        }
        
        private void Start ()
        {
            DeactivateAll();
        }
        
        private void OnDestroy()
        {
            // Unsubscribes so the event manager holds no handler on a destroyed object.
            Ctx.Deps.EventManager.GameModeChanged -= OnGameModeChanged;
        }
        
        /// <summary>
        /// Control the contracts panel.
        /// </summary>
        [UsedImplicitly]
        public void ContractsClicked ()
        {
            if (!isEnabled)
            {
                return;
            }
            ToggleContracts();
        }
        
        private void OnGameModeChanged ()
        {
            if (Ctx.Deps.CurrentMode == GameMode.Play)
            {
                isEnabled = true;
                playModeLeftPanels.SetActiveWithCheck(true);
            }
            else
            {
                isEnabled = false;
                playModeLeftPanels.SetActiveWithCheck(false);
            }
        }
        
        [Obsolete("Currently offered contracts arent shown in 1 panel anymore, this method does nothing")]
        private void ToggleContracts ()
        {
            Debug.LogWarning("Received call to obsolete method of showing offered contracts");
        }
        
        public void ShowDebugPanel ()
        {
            // Read before DeactivateAll, which resets activePanel to None, so a second click on an
            // open debug panel closes it instead of reopening it.
            var wasSameActive = activePanel == GamePanel.Debug;
            DeactivateAll();
            if (!wasSameActive)
            {
                debugPanel.Show();
            }
            // Debug is recorded as active only when it was just shown, so the next call toggles it
            // closed.
            activePanel = wasSameActive ? GamePanel.None : GamePanel.Debug;
        }
        
        /// <summary>
        /// Closes all opened panels
        /// </summary>
        /// <returns>Whether there were any panels opened at the time of call</returns>
        public bool CloseAllPanels ()
        {
            // Outside play mode no close event is raised and the result is always false.
            if (!isEnabled)
            {
                return false;
            }
            
            // Captured before the reset below so the result reflects the state at the time of the
            // call.
            var panelWereOpened = activePanel != GamePanel.None;
            Ctx.Deps.EventManager.TriggerCloseAllPanelsAction();
            activePanel = GamePanel.None;
            return panelWereOpened;
        }
        
        [UsedImplicitly]
        public void CloseAll ()
        {
            if (!isEnabled)
            {
                return;
            }
            // Closing is deferred to the end of the frame so a panel opened by a click in the same
            // frame is also closed.
            StartCoroutine(CloseAllPanelsLate());
        }
        
        private IEnumerator CloseAllPanelsLate ()
        {
            if (!isEnabled)
            {
                yield return null;
            }
            // We need to wait till the end of frame (execution order) since some mouse clicks (events) are still
            // being reported and otherwise would not notice closing if there happens to be another panel opening at frame
            yield return new WaitForEndOfFrame();
            CloseAllPanels();
            yield return null;
        }
        
        /// <summary>
        /// Deactivates all panels
        /// </summary>
        /// <returns>Whether there were any panels opened at the time of call</returns>
        public bool DeactivateAll ()
        {
            if (!isEnabled)
            {
                return false;
            }
            return CloseAllPanels();
        }
    }
}

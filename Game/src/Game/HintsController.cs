/*
 * Keeps a per-level registry of hints keyed by unique ID and tracks which IDs the player has been
 * shown. Hints are told when the level starts, which also makes CanShowHint true. They are
 * unregistered and wiped, together with the seen set, when the board is cleared. The
 * do-not-show-again flag is persisted through PlayerSettings, and SavedHintsController snapshots
 * the seen IDs.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Hints;
using Game.Hud.InGame;
using Game.Hud.InGame.PanelControllers;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game
{
    public class HintsController : Controller.AbstractController
    {
        private List<IHint> hints = new List<IHint>();
        /// <summary>
        /// Mirrors the IDs in hints, so a duplicate registration is caught without scanning the
        /// list.
        /// </summary>
        private HashSet<string> hintIds = new HashSet<string>();
        private HashSet<string> seenHintIds = new HashSet<string>();
        private bool doNotShowAgain;

        public bool DoNotShowAgain
        {
            get { return doNotShowAgain; }
            set
            {
                // Written to player settings before the field, so the choice outlives the session;
                // Awake reads it back.
                PlayerSettings.SetDontShowHints(value);
                doNotShowAgain = value;
            }
        }

        public List<IHint> Hints
        {
            // Returns a copy, so callers can't change the registry through it.
            get { return new List<IHint>(hints); }
        }

        public bool Disabled;
        private bool initialized;

        protected override void Awake()
        {
            base.Awake();
            doNotShowAgain = PlayerSettings.GetDontShowHints();
        }

        private void OnEnable()
        {
            Deps.EventManager.BoardCleared += BoardCleared;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
        }

        private void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
            Deps.EventManager.BoardCleared -= BoardCleared;
        }

        public void RegisterHint(IHint hint)
        {
            // Checks activeSelf only: while this GameObject is switched off, hints are silently
            // dropped and never get OnRegistered.
            if (!gameObject.activeSelf) return;
            if (hintIds.Contains(hint.Id))
            {
                Debug.LogError($"Hint with ID `{hint.Id}` already registered.");
                return;
            }
            
            hints.Add(hint);
            hintIds.Add(hint.Id);
            
            hint.OnRegistered();
        }

        public bool CanShowHint()
        {
            return initialized && !Disabled && !Deps.LevelController.StartSettings.FromEditor;
        }

        public void ShowHint(string id, bool priority = false)
        {
            // Single throws unless exactly one registered hint has this ID. A display-once hint
            // that is already in the seen set is skipped.
            if (Hints.Single(h => h.Id == id).DisplayedOnlyOnce && seenHintIds.Contains(id)) return;
            // Without priority, the do-not-show-again setting still records the hint as seen, so a
            // display-once hint stays hidden even if the setting is switched off later.
            if (!priority && DoNotShowAgain)
            {
                seenHintIds.Add(id);
                return;
            }
            // During tests nothing is shown and the ID is not marked seen.
            if(Deps.SceneController.TestsActive) return;
            Deps.UI.FullscreenPanelController.HintsPanel.ShowHint(id, true);
            seenHintIds.Add(id);
        }

        public bool HasSeen(string id)
        {
            return seenHintIds.Contains(id);
        }

        private void BoardCleared()
        {
            foreach (var hint in hints)
            {
                hint.OnUnregistered();
            }

            // CanShowHint turns false until the next LevelStarted, and a Disabled flag set by a
            // loaded save is lifted.
            initialized = false;
            Disabled = false;
            hints.Clear();
            hintIds.Clear();
            seenHintIds.Clear();
            OnDisable();
            OnEnable();
        }

        private void LevelStarted(params object[] args)
        {
            initialized = true;
            foreach (var hint in hints)
            {
                hint.OnControllerInitialized();
            }
        }

        public void ToggleHints()
        {
            if (Deps.UI.FullscreenPanelController.IsFullscreenPanelShown(FullscreenPanelController.FullscreenPanelType.Hints))
            {
                Deps.UI.FullscreenPanelController.HideFullscreenPanel(FullscreenPanelController.FullscreenPanelType.Hints);
                return;
            }

            // Opens on the first registered hint marked VisibleInMenu; First throws if there is
            // none.
            Deps.UI.FullscreenPanelController.HintsPanel.ShowHint(hints.First(hint => hint.VisibleInMenu).Id, true);
        }

        public void CloseHints()
        {
            Ctx.Deps.UI.FullscreenPanelController.HideFullscreenPanel(FullscreenPanelController.FullscreenPanelType.Hints);
        }

        [System.Serializable]
        public class SavedHintsController
        {
            private readonly bool doNotShowAgain;
            private readonly List<string> seenIds;

            private SavedHintsController()
            {
            }

            public SavedHintsController(HintsController controller)
            {
                doNotShowAgain = controller.DoNotShowAgain;
                seenIds = controller.seenHintIds.ToList();
            }

            public void Load(HintsController controller)
            {
                // A save without a seen-ID list disables hints until the next board clear;
                // otherwise the stored IDs replace the current seen set.
                if (seenIds != null) controller.seenHintIds = new HashSet<string>(seenIds.ToList());
                else controller.Disabled = true;
            }
        }
    }
}

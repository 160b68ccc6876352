/*
 * Switches the detail area between the overview sub-panel and the train detail sub-panel. It also
 * shows or hides a left-side GameObject according to the level's scoring model, the interface
 * setting for the overview panel and whether a focus view is active. While enabled, it listens for
 * level start, train disposal, empty primary actions and interface configuration changes. The
 * private Enabled flag decides whether Overview and configuration changes take effect. A rush hour
 * level turns the flag off, and other levels restore the value captured in Awake.
 */
using Game.Context;
using Game.Controller;
using DG.Tweening;
using Game.Level;
using Game.Train;
using Game.Hud.Detail.Overview;
using Game.Hud.Detail.TrainPanel;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Detail
{
    public class DetailPanel : AbstractUiView
    {
        public enum Panel
        {
            Null,
            Train,
            Contract,
        }

        public OverviewPanel OverviewPanel;
        public TrainDetail TrainDetail;

        [Header("Misc")] 
        public LayoutElement PanelLeft;
        public GameObject LeftPanelGo;

        public bool EditModeDetail;
        /// <summary>
        /// Gate for Overview and OnInterfaceConfigurationChanged; startsEnabled keeps its Awake
        /// value so DefaultDisplayOfUselessDetails can restore it after a rush hour level set it
        /// false.
        /// </summary>
        private bool Enabled = true;
        private bool startsEnabled;
        
        /// <summary>
        /// Preferred size of PanelLeft cached in Awake so Standard can put it back after other code
        /// resizes the panel.
        /// </summary>
        private float leftWidth;
        private float leftHeight;

        protected override void Awake()
        {
            base.Awake();
            if (TrainDetail == null)
            {
                Debug.Log("You should see this only during TEST.");
            }

            if (PanelLeft != null)
            {
                leftWidth = PanelLeft.preferredWidth;
                leftHeight = PanelLeft.preferredHeight;
            }

            startsEnabled = Enabled;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Each subscription here is removed in OnDisable, so a disabled panel reacts to none
            // of these events; an empty primary action goes to Hide, which returns to the
            // overview.
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
            Deps.EventManager.StartListening(Deps.EventManager.TrainDisposed, TrainDisposed);
            Deps.EventManager.EmptyPrimaryAction += Hide;
            Deps.EventManager.InterfaceConfigurationChanged += OnInterfaceConfigurationChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
            Deps.EventManager.StopListening(Deps.EventManager.TrainDisposed, TrainDisposed);
            Deps.EventManager.EmptyPrimaryAction -= Hide;
            Deps.EventManager.InterfaceConfigurationChanged -= OnInterfaceConfigurationChanged;
        }

        private void LevelStarted(object[] args)
        {
            // Level start is ignored until the game controllers exist, because the display choice
            // below reads the level and interface controllers.
            if (Ctx.Deps.GameControllers == null)
            {
                return;
            }

            DefaultDisplayOfUselessDetails();
        }

        private void OnInterfaceConfigurationChanged()
        {
            if (!Enabled || Deps.CurrentMode == GameMode.Editor)
            {
                return;
            }

            // Only reacts while the overview sub-panel itself is shown, making the left panel
            // follow the interface setting.
            if (OverviewPanel.IsShownSelf() && !Deps.InterfaceController.OverviewPanelShown)
            {
                HideUselessDetails();
            }
            else if (OverviewPanel.IsShownSelf() && Deps.InterfaceController.OverviewPanelShown)
            {
                ShowUselessDetails();
            }
        }

        /// <summary>
        /// Picks the left panel state at level start. Outside the editor, a rush hour level hides
        /// it and sets Enabled false. Any other level with the overview setting off hides it. Every
        /// remaining case shows it. With no current level, the ?. chain yields null, which is not
        /// RushHour, so the second branch applies when the setting is off.
        /// </summary>
        public void DefaultDisplayOfUselessDetails()
        {
            if (Deps.CurrentMode != GameMode.Editor &&
                Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                HideUselessDetails();
                Enabled = false;
                return;
            }

            if (Deps.CurrentMode != GameMode.Editor &&
                Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour &&
                !Deps.InterfaceController.OverviewPanelShown)
            {
                HideUselessDetails();
                Enabled = startsEnabled;
                return;
            }

            ShowUselessDetails();
            Enabled = startsEnabled;
        }

        #region Show/Hide

        public void HideUselessDetails()
        {
            if (LeftPanelGo != null)
            {
                LeftPanelGo.SetActiveWithCheck(false);
            }
        }

        public void ShowUselessDetails()
        {
            if (LeftPanelGo != null)
            {
                LeftPanelGo.SetActiveWithCheck(true);
            }
        }

        /// <summary>
        /// args[0] is the disposed train; the detail view falls back to the overview only when it
        /// is showing that same train.
        /// </summary>
        private void TrainDisposed(object[] args)
        {
            if (!TrainDetail.IsShown())
            {
                // Train Detail is not shown
                return;
            }

            if (TrainDetail.Train != null && TrainDetail.Train.Equals((Train.Train) args[0]))
            {
                Overview();
            }
        }

        /// <summary>
        /// Does nothing while Enabled is false, so on rush hour levels the train detail is not
        /// closed here. Otherwise it shows the overview and hides the train detail. The left panel
        /// is visible only when the overview setting is on and no focus view is active.
        /// </summary>
        public void Overview()
        {
            if (!Enabled)
            {
                return;
            }

            OverviewPanel?.Show();
            TrainDetail?.Hide();
            if (Deps.InterfaceController.OverviewPanelShown && !Deps.FocusViewController.IsFocusViewActive())
            {
                ShowUselessDetails();
            }
            else
            {
                HideUselessDetails();
            }
        }

        /// <summary>
        /// Declared with new, so calls made through a DetailPanel reference return to the overview,
        /// while calls through the base type still run the base Hide.
        /// </summary>
        public new void Hide()
        {
            Overview();
        }

        public void Reset()
        {
            TrainDetail?.Reset();
        }

        public void Standard()
        {
            // Restores the size cached in Awake; PanelLeft must be assigned for this to run.
            PanelLeft.preferredWidth = leftWidth;
            PanelLeft.preferredHeight = leftHeight;
        }

        #endregion
    }
}

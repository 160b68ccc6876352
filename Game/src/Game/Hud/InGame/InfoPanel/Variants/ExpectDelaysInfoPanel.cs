/*
 * Provides a single-instance info panel, placed on the left by default, that lets the user fire
 * incidents on demand and break the selected train, along with a saved-state type that recreates
 * the panel. The model reaches the running disruption system through the global context and looks
 * up incident modules by type. Each trigger checks that its module can fire, then fires it with a
 * fresh random seed flagged as debug. Breaking a train instead sends a malfunction command through
 * the command controller. The view binds a configuration subview at init. On each UI update it
 * enables each assigned button only when expect delays is on in the level's start settings and the
 * matching model check passes.
 */
using System;
using Game.Configuration;
using Game.Context;
using Game.Hud.ExpectDelays;
using Game.Level;
using Game.Maintenance;
using Game.Hud;
using Game.Maintenance.Incidents;
using Multiplayer.Commands.Game;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class ExpectDelaysInfoPanelModel : InfoPanelModel
    {
        public override Type ViewType => typeof(ExpectDelaysInfoPanelView);

        public override bool HasHint => false;
        public override bool HasSettings => false;
        public override bool CanExpand => false;
        public override string PanelIcon => "\uF071";
        public override PanelLocation PreferredInstantiateLocation => PanelLocation.Left;
        public override bool SingleInstance => true;

        public ExpectDelaysInfoPanelModel(PanelLocation panelLocation = PanelLocation.Preferred)
            : base(panelLocation, PanelOwnership.User)
        {
        }

        public override SavedInfoPanelModel GetSavedState()
        {
            return new SavedExpectDelaysInfoPanelModel(this);
        }

        /// <summary>
        /// Null when there is no level controller, and ExpectDelaysEnabled then falls back to
        /// false.
        /// </summary>
        private IMapSettings Settings => Context.Ctx.Deps.LevelController?.StartSettings;

        /// <summary>
        /// The 'as' cast yields null if the registered disruption system is another type. Every
        /// module lookup then returns null, each CanFire flag reads false and each trigger returns
        /// without firing.
        /// </summary>
        private DisruptionsController DisruptionSystem => Context.Ctx.Deps.DisruptionSystem as DisruptionsController;

        public bool ExpectDelaysEnabled => Settings?.ExpectDelaysEnabled ?? false;

        /// <summary>
        /// Each flag is false whenever its module is missing; both weather flags query the same
        /// WeatherIncidentModule.
        /// </summary>
        public bool CanFireBreakdown => GetModule<CleanBreakdownModule>()?.CanFire() ?? false;
        public bool CanFireBadWeather => GetModule<WeatherIncidentModule>()?.CanFire() ?? false;
        public bool CanFireCriticalWeather => GetModule<WeatherIncidentModule>()?.CanFire() ?? false;
        public bool CanFireElectrical => GetModule<ElectricalIncidentModule>()?.CanFire() ?? false;

        /// <summary>
        /// Uses the same conditions as BreakSelectedTrain, so the view greys out the button exactly
        /// when the action would do nothing: no selection, a service loco, or a train already
        /// broken down.
        /// </summary>
        public bool CanBreakSelectedTrain
        {
            get
            {
                var train = Context.Ctx.Deps.SelectionController.SelectedTrain;
                return train != null && !train.IsServiceLoco && !train.IsBrokenDown;
            }
        }

        /// <summary>
        /// Repeats the CanFire check instead of relying on the button's interactable state, so a
        /// click that arrives after the module stops being available is ignored.
        /// </summary>
        public void TriggerTrainBreakdown()
        {
            var module = GetModule<CleanBreakdownModule>();
            if (module == null || !module.CanFire()) return;
            // Unity's int overload of Random.Range excludes the upper bound, so the seed falls
            // between int.MinValue and int.MaxValue - 1.
            var seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            module.Fire(new IncidentFireContext(seed, isDebug: true));
        }

        public void TriggerBadWeather()
        {
            var module = GetModule<WeatherIncidentModule>();
            if (module == null || !module.CanFire()) return;
            var seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            // Uses the same module as TriggerCriticalWeather; only the WeatherMode passed to
            // FireMode differs.
            module.FireMode(new IncidentFireContext(seed, isDebug: true), WeatherMode.Bad);
        }

        public void TriggerCriticalWeather()
        {
            var module = GetModule<WeatherIncidentModule>();
            if (module == null || !module.CanFire()) return;
            var seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            module.FireMode(new IncidentFireContext(seed, isDebug: true), WeatherMode.Critical);
        }

        public void TriggerElectricalOutage()
        {
            var module = GetModule<ElectricalIncidentModule>();
            if (module == null || !module.CanFire()) return;
            var seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            module.Fire(new IncidentFireContext(seed, isDebug: true));
        }

        public void BreakSelectedTrain()
        {
            var train = Context.Ctx.Deps.SelectionController.SelectedTrain;
            if (train == null) return;
            if (train.IsServiceLoco || train.IsBrokenDown) return;

            // The breakdown goes out as a command rather than by changing the train here, with the
            // severity fixed at 0.5 for this manual break.
            Context.Ctx.Deps.CommandController.SendCommand(new MalfunctionHappenedCommand
            {
                Type = DisruptionType.TrainBreakdown,
                AffectedTrain = train,
                Severity = 0.5f
            });
        }

        /// <summary>
        /// The class and IIncidentModule constraints allow the result to be null; it is null when
        /// no disruption system is available.
        /// </summary>
        private T GetModule<T>() where T : class, IIncidentModule
        {
            var ds = DisruptionSystem;
            return ds?.GetIncidentModule<T>();
        }
    }

    /// <summary>
    /// Serializable snapshot that holds only the base panel state, because the model has no fields
    /// of its own to persist.
    /// </summary>
    [Serializable]
    public class SavedExpectDelaysInfoPanelModel : InfoPanelModel.SavedInfoPanelModel
    {
        /// <summary>
        /// Gives the class a parameterless constructor without exposing it to other callers.
        /// </summary>
        private SavedExpectDelaysInfoPanelModel()
        {
        }

        public SavedExpectDelaysInfoPanelModel(ExpectDelaysInfoPanelModel model) : base(model)
        {
        }

        public override InfoPanelModel Load()
        {
            // Rebuilds the panel at the saved location, then LoadBase applies the rest of the base
            // state to the new model.
            var model = new ExpectDelaysInfoPanelModel(CurrentPanelLocation);
            LoadBase(model);
            return model;
        }
    }

    public class ExpectDelaysInfoPanelView : InfoPanelView
    {
        [SerializeField] private ExpectDelaysConfigurationView configView;
        [SerializeField] private NormalButton triggerTrainBreakdownButton;
        [SerializeField] private NormalButton triggerBadWeatherButton;
        [SerializeField] private NormalButton triggerCriticalWeatherButton;
        [SerializeField] private NormalButton triggerElectricalOutageButton;
        [SerializeField] private NormalButton breakSelectedTrainButton;

        private ExpectDelaysInfoPanelModel panelModel;
        private InfoPanelWithTitlebarView titleBarView;

        public override float DefaultWidth => 800;
        public override float ExpandedWidth => 800;

        protected override void Awake()
        {
            base.Awake();
            // Init calls titleBarView.Init, so Awake must run before Init or that call hits a null
            // reference.
            titleBarView = GetComponent<InfoPanelWithTitlebarView>();
        }

        public override void Init(InfoPanelModel model)
        {
            base.Init(model);
            // Init expects an ExpectDelaysInfoPanelModel. With any other model the cast leaves
            // panelModel null, and OnUiUpdate and the click handlers then dereference null.
            panelModel = model as ExpectDelaysInfoPanelModel;
            titleBarView.Init(model);

            configView.Bind(new LiveExpectDelaysSource());
            configView.SetEnableRowVisible(false);
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // Read once per update and shared by all five buttons, so turning delays off disables
            // every one of them whatever the module state.
            var delaysEnabled = panelModel.ExpectDelaysEnabled;
            configView.Refresh();
            configView.SetEnableInteractable(true);

            // Each null check lets the prefab leave that button unassigned.
            if (triggerTrainBreakdownButton != null)
                triggerTrainBreakdownButton.Interactable = delaysEnabled && panelModel.CanFireBreakdown;

            if (triggerBadWeatherButton != null)
                triggerBadWeatherButton.Interactable = delaysEnabled && panelModel.CanFireBadWeather;

            if (triggerCriticalWeatherButton != null)
                triggerCriticalWeatherButton.Interactable = delaysEnabled && panelModel.CanFireCriticalWeather;

            if (triggerElectricalOutageButton != null)
                triggerElectricalOutageButton.Interactable = delaysEnabled && panelModel.CanFireElectrical;

            if (breakSelectedTrainButton != null)
                breakSelectedTrainButton.Interactable = delaysEnabled && panelModel.CanBreakSelectedTrain;
        }

        /// <summary>
        /// Click handlers forward to the model, whose methods repeat their own availability checks.
        /// </summary>
        public void TriggerTrainBreakdownClicked() => panelModel.TriggerTrainBreakdown();
        public void TriggerBadWeatherClicked() => panelModel.TriggerBadWeather();
        public void TriggerCriticalWeatherClicked() => panelModel.TriggerCriticalWeather();
        public void TriggerElectricalOutageClicked() => panelModel.TriggerElectricalOutage();
        public void BreakSelectedTrainClicked() => panelModel.BreakSelectedTrain();
    }
}

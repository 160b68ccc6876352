using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.InfoPanel;
using Game.Level;
using Game.Placeables;
using Game.Schedule;
using Game.Time;
using Game.Placeables.Items;
using Utils;

namespace Game.Hud.InGame.InfoPanel.Variants;

/// <summary>
/// Model for a trial contract panel; tracks whether the trial train runs faster or slower than its
/// schedule.
/// </summary>
public class TrialTrainInfoPanelModel : InfoPanelModel
{
    public Game.Contract.Contract Contract { get; private set; }

    public ContractSatisfactionBarModel ContractSatisfactionBarModel;

    public TrialTrainInfoPanelModel(Game.Contract.Contract contract, PanelLocation panelLocation, PanelOwnership panelOwnership) : base(panelLocation, panelOwnership)
    {
        Contract = contract;
        ContractSatisfactionBarModel = new ContractSatisfactionBarModel(contract);
        // Computed once here and refreshed only by schedule change events, not on every read.
        possibleRewardImprovement = Contract.GetPossibleRewardImprovement();

        // This subscription keeps the model alive; Cleanup must run to remove it.
        Context.Ctx.Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        Context.Ctx.Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
    }

    private int possibleRewardImprovement;

    private void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> station, TimeSpan? scheduleChange)
    {
        // Only schedule changes of this contract's prototype train update the value; other trains
        // are ignored.
        if (train.IsPrototype && train.ContractLeg.Contract == Contract)
        {
            possibleRewardImprovement = Contract.GetPossibleRewardImprovement();
        }
    }

    public override Type ViewType => typeof(TrialTrainInfoPanelView);
    public override bool HasHint => false;
    public override bool HasSettings => false;
    public override bool CanExpand => false;
    public override string PanelIcon => "!";
    /// <summary>
    /// Once the contract leaves TRIAL (accepted, declined or otherwise) the view removes the panel.
    /// </summary>
    public bool ShouldRemove => Contract.Status != ContractStatus.TRIAL;
    /// <summary>
    /// The name comes from the last leg's prototype, so a contract with no legs would throw here.
    /// </summary>
    public string TrainName => Contract.Legs.Last().Prototype.ReportingNumber;
    public bool IsFasterThanSchedule => possibleRewardImprovement > 0;
    public bool IsSlowerThanSchedule => possibleRewardImprovement < 0;
    /// <summary>
    /// Direct acceptance only when the improvement is exactly zero; any gain or loss needs
    /// adjusting first.
    /// </summary>
    public bool DirectAcceptancePossible => !IsFasterThanSchedule && !IsSlowerThanSchedule;

    /// <summary>
    /// Has no setter and no initializer here, so it stays at the default PanelLocation.
    /// </summary>
    public override PanelLocation PreferredInstantiateLocation { get; }

    public override SavedInfoPanelModel GetSavedState()
    {
        return new SavedTrialTrainModel(this);
    }

    public void AcceptContract()
    {
        Ctx.Deps.ContractController.AcceptContractConditions(Contract);
    }

    public void RejectContract()
    {
        Ctx.Deps.ContractController.DeclineContractConditions(Contract);
    }

    public void Detail()
    {
        Ctx.Deps.FocusViewController.ShowView(new ActiveContractFocusView(null), Contract);
    }

    [Serializable]
    public class SavedTrialTrainModel : SavedInfoPanelModel
    {
        private Game.Contract.Contract.SavedContractReference contract;

        private SavedTrialTrainModel()
        {
        }

        public SavedTrialTrainModel(TrialTrainInfoPanelModel infoPanelModel) : base(infoPanelModel)
        {
            contract = new Game.Contract.Contract.SavedContractReference(infoPanelModel.Contract);
        }

        public override InfoPanelModel Load()
        {
            // The contract is rebuilt from its saved reference, and the constructor subscribes to
            // schedule events again.
            var instance = new TrialTrainInfoPanelModel(contract.Load(), CurrentPanelLocation, Ownership);
            LoadBase(instance);
            return instance;
        }
    }
}

using FMODUnity;
using TMPro;
using Game.Placeables;
using Utils;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants;

/// <summary>
/// View for a trial contract panel; shows run hints and swaps accept and detail buttons for an
/// adjust button.
/// </summary>
public class TrialTrainInfoPanelView : InfoPanelView
{
    public GameObject AcceptButton => acceptButton;

    [SerializeField] private FMODUnity.EventReference showSound;
    [SerializeField] private TextMeshProUGUI trainName;
    [SerializeField] private GameObject fasterRun;
    [SerializeField] private GameObject delayedRun;
    [SerializeField] private GameObject acceptButton;
    [SerializeField] private GameObject detailButton;
    [SerializeField] private GameObject adjustButton;
    [SerializeField] private ContractSatisfactionBarView satisfactionBar;

    private TrialTrainInfoPanelModel trialTrainInfoPanelModel;


    public override void Init(InfoPanelModel model)
    {
        base.Init(model);
        trialTrainInfoPanelModel = model as TrialTrainInfoPanelModel;
        
        trainName.text = trialTrainInfoPanelModel.TrainName;
        satisfactionBar.Refresh(trialTrainInfoPanelModel.ContractSatisfactionBarModel);
        // The sound plays on every Init, including panels restored from a save.
        RuntimeManager.PlayOneShot(showSound);
    }

    protected override void OnUiUpdate()
    {
        base.OnUiUpdate();
        
        // check if we still should be present
        if (trialTrainInfoPanelModel.ShouldRemove)
        {
            trialTrainInfoPanelModel.RemovePanel();
            return;
        }

        fasterRun.SetActiveWithCheck(trialTrainInfoPanelModel.IsFasterThanSchedule);
        delayedRun.SetActiveWithCheck(trialTrainInfoPanelModel.IsSlowerThanSchedule);
        
        // Adjust is shown exactly when accept and detail are hidden, so only one set is visible at
        // a time.
        adjustButton.SetActiveWithCheck(!trialTrainInfoPanelModel.DirectAcceptancePossible);
        detailButton.SetActiveWithCheck(trialTrainInfoPanelModel.DirectAcceptancePossible);
        acceptButton.SetActiveWithCheck(trialTrainInfoPanelModel.DirectAcceptancePossible);
    }
    
    #region event handling
    
    public void AcceptedClicked()
    {
        // Clicks are ignored while the main menu, system upgrades or contracts screen is open.
        if (Deps.MenuController.MainMenuShown || Deps.MenuController.SystemUpgradesShown || Deps.MenuController.ContractsShown) return;
        trialTrainInfoPanelModel.AcceptContract();
    }

    public void RejectClicked()
    {
        if (Deps.MenuController.MainMenuShown || Deps.MenuController.SystemUpgradesShown || Deps.MenuController.ContractsShown) return;
        trialTrainInfoPanelModel.RejectContract();
    }

    public void DetailClicked()
    {
        if (Deps.MenuController.MainMenuShown || Deps.MenuController.SystemUpgradesShown || Deps.MenuController.ContractsShown) return;
        trialTrainInfoPanelModel.Detail();
    }
    
    #endregion
}

using System;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.InfoPanel;
using Game.Level;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Schedule;
using Game.Time;
using Utils;
using Game.Tasks;
using Game.Train;
using JetBrains.Annotations;

namespace Game.Hud.InGame.InfoPanel.Variants;

/// <summary>
/// Model for the tutorial task panel; always owned by the user and placed on the left.
/// </summary>
public class TasksInfoPanelModel : InfoPanelModel
{
    public Task ShownTask { get; private set; }

    public TasksInfoPanelModel(PanelLocation panelLocation, Task task) : base(panelLocation, PanelOwnership.User)
    {
        ShownTask = task;
    }

    public override Type ViewType => typeof(TasksInfoPanelView);
    public override bool HasHint => false;
    public override bool HasSettings => false;
    public override bool CanExpand => false;
    public override string PanelIcon => "\uF0AE";
    public override PanelLocation PreferredInstantiateLocation => PanelLocation.Left;

    public void SkipTask()
    {
        // Narration and tasks are cleared before the chapter finishes.
        Context.Ctx.Deps.NarrationController.Clear();
        Context.Ctx.Deps.GameControllers.TasksController.Clear();
        Context.Ctx.Deps.StoryController.FinishChapter();
        if (Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
        {
            // Records in player settings that the RushHour tutorial was played, even though it was
            // skipped.
            PlayerSettings.SetPlayedWavesOfChaos(true);
        }
    }

    public void SkipLevelTutorial()
    {
        Context.Ctx.Deps.StoryController.FinishChapter();
        Context.Ctx.Deps.StoryController.Clear();
        Context.Ctx.Deps.NarrationController.Clear();
        Context.Ctx.Deps.GameControllers.TasksController.Clear();
        
        // Only endless levels get the research unlock and starter contract below.
        if (!Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Endless)
        {
            return;
        }
        
        Context.Ctx.Deps.ResearchController.UnlockingConstraint = null;

        // A starter contract is only made when the player has none, so skipping twice does not add
        // a second one.
        if (Context.Ctx.Deps.ContractController.Contracts.Count > 0)
        {
            return;
        }

        // The train's end time is the current time rounded up with a ten-second argument to
        // CeilToNextMinute.
        var trainEndTime = Context.Ctx.Deps.GameControllers.TimeController.CurrentTime.CeilToNextMinute(TimeSpan.FromSeconds(10));
        var train = TrainLibray.DejviceBubnyDejvice("Com101", trainEndTime);
        var contract = Context.Ctx.Deps.ContractController.CreateContractFromPrototype(train, TrainType.COMMUTER, train.ScheduledVisits.First().Station, ReuseMode.ARRIVE_EXIT, "101",
            true, TimeSpan.FromHours(1), 1, null, 4000, 400, 100, 33, 1, 0, ContractStatus.OFFERED);
        // Created as OFFERED, then accepted at once, so the player starts with one running
        // commuter contract.
        Context.Ctx.Deps.ContractController.AcceptContract(contract);
    }

    public void ShowMessagesLog()
    {
        Ctx.Deps.MenuController.ShowMessagesLog();
    }

    [Serializable]
    public class SavedTasksInfoPanelModel : SavedInfoPanelModel
    {
        private SavedTasksInfoPanelModel()
        {
        }

        public SavedTasksInfoPanelModel(TasksInfoPanelModel model) : base(model)
        {
        }

        public TasksInfoPanelModel Load(Task task)
        {
            var infoPanelModel = new TasksInfoPanelModel(CurrentPanelLocation, task);
            LoadBase(infoPanelModel);
            return infoPanelModel;
        }

        /// <summary>
        /// Returns null because restoring needs a task; callers must use Load(Task) instead.
        /// </summary>
        public override InfoPanelModel Load()
        {
            return null;
        }
    }

    public override SavedInfoPanelModel GetSavedState()
    {
        return new SavedTasksInfoPanelModel(this);
    }
}

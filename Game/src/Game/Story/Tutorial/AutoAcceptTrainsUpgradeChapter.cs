/*
 * Runs a tutorial step in three stages. On activation it hides the blackout overlay and the detail
 * panel, then plays the "auto_accept_upgrade_hint" narration after a 3 second delay. When that
 * narration stops, a task to unlock the auto-accept upgrade is added, sized by the research item's
 * primary points. When that task is fulfilled, an explanation task for the "Dejvice" station is
 * added and stored as lastTask. Only the base state is saved.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;

namespace Game.Story.Tutorial;

public class AutoAcceptTrainsUpgradeChapter : Chapter
{
    public override bool ShouldActivate => true;

    protected override void AfterActivationOrLoadAsActive()
    {
        base.AfterActivationOrLoadAsActive();
        Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
        Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
        Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    private void OnNarrationStopped(Narrations.Narration narration)
    {
        // Each time a narration with this voiceover stops, another unlock task is added.
        if (narration.Voiceover == "auto_accept_upgrade_hint")
        {
            Ctx.Deps.GameControllers.TasksController.AddTask(UnlockAutoAcceptTrainsUpgradeTask.Create(Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.AutomationAutoAccept).PrimaryPointsNeeded));
        }
    }

    private void TaskFulfilled(Task task)
    {
        // Runs for every fulfilled task, before the type check, so any task completion resets the
        // time speed.
        Ctx.Deps.GameControllers.TimeController.TimeNormal();
        if (task is not UnlockAutoAcceptTrainsUpgradeTask) return;
        Station station = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
        lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(AutoAcceptTrainsUpgradeExplainTask.Create(station));
    }

    public override void OnActivate()
    {
        base.OnActivate();
        Ctx.Deps.OverlayController.HideBlackoutOverlay(0.5f);
        Ctx.Deps.ActiveDetailPanel.Hide();
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("auto_accept_upgrade_hint").WithDelay(3f));
    }

    public override SavedChapterState GetSavedState() => new AutoAcceptTrainsUpgradeChapterState(this);

    [Serializable]
    public class AutoAcceptTrainsUpgradeChapterState : SavedChapterState
    {
        private AutoAcceptTrainsUpgradeChapterState() { }

        public AutoAcceptTrainsUpgradeChapterState(AutoAcceptTrainsUpgradeChapter item) : base(item) { }

        public override Chapter Load()
        {
            var chapter = new AutoAcceptTrainsUpgradeChapter();
            LoadBase(chapter);
            return chapter;
        }
    }
}

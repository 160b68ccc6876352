/*
 * Sets up the first contract exercise. Activation plays "prepare_for_contract" and sets normal
 * time speed. When that narration stops, a PrepareForNewContractTask for "Dejvice" is added with a
 * deadline taken from the schedule of the earliest suitable commuter contract. If there is no such
 * contract, the deadline is two minutes from now.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Tasks;

namespace Game.Story.Tutorial;

public class BeforeContractsChapter : Chapter
{
    public override bool ShouldActivate => true;

    protected override void AfterActivationOrLoadAsActive()
    {
        base.AfterActivationOrLoadAsActive();
        Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    private void OnNarrationStopped(Narrations.Narration narration)
    {
        if (narration.Voiceover != "prepare_for_contract") return;

        var stationQuest = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
        // Threshold three minutes ahead. Only trains whose last scheduled time is at or after it
        // count.
        var pauseNeeded = Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(3));
        // Keeps single-leg commuter contracts whose current or next train passes the threshold.
        // They are ordered by the qualifying train's time, preferring the current train, and the
        // earliest is taken, or null if none match.
        var testContract = Ctx.Deps.ContractController.Contracts
          .Where(c => c.TrainType == Contract.TrainType.COMMUTER
            && c.Legs.Count == 1
            && (c.Legs.Single().CurrentTrain != null && c.Legs.Single().CurrentTrain.LastScheduled.From >= pauseNeeded
              || c.Legs.Single().NextTrain != null && c.Legs.Single().NextTrain.LastScheduled.From >= pauseNeeded))
          .OrderBy(c => c.Legs.Single().CurrentTrain?.LastScheduled.From >= pauseNeeded ? c.Legs.Single().CurrentTrain.LastScheduled.From : c.Legs.Single().NextTrain.LastScheduled.From)
          .FirstOrDefault();
        // A null current train compares as false, so the next train is used. For example, at 08:00
        // the threshold is 08:03. A current train with LastScheduled.From at 08:10 qualifies, and
        // if its last ScheduledVisits entry also starts at 08:10, the deadline is 08:09.
        var timeNeeded = testContract is null
          ? Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(2))
          : testContract.Legs.Single().CurrentTrain?.LastScheduled.From >= pauseNeeded
            ? testContract.Legs.Single().CurrentTrain.ScheduledVisits.Last().From.Subtract(TimeSpan.FromMinutes(1))
            : testContract.Legs.Single().NextTrain.ScheduledVisits.Last().From.Subtract(TimeSpan.FromMinutes(1));
        lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(PrepareForNewContractTask.Create(stationQuest, timeNeeded));
    }

    public override void OnActivate()
    {
        base.OnActivate();
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("prepare_for_contract", true));
        Ctx.Deps.GameControllers.TimeController.TimeNormal();
    }

    public override SavedChapterState GetSavedState() => new BeforeContractsChapterState(this);

    [Serializable]
    public class BeforeContractsChapterState : SavedChapterState
    {
        private BeforeContractsChapterState() { }

        public BeforeContractsChapterState(BeforeContractsChapter item) : base(item) { }

        public override Chapter Load()
        {
            var chapter = new BeforeContractsChapter();
            LoadBase(chapter);
            return chapter;
        }
    }

}

/*
 * Moves the tutorial from routing practice to the first train. Activation frees all semaphores,
 * forces full music intensity and plays "routing_practice_finished". When that narration stops,
 * the train arrival illustration starts and time resumes at normal speed. Coffee and Contract are
 * public steps. Contract builds a commuter contract from a prototype train, spawns trains from the
 * timetable and runs the "coffee2" narration. Skipping creates the contract only when no contract
 * exists, and finishing hides the blackout overlay.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Level;
using Game.Narrations;

namespace Game.Story.Tutorial;

public class BeforeFirstTrainChapter : NarrativeChapter
{
    protected override void AfterActivationOrLoadAsActive()
    {
        base.AfterActivationOrLoadAsActive();
        Ctx.Deps.EventManager.NarrationStopped += NarrationStopped;
        // Applied on activation and on load as active, so a reload also clears the stopped flag
        // and the speed constraint.
        Ctx.Deps.GameControllers.TimeController.Stopped = false;
        Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 1;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Ctx.Deps.EventManager.NarrationStopped -= NarrationStopped;
    }

    public void Coffee()
    {
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("coffee1"));
    }

    public void Contract()
    {
        GenerateContract();
        RunNarration(new NarrationDefinition("coffee2"));
    }

    private void NarrationStopped(Narrations.Narration narration)
    {
        if (narration.Voiceover != "routing_practice_finished") return;
        Ctx.Deps.IllustrationController.StartTrainArrivalIllustration();
        Ctx.Deps.GameControllers.TimeController.ResumeTime();
        Ctx.Deps.GameControllers.TimeController.TimeNormal();
    }

    private void GenerateContract()
    {
        // Trains never start before 08:01. At 07:30 the start is 08:01, and at 09:15 it is 09:15.
        var trainStart = Ctx.Deps.GameControllers.TimeController.CurrentTime < TimeSpan.FromHours(8) ? new TimeSpan(8, 1, 0) : Ctx.Deps.GameControllers.TimeController.CurrentTime;
        var train = TrainLibray.DejviceBubnyDejvice("Com101", trainStart);
        // The contract is tied to the station of the train's first scheduled visit. The remaining
        // arguments are passed as given.
        Ctx.Deps.ContractController.CreateContractFromPrototype(train, Game.Contract.TrainType.COMMUTER, train.ScheduledVisits.First().Station, Game.Contract.ReuseMode.ARRIVE_EXIT, "101", true, TimeSpan.FromHours(1), 1, 1, 4000, 400, 100, 33);
        Ctx.Deps.GameControllers.TrainSpawnController.SpawnFromTimetable();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        // Let the signals unlock.
        foreach (var s in Ctx.Deps.NodeRepository.GetSemaphores())
        {
            Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(s);
        }

        Ctx.Deps.MusicController.SetIntensityOverride(1f, true);

        Ctx.Deps.NarrationController.Play(new NarrationDefinition("routing_practice_finished", true));
    }

    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.OverlayController.HideBlackoutOverlay();
    }

    public override void OnSkip()
    {
        base.OnSkip();
        // Avoids a second contract when one already exists, for example after Contract has run.
        if (Ctx.Deps.ContractController.Contracts.Count == 0)
        {
            GenerateContract();
        }
    }

    public override SavedChapterState GetSavedState() => new BeforeFirstTrainChapterState(this);

    [Serializable]
    public class BeforeFirstTrainChapterState : SavedNarrativeChapterState
    {
        private BeforeFirstTrainChapterState() { }

        public BeforeFirstTrainChapterState(BeforeFirstTrainChapter item) : base(item) { }

        /// <summary>
        /// The chapter has no fields of its own, so only the base state is restored.
        /// </summary>
        public override Chapter Load()
        {
            BeforeFirstTrainChapter chapt = new BeforeFirstTrainChapter();
            LoadBase(chapt);
            return chapt;
        }
    }
}

/*
 * Tutorial chapter that teaches replacing a manual signal with an auto signal. The trigger's node
 * list supplies the manual semaphore to replace as its first element. Activation plays an intro
 * and pauses time. When the intro stops, the chapter either plays a failure narration or adds a
 * LearnAutoSignalTask for the semaphore now on that cell. Building a manual signal at that point,
 * or bulldozing anything there, marks the chapter failed. A path created from that point is
 * recorded for the task. Finishing registers the sensors note chapter. OnDestroy detaches every
 * handler and resumes time.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Story.Triggers;
using Game.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class LearnAutoSignalChapter : TriggerBasedChapter<List<Node>> {
    /// <summary>
    /// Kept only for its GridPoint; the handlers compare grid points rather than instances.
    /// </summary>
    private Semaphore manualSignalToReplace;
    /// <summary>
    /// Set by the semaphore handlers and read when the intro ends or when the task is fulfilled.
    /// </summary>
    private bool chapterWasFailed;
    /// <summary>
    /// Recorded before the task exists, so a path made during the intro is still passed to the
    /// task.
    /// </summary>
    private bool pathCreated;
    
    protected override bool DelayedActivationAllowed => false;

    public LearnAutoSignalChapter() {
      SetTrigger(new LearnAutoSignalTrigger());
    }

    protected override bool OnTrigger(List<Node> context) {
      // The first node must be a Semaphore: an empty list throws an index error and any other node
      // type throws on the cast.
      manualSignalToReplace = (Semaphore)context[0];
      return true;
    }
    protected override void AfterActivationOrLoadAsActive() {
      base.AfterActivationOrLoadAsActive();
      Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
      Ctx.Deps.EventManager.SemaphoreBuilt += OnSemaphoreBuilt;
      Ctx.Deps.EventManager.SemaphoreBulldozed += OnSemaphoreBulldozed;
      Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
      // PathCreated uses the StartListening/StopListening channel instead of a C# event; OnDestroy
      // undoes it with StopListening.
      Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
    }

    public override void OnActivate() {
      base.OnActivate();
      Ctx.Deps.NarrationController.Play(new NarrationDefinition("learn_auto_signal_intro").Immediately());
      // Time stays paused for the whole chapter; ResumeTime in OnDestroy undoes this.
      Ctx.Deps.GameControllers.TimeController.PauseTime(false);
      trigger.Clear();
    }

    private void OnNarrationStopped(Narration narration) {
      if (narration.Voiceover == "learn_auto_signal_intro") {
        if (chapterWasFailed) {
          RunNarration(new NarrationDefinition("auto_signal_learn_failed"));
        } else {
          // Reads the semaphore now on the cell at the stored point, not the stored instance, and
          // passes along whether a path from that point already exists.
          lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(
            LearnAutoSignalTask.Create(Ctx.Deps.GameGrid.GetGridCell(manualSignalToReplace.GridPoint).GetBoardSemaphore().Semaphore, pathCreated)
          );
        }
      }
    }
    
    private void OnSemaphoreBuilt(Semaphore semaphore) {
      // Only a manual signal at that point counts as failure; building an auto signal there does
      // not.
      if (semaphore.GridPoint.Equals(manualSignalToReplace.GridPoint) && semaphore.Type == Semaphore.SemaphoreType.Manual) {
        chapterWasFailed = true;
      }
    }

    private void OnSemaphoreBulldozed(Semaphore semaphore) {
      // Removing whatever signal stands at that point counts as failure.
      if (semaphore.GridPoint.Equals(manualSignalToReplace.GridPoint)) {
        chapterWasFailed = true;
      }
    }

    private void OnTaskFulfilled(Task task) {
      // The task can still be fulfilled after a failure, so the failure narration is played here
      // as well.
      if (task is LearnAutoSignalTask && chapterWasFailed) {
        lastTask = null;
        RunNarration(new NarrationDefinition("auto_signal_learn_failed"));
      }
    }

    public override void OnFinish() {
      base.OnFinish();
      // Passes 30 and a timer built from zero and five minutes; their meaning is defined by the
      // sensors note chapter and Timer.
      Ctx.Deps.StoryController.RegisterChapter(new UnlockSensorsNoteChapter(30, new Timer(System.TimeSpan.Zero, System.TimeSpan.FromMinutes(5))));
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
      Ctx.Deps.EventManager.SemaphoreBuilt -= OnSemaphoreBuilt;
      Ctx.Deps.EventManager.SemaphoreBulldozed -= OnSemaphoreBulldozed;
      Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
      Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
      Ctx.Deps.GameControllers.TimeController.ResumeTime();
    }

    private void OnPathCreated(object[] args) {
      // Args whose first element is not a Path are ignored; only a path whose origin sits at the
      // signal's grid point sets the flag.
      if (args[0] is Path pathCreated) {
        var origin = pathCreated.Origin.GridPoint;
        var target = manualSignalToReplace.GridPoint;
        if (origin == target) {
          this.pathCreated = true;
        }
      }
    }
    
    public override SavedChapterState GetSavedState() {
      return new LearnAutoSignalChapterState(this);
    }
    
    [System.Serializable]
    public class LearnAutoSignalChapterState : TriggerBasedChapterState {
      private SavedNodeReference manualSignalToReplace;
      private bool chapterWasFailed;
      private bool pathCreated;
      
      private LearnAutoSignalChapterState() { }
      public LearnAutoSignalChapterState(LearnAutoSignalChapter item) : base(item) {
        // With no semaphore captured, the reference stays null and Load restores a null semaphore.
        if (item.manualSignalToReplace != null) {
          manualSignalToReplace = new SavedNodeNameReference(item.manualSignalToReplace);
        }
        chapterWasFailed = item.chapterWasFailed;
        pathCreated = item.pathCreated;
        trigger = new LearnAutoSignalTrigger.LearnAutoSignalTriggerState((LearnAutoSignalTrigger)item.trigger);
      }

      public override Chapter Load() {
        // The `as` cast yields null if the named node no longer resolves to a Semaphore.
        var chapter = new LearnAutoSignalChapter() { chapterWasFailed = chapterWasFailed, manualSignalToReplace = manualSignalToReplace?.GetNode() as Semaphore, pathCreated = pathCreated};
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}

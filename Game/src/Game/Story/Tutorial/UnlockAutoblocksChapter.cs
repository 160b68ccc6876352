/*
 * Teaches automatic blocks once a timer trigger fires, unless an autoblock is already active, in
 * which case OnTrigger declines permanently. On activation or load as active, it snapshots the
 * camera, focuses on the autoblock in grid cell (29, 40), stops time and plays the intro. When the
 * intro ends, it adds the unlock task and animates the camera back to the snapshot. Fulfilling the
 * unlock task resumes time and adds a buy task, and finishing the chapter registers a follow-up
 * note chapter.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Game.Tasks;
using Utils;
using Game.Railroad;
using System.Linq;

namespace Game.Story.Tutorial {
  public class UnlockAutoblocksChapter : TriggerBasedChapter<object> {
    /// <summary>
    /// Camera position taken before the autoblock focus. It is consumed once by the intro's end and
    /// is not saved, so a load as active takes a fresh snapshot.
    /// </summary>
    private BoardCamera.SavedBoardCamera cameraState;

    protected override bool DelayedActivationAllowed => false;

    public UnlockAutoblocksChapter(Timer? timer = null) : base() {
      SetTrigger(new TimerTrigger(timer));
    }

    protected override void AfterActivationOrLoadAsActive() {
      base.AfterActivationOrLoadAsActive();
      Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
      Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
      Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
      cameraState = new BoardCamera.SavedBoardCamera(Ctx.Deps.CameraController.BoardCamera);
      FocusCameraToAutoblock();
      Ctx.Deps.GameControllers.TimeController.TimeZero();
    }

    protected override bool OnTrigger(object context) {
      // If any autoblock is already active, CanNotBeActivatedAnymore is set and the method returns
      // false. From then on it returns false on every call, even if the autoblocks are later
      // deactivated.
      if (Ctx.Deps.NodeRepository.GetAutoBlocks().Any(autoblock => autoblock.Active)) CanNotBeActivatedAnymore = true;
      return !CanNotBeActivatedAnymore;
    }

    public override void OnActivate() {
      base.OnActivate();
      Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_autoblocks_intro").Immediately());
      // Clears the trigger once the chapter has activated, so the timer does not keep firing.
      trigger.Clear();
    }

    public override void OnFinish() {
      base.OnFinish();
      Ctx.Deps.GameControllers.TimeController.TimeNormal();
      Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FeelFreeToExpendNoteChapter());
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
      Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
      Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
    }

    private void OnTaskFulfilled(Task task) {
      switch (task) {
        case UnlockAutoblocksTask:
          Ctx.Deps.GameControllers.TimeController.TimeNormal();
          // The buy task, created with 4_000, is stored in lastTask. Other fulfilled task types
          // are ignored.
          lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(BuyAutoblocksTask.Create(4_000));
          break;
      }
    }

    private void OnNarrationStarted(Narration narration) {
      // Refocuses on the same autoblock whenever this narration starts.
      if (narration.Voiceover == "buy_autoblock_start") FocusCameraToAutoblock();
    }

    private void OnNarrationStopped(Narration narration) {
      if (narration.Voiceover == "unlock_autoblocks_intro") {
        Ctx.Deps.GameControllers.TasksController.AddTask(UnlockAutoblocksTask.Create());

        // The camera is restored at most once, because cameraState is set to null after animating.
        // A repeated intro stop only adds another unlock task.
        if (cameraState == null)
          return;
        cameraState.AnimateState(Ctx.Deps.CameraController.BoardCamera);
        cameraState = null;
      }
    }

    private void FocusCameraToAutoblock() {
      var autoblock = Ctx.Deps.GameGrid.GetGridCell(29, 40).GetBoardAutoBlock().AutoBlock;

      Ctx.Deps.CameraController.FocusCameraToObjects(new [] { autoblock });
    }

    public override SavedChapterState GetSavedState() => new UnlockAutoblocksChapterState(this);

    [Serializable]
    public class UnlockAutoblocksChapterState : TriggerBasedChapterState {
      private UnlockAutoblocksChapterState() { }

      public UnlockAutoblocksChapterState(UnlockAutoblocksChapter item) : base(item) {
        trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
      }

      /// <summary>
      /// Uses the constructor with no timer; LoadBase runs after it to restore the saved base
      /// chapter state.
      /// </summary>
      public override Chapter Load() {
        var chapter = new UnlockAutoblocksChapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}

/*
 * Runs the routing tutorial as a chain of narrations and tasks driven by three event handlers.
 * OnActivate plays the tools introduction. Each time a narration stops, OnNarrationStopped adds
 * the next task. Each time a task is fulfilled, TaskFulfilled plays the next narration or adds the
 * next task. The two counters mark how far the chain has progressed. They are saved in
 * RoutingChapterState and restored through the private constructor, so a loaded game resumes at
 * the same stage. Node clicks only trigger hint narrations and never advance the chain.
 */
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Story.Tutorial {
  public class RoutingChapter : Chapter {
    /// <summary>
    /// Stage markers, not plain play counts. This counter is raised both when a SignalGoRedTask is
    /// created and in some fulfilment branches. TaskFulfilled reads the value to decide which step
    /// comes next.
    /// </summary>
    private int numOfTimesSignalGoRedTaskPlayed;
    /// <summary>
    /// Raised once, when the LearnRoutingTask for learn_routing_1 is added. TaskFulfilled compares
    /// it against 1 and 2.
    /// </summary>
    private int numOfTimesLearnRoutingTaskPlayed;

    public override bool ShouldActivate => true;

    public RoutingChapter() {}

    /// <summary>
    /// Used only by RoutingChapterState.Load, so the restored counters put TaskFulfilled on the
    /// same branch it would have taken before saving.
    /// </summary>
    private RoutingChapter(int numOfTimesSignalGoRedTaskPlayed, int numOfTimesLearnRoutingTaskPlayed) {
      this.numOfTimesSignalGoRedTaskPlayed = numOfTimesSignalGoRedTaskPlayed;
      this.numOfTimesLearnRoutingTaskPlayed = numOfTimesLearnRoutingTaskPlayed;
    }

    /// <summary>
    /// Runs both on activation and when the chapter is loaded as active, so the handlers are
    /// attached in either case. OnDestroy detaches the same three. Time is stopped and its speed
    /// constraint set to 0 whenever this runs.
    /// </summary>
    protected override void AfterActivationOrLoadAsActive() {
      base.AfterActivationOrLoadAsActive();
      Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
      Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
      Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
      Ctx.Deps.GameControllers.TimeController.Stopped = true;
      Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
    }

    public override void OnFinish() {
      base.OnFinish();
      Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryPlatformSignaller);
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
      Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
      Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
    }

    /// <summary>
    /// args is expected to hold the clicked node first and its state second; a shorter array would
    /// throw.
    /// </summary>
    private void NodeClicked(params object[] args) {
      // A switch click only gives a hint while the switch reports the Allocated state. Any other
      // state, or a non-switch value in args[1], is ignored.
      if (args[0] is Switch) {
        if ((args[1] as Node.State?) == Node.State.Allocated) {
          Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("switch_locked_note"));
        }
      } else if (args[0] is Semaphore semaphore && semaphore.Type == Semaphore.SemaphoreType.Manual) {
        // An acting manual semaphore gets a hint only when it is the one named here. A non-acting
        // one resumes normal time before playing its note, undoing a stop that was set earlier.
        if (semaphore.IsActing) {
          if (semaphore.Name == "Node:Semaphore:42:37") {
            Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("wrong_signal_clicked"));
          }
        } else {
          Ctx.Deps.GameControllers.TimeController.TimeNormal();
          Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("signal_not_clickable_note"));
        }
      }
    }

    /// <summary>
    /// Voiceovers are matched by exact string equality. Any narration not named here is ignored.
    /// </summary>
    private void OnNarrationStopped(Narrations.Narration narration) {
      if (narration.Voiceover.Equals("tools_introduction")) {
        Ctx.Deps.GameControllers.TasksController.AddTask(SwitchIntroductionTask.Create());
        Ctx.Deps.GameControllers.TasksController.AddTask(SignalIntroductionTask.Create());

        // Switches the music to a custom mix, drops every layer to intensity 0 and adds one layer
        // at 0.8. Each later fulfilled task adds another layer.
        Ctx.Deps.MusicController.ChangeMixTo(MusicController.MixType.Custom, false);
        Ctx.Deps.MusicController.SetLayerIntensities(0.0f);
        Ctx.Deps.MusicController.AddLayer(0.8f);

        // The counter goes from 0 to 1 here. That is the value TaskFulfilled expects for the first
        // SignalGoRedTask.
        numOfTimesSignalGoRedTaskPlayed++;
        var signalGoRedNode = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33");
        Ctx.Deps.GameControllers.TasksController.AddTask(SignalGoRedTask.Create(signalGoRedNode, SubTask.TaskIconPlacement.Above));
      } else if (narration.Voiceover.Equals("learn_routing_1")) {
        var leftSwitch = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");
        var rightSwitch = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:45:34");
        var semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:32");
        numOfTimesLearnRoutingTaskPlayed++;
        Ctx.Deps.GameControllers.TasksController.AddTask(
          LearnRoutingTask.Create(
            leftSwitch, rightSwitch, semaphore, "practice_route1_switch", "practice_route1_signal", "task_learn_routing1",
            SubTask.TaskIconPlacement.Below)
        );
      } else if (narration.Voiceover.Equals("learn_routing_2")) {
        // After learn_routing_1 has already raised the counter to 2, this makes it 3. The next
        // fulfilled SignalGoRedTask therefore starts the independent practice.
        numOfTimesSignalGoRedTaskPlayed++;
        var signalGoRedNode = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:32");
        Ctx.Deps.GameControllers.TasksController.AddTask(SignalGoRedTask.Create(signalGoRedNode, SubTask.TaskIconPlacement.Below));
      }
    }

    /// <summary>
    /// Every fulfilled task resumes normal time and adds a music layer first, including the
    /// introduction tasks. Only then is the branch chosen, in order, by task type and counter.
    /// </summary>
    private void TaskFulfilled(Task task) {
      Ctx.Deps.GameControllers.TimeController.TimeNormal();
      Ctx.Deps.MusicController.AddLayer(0.8f);

      // The first branch whose type and counter match wins. For example, after tools_introduction
      // the counter is 1, so the first fulfilled SignalGoRedTask raises it to 2 and plays
      // learn_routing_1.
      if (task is SignalGoRedTask && numOfTimesSignalGoRedTaskPlayed == 1) {
        numOfTimesSignalGoRedTaskPlayed++;
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("learn_routing_1").Immediately());
      } else if (task is SignalGoRedTask && numOfTimesSignalGoRedTaskPlayed == 2) {
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("practice_route2_switch_start").Immediately());
      } else if (task is LearnRoutingTask && numOfTimesLearnRoutingTaskPlayed == 1) {
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("learn_routing_2").Immediately());
      } else if (task is LearnRoutingTask && numOfTimesLearnRoutingTaskPlayed == 2) {
        // Raises the signal counter before adding its SignalGoRedTask. That task's fulfilment then
        // matches the counter-3 branch, provided the counter was 2 here.
        numOfTimesSignalGoRedTaskPlayed++;
        var signalGoRedNode = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");
        Ctx.Deps.GameControllers.TasksController.AddTask(SignalGoRedTask.Create(signalGoRedNode, SubTask.TaskIconPlacement.Below));
      } else if (task is SignalGoRedTask && numOfTimesSignalGoRedTaskPlayed == 3) {
        // At this point all music layers go to full intensity, and the practice task gets its own
        // switch and two semaphores.
        var leftSwitch = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:45:34");
        var signal = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");
        var semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:42:37");
        Ctx.Deps.GameControllers.TasksController.AddTask(PracticeRouteIndependentlyTask.Create(leftSwitch, signal, semaphore));
        Ctx.Deps.MusicController.SetLayerIntensities(1f);
      } else if (task is PracticeRouteIndependentlyTask) {
        // The final SignalGoRedTask is stored in lastTask. Its counter value of 4 matches none of
        // the branches above.
        numOfTimesSignalGoRedTaskPlayed++;
        var signalGoRedNode = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");
        lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(SignalGoRedTask.Create(signalGoRedNode, SubTask.TaskIconPlacement.Below));
      }
    }

    public override void OnActivate() {
      base.OnActivate();
      Ctx.Deps.OverlayController.HideBlackoutOverlay(0.5f);
      Ctx.Deps.ActiveDetailPanel.Hide();
      Ctx.Deps.NarrationController.Play(new NarrationDefinition("tools_introduction").Immediately());
      Ctx.Deps.GameControllers.TimeController.TimeNormal();
    }

    public override SavedChapterState GetSavedState() => new RoutingChapterState(this);

    [System.Serializable]
    public class RoutingChapterState : SavedChapterState {
      private int numOfTimesSignalGoRedTaskPlayed;
      private int numOfTimesLearnRoutingTaskPlayed;

      private RoutingChapterState() {}

      public RoutingChapterState(RoutingChapter item) : base(item) {
        numOfTimesSignalGoRedTaskPlayed = item.numOfTimesSignalGoRedTaskPlayed;
        numOfTimesLearnRoutingTaskPlayed = item.numOfTimesLearnRoutingTaskPlayed;
      }

      /// <summary>
      /// Rebuilds the chapter with the saved counters, then lets LoadBase restore the base chapter
      /// state.
      /// </summary>
      public override Chapter Load() {
        var chapter = new RoutingChapter(numOfTimesSignalGoRedTaskPlayed, numOfTimesLearnRoutingTaskPlayed);
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}

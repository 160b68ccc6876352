/*
 * Offers the player an optional visit to the Woc mode map after a timed pause. The timer is paused
 * at construction and resumes when the woc_jozic_leave narration ends. Once the timer finishes,
 * the woc_offer narration plays, and when it stops a modal dialog asks yes or no. Choosing yes
 * records the choice, plays woc_play_yes, and when that ends passes the choice to
 * AfterTryWocModeChapter, saves the game and starts the prague-waves level. The two flags and the
 * timer trigger are serialized, so a load skips an offer that was already made.
 */
using System;
using Game.Context;
using Game.Level;
using Game.Narrations;
using Game.Story.Triggers;
using Utils;
using Game.Hud;

namespace Game.Story.Tutorial {
  public class TryWocModeChapter : TriggerBasedChapter<object> {
    private bool hasPlayedWocMode = false;
    private bool wasOfferNarrationPlayed = false;

    public override bool ShouldActivate => true;

    protected override bool DelayedActivationAllowed => false;

    protected override bool OnTrigger(object context) => true;

    /// <summary>
    /// The trigger is paused immediately, so the countdown starts only after the leave narration
    /// resumes it in OnNarrationStopped.
    /// </summary>
    public TryWocModeChapter(Timer? timer = null) : base() {
      SetTrigger(new TimerTrigger(timer));
      trigger.PauseTimer();
    }

    protected override void AfterActivationOrLoadAsActive() {
      Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
    }

    public override void OnFixedUpdateCall() {
      // Once the offer has played, the base update is no longer called either, so the trigger
      // stops being processed.
      if (wasOfferNarrationPlayed) return;

      base.OnFixedUpdateCall();
      if (trigger.Timer.FinishedWaitingTime) {
        wasOfferNarrationPlayed = true;
        Ctx.Deps.NarrationController.Play(new NarrationDefinition("woc_offer").Immediately());
        trigger.Clear();
      }
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    private void OnNarrationStopped(Narration narration) {
      switch (narration.Voiceover) {
        case "woc_jozic_leave":
          trigger.ResumeTimer();
          break;
        // The dialog cannot be closed without choosing. Each button records the answer and runs
        // its follow-up narration. Only the yes path also shows the blackout overlay.
        case "woc_offer":
          ModalDialogUiController.CreateStatic()
                                 .WithTitle(TutorialTableReference, "modal_try_woc_tutorial_title")
                                 .WithText(TutorialTableReference, "modal_try_woc_tutorial_desc")
                                 .WithButton(UiTableReference, "yes", () => {
                                           hasPlayedWocMode = true;
                                           Ctx.Deps.OverlayController.ShowBlackoutOverlay(0.5f);
                                           RunNarration(new NarrationDefinition("woc_play_yes").Immediately());
                                         }, "")
                                 .WithButton(UiTableReference, "no", () => {
                                           hasPlayedWocMode = false;
                                           RunNarration(new NarrationDefinition("woc_play_no").Immediately());
                                         }, "")
                                 .IsCloseable(false)
                                 .HidesOtherUIForFocus(true)
                                 .Show();
          break;
        case "woc_play_yes":
          // The choice is copied onto the registered AfterTryWocModeChapter before the level is
          // left, so it is available after the switch.
          Ctx.Deps.StoryController.GetChapter<AfterTryWocModeChapter>().HasPlayedWocMode = hasPlayedWocMode;
          LoadTimetableMap();
          break;
      }
    }

    /// <summary>
    /// Saves first and starts the level from the save callback, so the new game's previous-save
    /// setting names the save just made.
    /// </summary>
    private void LoadTimetableMap() {
      Ctx.Deps.GameController.SaveGameAndWait("Before Rush Hour", saveName => {
        var mapSettings = new MapStartSettings.MapSettingsBuilder()
                          .PreviousSave(saveName)
                          .Build();

        var definition = Ctx.Deps.StorageController.GetLevelDefinition(Level.Storage.Main, "prague-waves");
        SceneController.Instance.StartNewGameWithoutReloadingScene(definition, mapSettings, true);
      });
    }

    public override void OnRegister() {
      base.OnRegister();
      // When this chapter is registered with hasPlayedWocMode already set, as it is in a state
      // saved after choosing yes, and it is the active chapter, it is finished right away instead
      // of offering again.
      if (hasPlayedWocMode && Ctx.Deps.StoryController.ActiveChapter.GetType() == typeof(TryWocModeChapter))
        Ctx.Deps.StoryController.FinishChapter();
    }

    public override void OnActivate() {
      base.OnActivate();
      Ctx.Deps.OverlayController.HideBlackoutOverlay(0.5f);
      Ctx.Deps.ActiveDetailPanel.Hide();
      Ctx.Deps.NarrationController.Play(new NarrationDefinition("woc_jozic_leave").Immediately());
      Ctx.Deps.GameControllers.TimeController.TimeNormal();
    }

    public override SavedChapterState GetSavedState() => new TryWocModeChapterState(this);

    [Serializable]
    public class TryWocModeChapterState : TriggerBasedChapterState {
      private bool hasPlayedWocMode;
      private bool wasOfferNarrationPlayed;

      private TryWocModeChapterState() { }

      public TryWocModeChapterState(TryWocModeChapter item) : base(item) {
        hasPlayedWocMode = item.hasPlayedWocMode;
        wasOfferNarrationPlayed = item.wasOfferNarrationPlayed;
        trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
      }

      public override Chapter Load() {
        // The flags are set in the initializer before LoadBase runs. A trigger of 5 minutes is
        // created only when the constructor left none.
        var chapter = new TryWocModeChapter() {
          hasPlayedWocMode = this.hasPlayedWocMode,
          wasOfferNarrationPlayed = this.wasOfferNarrationPlayed,
        };
        if (chapter.trigger == null)
          chapter.SetTrigger(new TimerTrigger(new Timer(TimeSpan.FromMinutes(5D))));
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}

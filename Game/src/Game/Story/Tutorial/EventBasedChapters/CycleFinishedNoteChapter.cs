/*
 * Plays a short note whenever a cycle finishes. The trigger's bool context picks between
 * good-cycle and bad-cycle narrations: entries whose isItGoodCycleNarration equals the context are
 * eligible. It rotates through the eligible narrations so none repeats until every one of that
 * kind has played. The played flags live on the chapter's narrations list. The saved state holds
 * that list, and Load maps the entries back by key onto a fresh chapter's default list.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class CycleFinishedNoteChapter : TriggerBasedChapter<bool> {
    public override bool Reusable => true;
    protected override bool DelayedActivationAllowed => false;

    /// <summary>
    /// One selectable narration plus its played flag; the flag is serialized so the rotation
    /// survives save and load.
    /// </summary>
    [System.Serializable]
    private class NarrationToPlay {
      public string narrationKey;
      public bool narrationPlayedState;
      public bool isItGoodCycleNarration;

      private NarrationToPlay() { }
      public NarrationToPlay(string narrationKey, bool narrationPlayedState, bool isItGoodCycleNarration) {
        this.narrationKey = narrationKey;
        this.narrationPlayedState = narrationPlayedState;
        this.isItGoodCycleNarration = isItGoodCycleNarration;
      }
    }
    /// <summary>
    /// There are three good entries and one bad entry, so the single bad note replays on every bad
    /// cycle: it plays, then the next bad cycle finds nothing unplayed, resets it and plays it
    /// again.
    /// </summary>
    private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay>() {
      new NarrationToPlay("cycle_end_good1", false, true),
      new NarrationToPlay("cycle_end_good2", false, true),
      new NarrationToPlay("cycle_end_good3", false, true),
      new NarrationToPlay("cycle_end_bad1", false, false)
    };

    public CycleFinishedNoteChapter() {
      SetTrigger(new CycleFinishedTrigger(1));
    }

    protected override bool OnTrigger(bool context) {
      return true;
    }

    public override void OnActivate() {
      base.OnActivate();

      // Takes the first unplayed narration of the matching kind in list order, so good notes play
      // good1, good2, good3 before repeating.
      var narrationPlayed = narrations.FirstOrDefault(narration => !narration.narrationPlayedState && narration.isItGoodCycleNarration == trigger.Context);

      // all narrations have been played before so re-roll them back to false
      if (narrationPlayed == null) {
        // Resets only the matching kind, leaving the other kind's rotation untouched.
        narrations.Where(narration => narration.isItGoodCycleNarration == trigger.Context).ForEach(narration => narration.narrationPlayedState = false);
        narrationPlayed = narrations.FirstOrDefault(narration => !narration.narrationPlayedState && narration.isItGoodCycleNarration == trigger.Context);
      }
      
      // Still null only if the list holds no narration of the matching kind at all.
      if (narrationPlayed != null) {
        narrationPlayed.narrationPlayedState = true;
        RunNarration(new NarrationDefinition(narrationPlayed.narrationKey).Immediately());
      }

      // Runs after the lookups above, because they read trigger.Context.
      trigger.Clear();
    }

    public override SavedChapterState GetSavedState() {
      return new CycleFinishedNoteChapterState(this);
    }

    [System.Serializable]
    public class CycleFinishedNoteChapterState : TriggerBasedChapterState {
      private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay>();

      private CycleFinishedNoteChapterState() { }
      public CycleFinishedNoteChapterState(CycleFinishedNoteChapter item) : base(item) {
        // Adds the same NarrationToPlay instances rather than copies, so the saved state shares
        // their played flags with the chapter.
        item.narrations.ForEach(narration => {
          narrations.Add(narration);
        });
        trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new CycleFinishedNoteChapter();
        var ordinal = 0;
        // Maps each default key to its index, e.g. cycle_end_good1 to 0 and cycle_end_bad1 to 3;
        // ToDictionary would throw if two defaults shared a key.
        var ordinals = chapter.narrations.ToDictionary(n => n.narrationKey, _ => ordinal++);
        foreach (var narration in narrations) {
          // Saved entries whose key is no longer among the defaults are dropped, and defaults with
          // no saved entry keep their unplayed state.
          if (ordinals.ContainsKey(narration.narrationKey)) {
            var targetIdx = ordinals[narration.narrationKey];
            chapter.narrations[targetIdx] = narration;
          }
        }
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}

/*
 * Timer-triggered chapter that plays the red category hint. It fires only while a
 * RedContractsHintChapter is still registered with the story controller. Once that chapter is
 * gone, the trigger marks this one as no longer activatable.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class RedCategoryHintChapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;

    /// <summary>
    /// Chained to the private constructor, which Load uses on its own.
    /// </summary>
    public RedCategoryHintChapter(Timer timer) : this() {
      SetTrigger(new RedCategoryHintTrigger(timer));
    }

    private RedCategoryHintChapter() { }

    protected override bool OnTrigger(object context) {
      // GetChapter returning null means the contracts hint chapter is not registered, which blocks
      // this chapter for good.
      CanNotBeActivatedAnymore = Ctx.Deps.StoryController.GetChapter<RedContractsHintChapter>() == null;
      // Returns the inverse, so activation goes ahead only while that chapter still exists.
      return !CanNotBeActivatedAnymore;
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("red_category_hint").Immediately());
    }

    public override SavedChapterState GetSavedState() {
      return new RedCategoryHintChapterState(this);
    }

    [System.Serializable]
    public class RedCategoryHintChapterState : TriggerBasedChapterState {
      private RedCategoryHintChapterState() { }
      public RedCategoryHintChapterState(RedCategoryHintChapter item) : base(item) {
        trigger = new RedCategoryHintTrigger.RedCategoryHintTriggerState((RedCategoryHintTrigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new RedCategoryHintChapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}

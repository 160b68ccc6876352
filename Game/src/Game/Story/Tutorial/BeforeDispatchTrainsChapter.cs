/*
 * Holds the tutorial while an illustration plays. Activation pauses game time, forces music
 * intensity to 0.6, plays "waiting_task3_end" immediately and starts the watch illustration. The
 * chapter reports finished once an IllustrationEnded event arrives, and OnFinish then resumes time
 * and clears the music override.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial;

public class BeforeDispatchTrainsChapter : NarrativeChapter
{
    /// <summary>
    /// Not saved, so a chapter loaded as active waits for a new IllustrationEnded event.
    /// </summary>
    private bool illustrationEnded = false;

    public override bool IsFinished() => illustrationEnded;

    protected override void AfterActivationOrLoadAsActive()
    {
        base.AfterActivationOrLoadAsActive();
        Ctx.Deps.EventManager.IllustrationEnded += IllustrationEnded;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Ctx.Deps.EventManager.IllustrationEnded -= IllustrationEnded;
    }

    /// <summary>
    /// The id is ignored: the end of any illustration finishes the chapter.
    /// </summary>
    private void IllustrationEnded(string id)
    {
        illustrationEnded = true;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        Ctx.Deps.GameControllers.TimeController.PauseTime();
        Ctx.Deps.MusicController.SetIntensityOverride(0.6f, true);

        Ctx.Deps.NarrationController.Play(new NarrationDefinition("waiting_task3_end").Immediately());
        Ctx.Deps.IllustrationController.StartJozicWatchIllustration();
    }

    /// <summary>
    /// Reverses the time pause and music override set in OnActivate.
    /// </summary>
    public override void OnFinish()
    {
        base.OnFinish();
        Ctx.Deps.GameControllers.TimeController.ResumeTime();
        Ctx.Deps.MusicController.ClearIntensityOverride();
    }

    public override SavedChapterState GetSavedState() => new BeforeDispatchTrainsChapterState(this);

    [Serializable]
    public class BeforeDispatchTrainsChapterState : SavedNarrativeChapterState
    {
        private BeforeDispatchTrainsChapterState() { }

        public BeforeDispatchTrainsChapterState(BeforeDispatchTrainsChapter item) : base(item) { }

        public override Chapter Load()
        {
            var chapter = new BeforeDispatchTrainsChapter();
            LoadBase(chapter);
            return chapter;
        }
    }


}

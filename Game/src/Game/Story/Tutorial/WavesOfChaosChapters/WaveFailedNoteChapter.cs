        /*
         * Plays one of three rotating narrations after a failed wave. The wave-finished event is
         * subscribed from construction until OnDestroy, and it latches shouldActivate only when
         * the wave failed. Activation clears the latch, marks the chapter as played and plays the
         * narration directly through the narration controller. Besides the base state, only the
         * narration rotation is saved, so both flags start false after a load.
         */
        using Game.Context;
        using Game.Narrations;
        
        namespace Game.Story.Tutorial.WavesOfChaosChapters
        {
            public class WaveFailedNoteChapter : NarrativeChapter
            {
                [System.Serializable]
                public class WaveFailedNoteChapterState : SavedNarrativeChapterState
                {
                    private readonly MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;

                    private WaveFailedNoteChapterState()
                    {
                    }

                    public WaveFailedNoteChapterState(WaveFailedNoteChapter item) : base(item)
                    {
                        narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                    }

                    public override Chapter Load()
                    {
                        WaveFailedNoteChapter chapter = new WaveFailedNoteChapter();
                        // A null snapshot leaves the new chapter with its default rotation.
                        narrations?.Load(chapter.narrations);
                        LoadBase(chapter);
                        return chapter;
                    }
                }

                private bool wasPlayedInThisWave;
                private bool shouldActivate;

                private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();
                    
                public override bool ShouldActivate => !wasPlayedInThisWave && shouldActivate &&
                    !PlayerSettings.HasMutedRushNarrations();

                public override bool Reusable => true;

                public WaveFailedNoteChapter()
                {
                    narrations.WithNarration("wave_failed1_woc")
                        .WithNarration("wave_failed2_woc")
                        .WithNarration("wave_failed3_woc");
                    Ctx.Deps.EventManager.OnWaveFinished += OnWaveFinished;
                }

                public override void OnActivate()
                {
                    base.OnActivate();
                    wasPlayedInThisWave = true;
                    shouldActivate = false;
                    // Plays through NarrationController.Play rather than RunNarration.
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
                }

                public override void OnDestroy()
                {
                    base.OnDestroy();
                    Ctx.Deps.EventManager.OnWaveFinished -= OnWaveFinished;
                }

                public override bool IsFinished()
                {
                    // Reports finished as soon as OnActivate has run, without waiting for the base
                    // chapter's own completion.
                    return base.IsFinished() || wasPlayedInThisWave;
                }
        
                private void OnWaveFinished(int waveOrdinal, bool wasFailed)
                {
                    // A successful wave leaves the latch untouched, so a pending failure is not
                    // cleared.
                    if (!wasFailed) { return; }
                    shouldActivate = true;
                }

                public override SavedChapterState GetSavedState()
                {
                    return new WaveFailedNoteChapterState(this);
                }
            }
        }

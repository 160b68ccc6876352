    /*
     * Reacts to the end of a wave in the rush-hour trial. The trigger's check passes only when the
     * finished wave's bool item is false, and activation then plays a narration under a blur
     * overlay. When the chapter finishes after a trigger, it hides the overlay and reloads the
     * save recorded in the level's start settings, passing a RushHourPassed continuation flag. If
     * that save cannot be found, it shows a modal that leads to the main menu instead.
     */
    namespace Game.Story.Tutorial.WavesOfChaosChapters
    {
        public class RushHourTrialPassedChapter : TriggerBasedChapter<System.Tuple<int, bool>>
        {
            [System.Serializable]
            public class RushHourTrialPassedChapterState : SavedNarrativeChapterState
            {
                private RushHourTrialPassedChapterState()
                {
                }

                public RushHourTrialPassedChapterState(RushHourTrialPassedChapter item) : base(item)
                {
                }

                public override Chapter Load()
                {
                    RushHourTrialPassedChapter chapter = new RushHourTrialPassedChapter();
                    LoadBase(chapter);
                    return chapter;
                }
            }
            protected override bool DelayedActivationAllowed => true;

            public override int LevelOfPriority => 0;

            protected override bool OnTrigger(System.Tuple<int, bool> wave)
            {
                return !wave.Item2;
            }

            public RushHourTrialPassedChapter()
            {
                SetTrigger(new Triggers.WaveFinishedTrigger());
            }

            public override void OnActivate()
            {
                base.OnActivate();
                RunNarration(new Narrations.NarrationDefinition("story_s9_p1").Immediately());
            }

            protected override void AfterActivationOrLoadAsActive()
            {
                // Runs both after activation and when a save loads the chapter as active, so the
                // blur is shown either way.
                base.AfterActivationOrLoadAsActive();
                Context.Ctx.Deps.OverlayController.ShowBlurOverlay();
            }

            public override void OnFinish()
            {
                base.OnFinish();

                // player lost
                if (!trigger.HasBeenTriggered()) { return; }

                Context.Ctx.Deps.OverlayController.HideBlurOverlay();

                var mapStartSettings = new Level.MapStartSettings.MapSettingsBuilder()
                    .ContinuationFlag("RushHourPassed")
                    .Build();
                var saveFile = Context.Ctx.Deps.StorageController.GetSaveFile(Context.Ctx.Deps.LevelController.StartSettings.PreviousSave);

                // If GetSaveFile returns null, nothing is loaded and the player gets a modal whose
                // only button opens the main menu.
                if (saveFile != null)
                {
                    Context.Ctx.Deps.GameController.LoadGame(saveFile, mapStartSettings);
                }
                else
                {
                    Hud.ModalDialogUiController.CreateTopmostModalDialog()
                        .WithTitle(UiTableReference, "story_save_file_missing_title")
                        .WithText(UiTableReference, "story_save_file_missing_description")
                        .WithButton(UiTableReference, "pause_main_menu", () => { Context.Ctx.Deps.MenuController.ShowMainMenu(); })
                        .Show();
                }
            }

            public override SavedChapterState GetSavedState()
            {
                return new RushHourTrialPassedChapterState(this);
            }
        }
    }

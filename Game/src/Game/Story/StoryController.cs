/*
 * Runs the story as registered chapters kept sorted by LevelOfPriority, with at most one active at
 * a time. Each fixed tick, once the game is loaded and not held at level start, every chapter is
 * updated and inactive chapters are told about the active one. A finished active chapter is then
 * reset for reuse, or finished and removed. With no active chapter, the first chapter in order
 * whose ShouldActivate is true is activated. Skips finish chapters one at a time until the target
 * is reached, and SavedStoryController saves and rebuilds the chapter list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Controller;
using UnityEngine;
using Utils;

namespace Game.Story
{
    public class StoryController : AbstractController, IStoryController
    {
        private List<Chapter> Chapters = new List<Chapter>();
        private Chapter activeChapter;
        /// <summary>
        /// Set by SkipToChapterLate and cleared only when SkipToChapter reaches and activates the
        /// target, so the skip is retried on each tick until then.
        /// </summary>
        private Chapter skipTo;

        public Chapter ActiveChapter => activeChapter;

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (Deps.GameController?.Loaded != true) return;
            if (Deps.GameController.PauseLevelStart) return;

            if (skipTo != null)
            {
                SkipToChapter(skipTo);
            }
            Chapters.ForEach(chapter =>
            {
                chapter.OnFixedUpdateCall();
            });

            if (activeChapter != null)
            {
                activeChapter.OnFixedUpdateCall();

                // TriggerBasedChapter uses this notification to drop triggers it may not keep
                // while another chapter runs.
                foreach (var chapter in Chapters)
                {
                    if (chapter != activeChapter)
                    {
                        chapter.OnAnotherActiveChapterUpdate(activeChapter);
                    }
                }
                // A waiting chapter may have ended the active one above (WaveFailedChapter skips it for game over).
                if (activeChapter?.IsFinished() == true)
                {
                    if (activeChapter.Reusable) 
                    {
                        ReuseChapter();
                    }
                    else
                    {
                        FinishChapter();
                    }
                }
            }
            else
            {
                // Removal waits until after the loop because removing from Chapters while
                // enumerating it would throw; at most one chapter is removed per tick, the last
                // one seen before the loop stops.
                Chapter chapterToRemove = null;
                foreach (var chapter in Chapters)
                {
                    if (chapter.CanNotBeActivatedAnymore)
                    {
                        chapterToRemove = chapter;
                        continue;
                    }
                    // Because Chapters is sorted, the ready chapter with the lowest
                    // LevelOfPriority wins: with priorities 1, 2 and 5, and only the last two
                    // ready, priority 2 activates.
                    if (chapter.ShouldActivate)
                    {
                        Debug.Log("Activating the chapter: " + chapter);
                        activeChapter = chapter;
                        chapter.OnActivate();
                        // Analytics failures are logged and swallowed, so the activation that
                        // already happened stands.
                        try
                        {
                            Deps.AnalyticsController.SendStoryStep(chapter.GetType().Name);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning($"Exception occured during analytics event, {e}");
                        }

                        break;
                    }
                }

                if (chapterToRemove != null)
                {
                    UnregisterChapter(chapterToRemove);
                }
            }
        }

        public void RegisterChapter(Chapter chapter)
        {
            Debug.Log("Registering the chapter: " + chapter);
            Chapters.Add(chapter);
            chapter.OnRegister();
            // OrderBy is stable, so chapters of equal priority keep their registration order.
            Chapters = Chapters.OrderBy(ch=> ch.LevelOfPriority).ToList();
        }

        public void FinishChapter()
        {
            // Order: OnFinish, then OnDestroy, then removal, then clearing activeChapter before
            // the event. ChapterFinished handlers therefore already see no active chapter.
            Debug.Log("Finishing the chapter: " + activeChapter);
            if (activeChapter == null) return;
            activeChapter.OnFinish();
            activeChapter.OnDestroy();
            Chapters.Remove(activeChapter);
            Chapter finishedChapter = activeChapter;
            activeChapter = null;

            Deps.EventManager.TriggerChapterFinishedHandler(finishedChapter);
        }

        public void SkipActiveChapter()
        {
            if (activeChapter == null) return;
            if (activeChapter.Reusable)
            {
                ReuseChapter();
                return;
            }
            FinishChapter();
        }

        /// <summary>
        /// Tears a chapter down like FinishChapter but leaves activeChapter as it is and raises no
        /// ChapterFinished event.
        /// </summary>
        private void UnregisterChapter(Chapter chapter)
        {
            if (chapter == null) { return; }
            Debug.Log("chapter: " + chapter +"was unregistered");
            chapter.OnFinish();
            chapter.OnDestroy();
            Chapters.Remove(chapter);
        }
        /// <summary>
        /// Only OnFinish runs, so the chapter stays registered without OnDestroy and can be
        /// activated again.
        /// </summary>
        private void ReuseChapter()
        {
            Debug.Log("Reusing the chapter: " + activeChapter);
            if (activeChapter == null) return;
            activeChapter.OnFinish();
            activeChapter = null;
        }
        public void Clear()
        {
            // Iterates over a copy so that OnDestroy handlers can change Chapters; chapters get
            // OnDestroy here but not OnFinish.
            foreach (var chapter in Chapters.ToList())
            {
                chapter.OnDestroy();
            }
            activeChapter = null;
            Chapters.Clear();
            Ctx.Deps.GameControllers.TimeController.Stopped = false;
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
        }
        public void SkipToChapter(Type chapter)
        {
            // IsSubclassOf matches only types derived from the closed TriggerBasedChapter<object>;
            // in that case OnActivate is called on the registered
            // RegisterEventBasedChaptersChapter, if there is one.
            if (chapter.IsSubclassOf(typeof(TriggerBasedChapter<object>)))
            {
                this.GetChapter<Tutorial.RegisterEventBasedChaptersChapter>()?.OnActivate();
            }
            // Matches the exact runtime type, whereas GetChapter also accepts subclasses.
            Chapter chapterToSkipTo = Chapters.FirstOrDefault(ch => ch.GetType() == chapter);
            if (chapterToSkipTo == null)
            {
                Debug.LogWarning("Chapter " + chapter.Name + " is not found");
                return;
            }
            SkipToChapter(chapterToSkipTo);
        }
        public void SkipToChapter(Chapter chapterToSkipTo)
        {
            // Recursive. Take Chapters [A, B, C] with no active chapter and target C: A is
            // skipped, finished and the tasks cleared, then the same happens to B, then C is
            // activated. If the target is not registered, the list empties and the call returns at
            // the null check.
            Chapter skippingFromChapter = (activeChapter ?? Chapters.FirstOrDefault());
            if (skippingFromChapter == null) { return; }
            if (skippingFromChapter == chapterToSkipTo)
            {
                skipTo = null;
                activeChapter = chapterToSkipTo;
                chapterToSkipTo.OnActivate();
                return;
            }
            // FinishChapter works only on activeChapter, so the chapter being skipped is made
            // active first.
            activeChapter = skippingFromChapter;
            skippingFromChapter.OnSkip();
            FinishChapter();
            Deps.GameControllers.TasksController.Clear();
            SkipToChapter(chapterToSkipTo);
        }
        public void SkipToChapterLate(Chapter chapter)
        {
            skipTo = chapter;
        }
        public T GetChapter<T>() where T : Chapter
        {
            return Chapters.OfType<T>().FirstOrDefault();
        }
        [Serializable]
        public class SavedStoryController
        {
            private SavedStoryController() { }
            public SavedStoryController(StoryController controller)
            {
                // The active chapter is saved on its own and excluded from the list below, so Load
                // does not register it twice.
                if(controller.activeChapter !=null)
                {
                    activeChapter = controller.activeChapter.GetSavedState();
                }
                // Keeps unfinished or reusable chapters and drops null saved states.
                controller.Chapters
                    .Where(chapter => !chapter.IsFinished() || chapter.Reusable )
                    .Where(chapter => controller.activeChapter != chapter)
                    .Select(chapter => chapter.GetSavedState())
                    .Where(Utils.ObjectUtils.NotNull)
                    .ForEach(state => chapters.Add(state));
            }

            private void BackwardCompatibility(IStoryController controller)
            {
                // The constraint is false only at a grid point holding a conductor office of the
                // station looked up by name. With no office there, the null-conditional gives
                // null, which differs from the station, so it is true.
                // AcceptContractsChapter.OnDestroy clears this constraint.
                if(controller.GetChapter<Tutorial.AcceptContractsChapter>() == null) { return; }
                Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, _, _) => Ctx.Deps.GameBoard.GetObject<Building.ConductorOffice.BoardConductorOffice>(gridPoint)?.OfficePlaceable.Office.Station != Ctx.Deps.StationRepository.GetStationByName("Dejvice");
            }

            public void Load(StoryController controller)
            {
                // The active chapter is registered first and the rest after it; each registration
                // re-sorts, so the final order depends only on priority.
                controller.activeChapter = activeChapter?.Load();
                if (controller.activeChapter != null)
                {
                    controller.RegisterChapter(controller.activeChapter);
                }

                foreach (var chapterState in chapters)
                {
                    if(chapterState == null)
                    {
                        Debug.LogWarning("Null chapter loaded. It is chapter already removed from the game");
                        continue;
                    }
                    var chapter = chapterState.Load();
                    controller.RegisterChapter(chapter);
                }


                if (controller.activeChapter != null && !controller.activeChapter.Active)
                {
                    controller.activeChapter.OnActivate();
                }

                // The count includes the null entries skipped above.
                if (chapters.Count == 0)
                {
                    Ctx.Deps.ResearchController.UnlockingConstraint = null;
                    return;
                }

                BackwardCompatibility(controller);
            }

            private readonly Chapter.SavedChapterState activeChapter;
            private readonly List<Chapter.SavedChapterState> chapters = new List<Chapter.SavedChapterState>();

        }

    }
}

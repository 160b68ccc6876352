/*
 * Declares chapter-based story progress: chapters are registered and one is active. A chapter can
 * be finished or skipped, or play can jump to one by type or instance, immediately or late.
 */
using System;
using Game.Narrations;

namespace Game.Story
{
    public interface IStoryController
    {
        void RegisterChapter(Chapter chapter);
        void Clear();
        void FinishChapter();
        Chapter ActiveChapter { get; }
        void SkipToChapter(Type chapter);
        void SkipToChapter(Chapter chapter);
        void SkipToChapterLate(Chapter chapter);
        T GetChapter<T>() where T : Chapter;
        void SkipActiveChapter();
    }
}

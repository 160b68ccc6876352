/*
 * Caches the save list and the level-definition list from the storage controller for one frame,
 * keyed by Time.frameCount. Repeated calls within that frame get the same stored enumerable
 * instead of querying storage again. Level definitions are then filtered by category on every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Level;
using static Game.Level.StorageController;
using Game.Controller;
using UnityEngine;

namespace Game.Hud.MainMenu
{
    using Time = UnityEngine.Time;

    public class MapsCache : AbstractController
    {
        private IOrderedEnumerable<SaveFile> saveFilesCache;

        private IEnumerable<LevelDefinition> levelDefinitionsCache;

        /// <summary>
        /// Frame counts are never negative, so -1 makes the first call of each getter load from
        /// storage.
        /// </summary>
        private int savesCacheFrame = -1;
        private int levelDefinitionsCacheFrame = -1;
        
        public IEnumerable<SaveFile> GetSaves()
        {
            if (CurrentFrame == savesCacheFrame)
                return saveFilesCache;

            saveFilesCache = Deps.StorageController.GetSaves();
            savesCacheFrame = CurrentFrame;
            return saveFilesCache;
        }

        /// <summary>
        /// Only Waves, Endless and Timetable are accepted. The filter is a lazy Where over the
        /// cached enumerable and runs each time the result is enumerated.
        /// </summary>
        public IEnumerable<LevelDefinition> GetLevelDefinitions(LevelCategory category)
        {
            switch (category)
            {
                case LevelCategory.Waves:
                case LevelCategory.Endless:
                case LevelCategory.Timetable:
                    return GetLevelDefinitions()
                        .Where(levelDefinition => levelDefinition.LevelCategory == category);
            }

            // Any other category throws, with the category name as the message.
            throw new ArgumentException(category.ToString());
        }

        private IEnumerable<LevelDefinition> GetLevelDefinitions()
        {
            if (CurrentFrame == levelDefinitionsCacheFrame)
                return levelDefinitionsCache;

            levelDefinitionsCache = Deps.StorageController.GetLevelDefinitions(null);
            levelDefinitionsCacheFrame = CurrentFrame;
            return levelDefinitionsCache;
        }

        private static int CurrentFrame => Time.frameCount;

    }
}

/*
 * Declares the persistence layer behind levels and save games. It locates level definitions across
 * storage kinds; loads and saves levels, timetables, stations and screenshots; and tracks external
 * upload ids. It also writes, lists, renames and prunes saves. Save results, scores, stars and
 * finish flags are keyed by a level plus a discriminator string, and LevelDiscriminator produces
 * such a string from map settings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Contract;
using Game.Railroad;
using static Game.Schedule.TrainBuilder;
using UnityEngine;
using UnityEngine.Localization;

namespace Game.Level
{
    public interface IStorageController
    {
        /// <summary>
        /// One lookup searches a given Storage for the uuid; the overload below takes no storage
        /// argument.
        /// </summary>
        LevelDefinition GetLevelDefinition(Storage storage, string uuid);
        LevelDefinition GetLevelDefinition(string uuid);
        void DetermineStorage(LevelDefinition levelLevelDefinition);
        bool HasLevel(LevelDefinition levelDefinition);
        bool HasLevel(Storage storage, LevelDefinition levelDefinition);

        Level LoadLevel(LevelDefinition levelDefinition);

        //used from Main Menu to read Stations Localization for map substitutions
        IDictionary<string, string> GetStationsLocalization(LevelDefinition levelDefinition, Locale locale);
        byte[] GetSavedMapContent(LevelDefinition levelDefinition);
        /// <summary>
        /// Task-returning members like this one complete asynchronously, so callers should await
        /// them before relying on what was written.
        /// </summary>
        Task SaveLevel(Level level);
        void RemoveLevel(LevelDefinition level);
        Texture2D LevelScreenshot(LevelDefinition levelDefinition);
        string ScreenshotFileName(LevelDefinition levelDefinition);
        bool ScreenshotExists(LevelDefinition levelDefinition);
        List<LevelDefinition> GetLevelDefinitions(LevelCategory? category);
        string LevelDirPath(Storage storage, string uuid);
        /// <summary>
        /// Upload ids are kept per ExternalStorage; GetOwnCustomLevelStorageId returns a nullable
        /// ulong, which allows for no stored id.
        /// </summary>
        Task StoreCustomLevelSteamId(ExternalStorage storage, LevelDefinition levelDefinition, ulong steamFileId);
        void DeleteCustomLevelSteamId(ExternalStorage storage, LevelDefinition levelDefinition);
        Task<ulong?> GetOwnCustomLevelStorageId(ExternalStorage storage, LevelDefinition levelDefinition);
        Task<string> CreatePreview(LevelDefinition levelDefinition);
        /// <summary>
        /// Pairs with CleanupLAfterWorkshopUpload below, which takes the same uuid.
        /// </summary>
        string CopyLevelForWorkshopUpload(string uuid);
        void CleanupLAfterWorkshopUpload(string uuid);
        bool HasSavedTimetable(LevelDefinition levelDefinition);
        Task SaveTimetable(
            LevelDefinition levelDefinition,
            List<Contract.Contract> trains,
            IEnumerable<Station> stations);

        Task SaveStations(
            LevelDefinition levelDefinition,
            IEnumerable<Station> stations);

        Task<List<TextRefTrain>> LoadTimetable(LevelDefinition levelDefinition);
        void OpenSavedMapDestination(LevelDefinition currentLevelLevelDefinition);
        void OpenSavesDirectory();

        /// <summary>
        /// Manual saves and autosaves have separate name builders with identical inputs: level
        /// uuid, discriminator, save name and in-game time.
        /// </summary>
        string GetSaveFileName(
            string levelUuid,
            string discriminator,
            string saveName,
            System.TimeSpan inGameTime);
        
        string GetAutoSaveFileName(
            string levelDefinitionUuid,
            string discriminator,
            string saveName,
            System.TimeSpan timeControllerCurrentTime);

        void DeleteSave(StorageController.SaveFile saveFile);
        Task Save(string saveName, SavedGame savedGame);

        StorageController.SaveFile GetSaveFile(string saveName);
        Task SnapshotPlayerLog(string saveName);
        SavedGame Load(StorageController.SaveFile saveFile);
        /// <summary>
        /// SerializeSave and DeserializeSave form a byte-array round trip for SavedGame, separate
        /// from the file-based Save and Load.
        /// </summary>
        Task<byte[]> SerializeSave(SavedGame savedGame);
        SavedGame DeserializeSave(byte[] data);
        /// <summary>
        /// Returns an IEnumerator, so calling it alone runs none of its body; it must be iterated,
        /// for example by Unity's StartCoroutine.
        /// </summary>
        IEnumerator PruneAutoSaves(LevelDefinition levelDefinition);
        string GetScreenshotPath(string saveName);

        bool IsFinished(string uuid);
        Texture2D LoadScreenshot(StorageController.SaveFile saveFile);
        bool HasSaves(LevelDefinition levelDefinition, string discriminator);
        StorageController.SaveFile LastSave(LevelDefinition levelDefinition, string discriminator);
        string LevelDiscriminator(IMapSettings startSettings);
        int GetScore(LevelDefinition levelDefinition, string discriminator);
        int GetStars(LevelDefinition levelDefinition, string discriminator);

        void FlagFinished(
            LevelDefinition level,
            string discriminator);
        
        /// <summary>
        /// Nullable, so a level and discriminator pair may have no finish time.
        /// </summary>
        System.DateTime? GetLastFinished(LevelDefinition level, string discriminator);
        
        HashSet<string> FinishedLevels { get; }
        /// <summary>
        /// Both parameters are optional and default to null; the result is an ordered sequence, so
        /// callers receive saves in a defined order.
        /// </summary>
        IOrderedEnumerable<StorageController.SaveFile> GetSaves(LevelDefinition levelDefinition = null, string discriminator = null);
        System.DateTime GetMostRecentSaveWriteTime(LevelDefinition levelDefinition);
        StorageController.SaveFile Rename(StorageController.SaveFile oldSave, string newName);
        LevelDefinition LastEdited();
    }
}

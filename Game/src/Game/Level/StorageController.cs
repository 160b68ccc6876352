/*
 * Manages everything the game keeps on disk or in player preferences. That covers savegames in a
 * saves folder under the persistent data path, level files in built-in Resources folders, a local
 * community folder and two external content storages, and scores, stars, finished flags and
 * workshop upload staging. Savegame file names pack level uuid, discriminator, save name, in-game
 * time and a suffix into underscore-separated parts. ComposeSaveFileObject parses those names back
 * into SaveFile descriptors, which GetSaves, LastSave, Rename and DeleteSave then work from. Level
 * lookups go through Storage-specific path helpers: external storages ask
 * Deps.UgcStorageController for folders, and built-in storages load TextAssets. Savegame paths
 * read the persistent data path cached in Awake, so Awake has to run before any save call.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Game.Contract;
using Game.Context;
using Game.Controller;
using Game.LevelStorage;
using Game.Railroad;
using Game.Schedule;
using MessagePack;
using MessagePack.Resolvers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Utils;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

namespace Game.Level {
    using Time = UnityEngine.Time;

    /// <summary>
    /// Component that serves as the storage controller; SaveFile.GetScreenshotPath reaches back to
    /// an instance of it through Ctx.Deps.StorageController.
    /// </summary>
    public class StorageController : AbstractController, IStorageController {
        /// <summary>
        /// Shared by savegame screenshots, community level screenshots and previews, so all of them
        /// are PNG files.
        /// </summary>
        public const string ScreenshotExtension = ".png";
        /// <summary>
        /// Public, so it can be changed per instance; GetSaveDir and OpenSavesDirectory both
        /// combine it with the persistent data path.
        /// </summary>
        public string SaveDirectory = "saves";
        /// <summary>
        /// Last name part of autosave files; ComposeSaveFileObject sets Autosave only when the
        /// fourth part equals this text exactly.
        /// </summary>
        private const string AutosaveUuid = "autosave";
        /// <summary>
        /// PruneAutoSaves keeps this many of the newest autosaves for each level and deletes every
        /// older one.
        /// </summary>
        private const int NumberOfAutosaves = 5;
        /// <summary>
        /// Root of the Resources folders holding built-in levels; StoragePath also returns it for
        /// storages missing from LevelDirs.
        /// </summary>
        private const string LevelsDirectory = "Levels";

        /// <summary>
        /// Byte limit for the uploaded preview; a screenshot below it is copied unchanged, and a
        /// larger one is rescaled until the written PNG fits.
        /// </summary>
        private const int PreviewSizeLimit = 1000000;

        // The currently used compression passes stroing levels as compressed savegames.
        // I22 and previous used binary serialization
        private const string OldSaveExtension = ".gd.gz";
        /// <summary>
        /// Current MessagePack format with LZ4 compression; SaveExists and IsMatchingSave test it
        /// before the older extension, so it wins when both files exist.
        /// </summary>
        private const string NewSaveExtension = ".mp.lz4";
        /// <summary>
        /// Filled in Awake; GetSaveDir reads this copy instead of querying Application each time.
        /// </summary>
        private string persistentDataPath;

        /// <summary>
        /// Maps built-in storages to Resources subfolders, e.g. Tutorial gives Levels/tutorial;
        /// Community, Steam and ModIo never reach this table because StoragePath handles or rejects
        /// them first.
        /// </summary>
        private static readonly Dictionary<Storage, string> LevelDirs = new Dictionary<Storage, string> {
            { Storage.Main, "main" },
            { Storage.Tutorial, "tutorial" },
            { Storage.Test, "test" },
            { Storage.Unused, "unused" }
        };

        /// <summary>
        /// Directory listing reused by LastSave for every call within the same frame.
        /// </summary>
        private System.IO.FileInfo[] saveFilesFrameCached;
        /// <summary>
        /// -1 marks the cache as invalid, because Time.frameCount is never negative; GetSaveDir
        /// also writes -1 here.
        /// </summary>
        private int saveFilesCacheFrame = -1;
        /// <summary>
        /// Characters replaced by '-' in user-chosen save names; underscore is included so a name
        /// can never add another separator to the file name format.
        /// </summary>
        private readonly Regex safeFilenamePattern = new Regex("[\t\r\n_:/<>\"\\\\|?*]");

        /// <summary>
        /// Contractless resolver that also reads private members, with LZ4 block compression; a new
        /// options object is built on every access, and every MessagePack read and write here uses
        /// it.
        /// </summary>
        public static MessagePackSerializerOptions MessagePackOptions =>
            ContractlessStandardResolverAllowPrivate.Options.WithCompression(MessagePackCompression.Lz4BlockArray);

        /// <summary>
        /// Builds a fresh set on every read, so changes to the returned set are not stored; use
        /// RemoveFinished or the level-completed event to persist them.
        /// </summary>
        public HashSet<string> FinishedLevels => GetFinishedLevels();

        protected override void Awake() {
            base.Awake();
            // Cached here so save paths can later be built after SnapshotPlayerLog and SaveToPath
            // leave the main update loop.
            persistentDataPath = Application.persistentDataPath;
        }

        private void OnEnable() {
            // Paired with the StopListening call in OnDisable, so a disabled controller no longer
            // records completions.
            Deps.EventManager.StartListening(Deps.EventManager.LevelCompleted, LevelCompleted);
        }

        private void OnDisable() {
            Deps.EventManager.StopListening(Deps.EventManager.LevelCompleted, LevelCompleted);
        }

        /// <summary>
        /// Event handler; args[0] must be the completed Level, and the set is written back only
        /// when its uuid was not already recorded.
        /// </summary>
        private void LevelCompleted(object[] args) {
            var level = (Level) args[0];
            var finishedLevels = GetFinishedLevels();
            if (finishedLevels.Add(level.LevelDefinition.Uuid)) {
                StoreFinished(finishedLevels);
            }
        }

        /// <summary>
        /// Finished uuids are stored as one pipe-separated string; an empty stored value yields a
        /// set holding one empty string, which later joins back as a leading '|'.
        /// </summary>
        private HashSet<string> GetFinishedLevels() {
            return new HashSet<string>(PlayerSettings.GetFinishedLevels().Split('|').ToList());
        }

        /// <summary>
        /// Writes back only when the uuid was present, so removing an unknown uuid leaves the
        /// stored string untouched.
        /// </summary>
        public void RemoveFinished(string uuid) {
            var finishedLevels = GetFinishedLevels();
            if (finishedLevels.Contains(uuid)) {
                finishedLevels.Remove(uuid);
                StoreFinished(finishedLevels);
            }
        }

        public bool IsFinished(string uuid) {
            return GetFinishedLevels().Contains(uuid);
        }

        /// <summary>
        /// Join order follows HashSet enumeration and has no meaning; readers only test membership.
        /// </summary>
        private void StoreFinished(HashSet<string> finishedLevels) {
            PlayerSettings.SetFinishedLevels(string.Join("|", finishedLevels));
        }

        /// <summary>
        /// Always writes the new format, so even a game loaded from an old .gd.gz file is saved as
        /// .mp.lz4 next to it.
        /// </summary>
        public async Task Save(string saveName, SavedGame savedGame) {
            EnsureSaveDirectoryCreated();
            await SaveToPath(GetSavePath(saveName, NewSaveExtension), savedGame).ConfigureAwait(true);
        }

        /// <summary>
        /// Serialization and the write sit between the WaitForBackgroundThread and WaitForUpdate
        /// awaits, and GameSaved is raised only after the file is closed and the second await has
        /// finished.
        /// </summary>
        private async Task SaveToPath(string savePath, SavedGame savedGame) {
            await new WaitForBackgroundThread();
            //Note: You write bytes into the FileStream
            await using var fs = File.Create(savePath);
            await MessagePackSerializer.SerializeAsync(fs, savedGame, MessagePackOptions);
            fs.Close();
            await new WaitForUpdate();
            Deps.EventManager.TriggerGameSaved();
        }

        private bool SaveExists(string fileName, out string fileExtension) {
            fileExtension = NewSaveExtension;
            if (File.Exists(GetSavePath(fileName, fileExtension))) {
                return true;
            }

            fileExtension = OldSaveExtension;
            if (File.Exists(GetSavePath(fileName, fileExtension))) {
                return true;
            }

            fileExtension = null;
            return false;

        }

        /// <summary>
        /// Copies Player.log from the persistent data folder into the saves folder as saveName plus
        /// ".Player.log"; IsMatchingSave ignores these files because they carry neither save
        /// extension.
        /// </summary>
        public async Task SnapshotPlayerLog(string saveName) {
            await new WaitForBackgroundThread();
            EnsureSaveDirectoryCreated();
            await using var sourceStream = new FileStream(Path.Combine(Path.Combine(persistentDataPath), "Player.log"), FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);
            await using var destinationStream = new FileStream(GetSavePath(saveName, ".Player.log"), FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
            await sourceStream.CopyToAsync(destinationStream);
        }

        /// <summary>
        /// Produces the same bytes a .mp.lz4 file would hold; DeserializeSave reverses it with the
        /// same options.
        /// </summary>
        public async Task<byte[]> SerializeSave(SavedGame savedGame) {
            using var stream = new MemoryStream();
            await MessagePackSerializer.SerializeAsync(stream, savedGame, MessagePackOptions);
            return stream.ToArray();
        }

        public SavedGame DeserializeSave(byte[] data) {
            return MessagePackSerializer.Deserialize<SavedGame>(data, MessagePackOptions);
        }

        /// <summary>
        /// The reader is chosen by extension: .gd.gz is gzip over BinaryFormatter, and any other
        /// extension is read as MessagePack with MessagePackOptions.
        /// </summary>
        public SavedGame Load(SaveFile saveFile) {
            string saveName = saveFile.FileName;
            string saveExtension = saveFile.FileExtension;
            Stream inputStream = null;
            if (saveExtension == OldSaveExtension) {
                var bf = new BinaryFormatter();
                AddSurrogates(bf);
                // AddSurrogates has already set a VersionDeserializationBinder; this assignment
                // replaces it, so the RailRouteDeserializationBinder is the one in effect.
                bf.Binder = new RailRouteDeserializationBinder();
                Stream decompressor = null;
                try {
                    inputStream = File.OpenRead(GetSavePath(saveName, saveExtension));
                    decompressor = new GZipStream(inputStream, CompressionMode.Decompress);
                    // Returning inside the try still runs the finally block, which closes both
                    // streams after deserialization.
                    return (SavedGame) bf.Deserialize(decompressor);
                } finally {
                    inputStream?.Close();
                    decompressor?.Close();
                }
            }

            // Reached for every extension other than OldSaveExtension, including NewSaveExtension.
            try {
                inputStream = File.OpenRead(GetSavePath(saveName, saveExtension));
                return MessagePackSerializer.Deserialize<SavedGame>(inputStream, MessagePackOptions);
            } finally {
                inputStream?.Close();
            }
        }

        /// <summary>
        /// Registers a Vector3 surrogate for all streaming contexts, because old binary saves
        /// contain Vector3 values.
        /// </summary>
        private void AddSurrogates(IFormatter bf) {
            var ss = new SurrogateSelector();
            ss.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new Vector3SerializationSurrogate());
            bf.SurrogateSelector = ss;
            bf.Binder = new VersionDeserializationBinder();
        }

        /// <summary>
        /// saveName must be the file name without extension, as stored in SaveFile.FileName.
        /// </summary>
        private string GetSavePath(string saveName, string saveExtension) {
            return Path.Combine(GetSaveDir(), saveName + saveExtension);
        }

        /// <summary>
        /// Screenshot sits next to the save under the same base name, e.g.
        /// "abc_Run_01-02-03_1a2b3.png" beside "abc_Run_01-02-03_1a2b3.mp.lz4".
        /// </summary>
        public string GetScreenshotPath(string saveName) {
            return Path.Combine(GetSaveDir(), saveName + ScreenshotExtension);
        }

        /// <summary>
        /// Builds a four-part name: uuid (plus "#discriminator"), cleaned save name, in-game time
        /// and the first five characters of a new Guid. For example uuid "abc", discriminator "7",
        /// name "My_Run" and 1:02:03 give "abc#7_My-Run_01-02-03_xxxxx".
        /// </summary>
        public string GetSaveFileName(string levelUuid, string discriminator, string saveName, System.TimeSpan inGameTime) {

            if (!string.IsNullOrEmpty(discriminator)) {
                levelUuid = levelUuid + "#" + discriminator;
            }

            // The hh format writes only the hours component, so a 25-hour TimeSpan is written as
            // "01"; '-' replaces ':' because ':' is not allowed in file names.
            return $"{levelUuid}_{SafeFilenameCharacters(saveName)}_{inGameTime:hh\\-mm\\-ss}_{System.Guid.NewGuid().ToString().Substring(0, 5)}";
        }

        /// <summary>
        /// Same four-part layout as GetSaveFileName, but the second part starts with "Autosave "
        /// and the last part is the fixed autosave marker, so every autosave of a level with the
        /// same name and time maps to one file.
        /// </summary>
        public string GetAutoSaveFileName(string levelUuid, string discriminator, string saveName, System.TimeSpan inGameTime) {

            if (!string.IsNullOrEmpty(discriminator)) {
                levelUuid = levelUuid + "#" + discriminator;
            }

            return $"{levelUuid}_Autosave {SafeFilenameCharacters(saveName)}_{inGameTime:hh\\-mm\\-ss}_{AutosaveUuid}";
        }

        /// <summary>
        /// Every path lookup through here also invalidates the frame cache, so a save, delete or
        /// rename in a frame forces LastSave to list the directory again.
        /// </summary>
        private string GetSaveDir() {
            saveFilesCacheFrame = -1;
            return Path.Combine(persistentDataPath, SaveDirectory);
        }

        /// <summary>
        /// Also removes the matching screenshot; File.Delete does not throw for a missing file, so
        /// saves without screenshots delete cleanly.
        /// </summary>
        public void DeleteSave(SaveFile saveFile) {
            File.Delete(GetSavePath(saveFile.FileName, saveFile.FileExtension));
            File.Delete(GetScreenshotPath(saveFile.FileName));
            Deps.EventManager.TriggerSaveDeleted(saveFile);
        }

        /// <summary>
        /// Lists the saves folder, keeps files with a save extension whose name parses and, when
        /// given, starts with the level uuid and carries the discriminator. A null discriminator
        /// accepts any. Results come newest first.
        /// </summary>
        public IOrderedEnumerable<SaveFile> GetSaves(LevelDefinition levelDefinition = null, string discriminator = null) {
            var result = new List<SaveFile>();
            EnsureSaveDirectoryCreated();
            foreach (var saveFile in new DirectoryInfo(GetSaveDir()).GetFiles()) {
                if (IsMatchingSave(levelDefinition, saveFile.Name, out var fileName, out var fileExtension)) {
                    var saveFileObject = ComposeSaveFileObject(levelDefinition, fileName, fileExtension, saveFile.LastWriteTime);
                    if (saveFileObject != null && (discriminator == null || discriminator == saveFileObject.Discriminator)) {
                        result.Add(saveFileObject);
                    }
                }
            }

            // Ordered lazily; each enumeration of the result reorders the captured list, but the
            // directory is listed only once per call.
            return result.OrderByDescending(file => file.LastWriteTime);
        }

        /// <summary>
        /// Returns DateTime.MinValue when no matching save exists, so callers can compare without a
        /// null check.
        /// </summary>
        public System.DateTime GetMostRecentSaveWriteTime(LevelDefinition levelDefinition) {
            EnsureSaveDirectoryCreated();
            var directoryInfo = new DirectoryInfo(GetSaveDir());
            System.DateTime mostRecent = System.DateTime.MinValue;
            foreach (var saveFile in directoryInfo.GetFiles()) {
                if (IsMatchingSave(levelDefinition, saveFile.Name, out var fileName, out var fileExtension)) {
                    if (ComposeSaveFileObject(levelDefinition, fileName, fileExtension, saveFile.LastWriteTime) != null && mostRecent < saveFile.LastWriteTime) {
                        mostRecent = saveFile.LastWriteTime;
                    }
                }
            }
            return mostRecent;
        }

        /// <summary>
        /// A null levelDefinition accepts every uuid; only the extension then decides a match.
        /// </summary>
        private static bool IsMatchingSave(LevelDefinition levelDefinition, string fullFileName, out string fileName, out string fileExtension) {
            fileName = null;
            fileExtension = null;

            // A prefix match only; ComposeSaveFileObject later compares the exact uuid part.
            if (levelDefinition != null && !fullFileName.StartsWith(levelDefinition.Uuid)) {
                return false;
            }

            // Index-from-end slicing compares the last characters, e.g. "x_y_z_w.mp.lz4" ends with
            // ".mp.lz4" and a ".png" screenshot matches neither extension.
            if (fullFileName[^NewSaveExtension.Length..].Equals(NewSaveExtension)) {
                fileExtension = NewSaveExtension;
            }
            else if (fullFileName[^OldSaveExtension.Length..].Equals(OldSaveExtension)) {
                fileExtension = OldSaveExtension;
            }
            else {
                return false;
            }
            // Strips the extension, e.g. "abc_Run_01-02-03_1a2b3.gd.gz" gives
            // "abc_Run_01-02-03_1a2b3".
            fileName = fullFileName[..(fullFileName.Length - fileExtension.Length - 0)];

            return true;
        }

        /// <summary>
        /// Lists and parses the whole saves folder on every call, without the frame cache LastSave
        /// uses.
        /// </summary>
        public bool HasSaves(LevelDefinition levelDefinition, string discriminator) {
            return GetSaves(levelDefinition, discriminator).Any();
        }

        /// <summary>
        /// levelDefinition must not be null here, because its Uuid is read for every candidate.
        /// Uses the per-frame cache, so many calls in one frame share a single directory listing.
        /// </summary>
        public SaveFile LastSave(LevelDefinition levelDefinition, string discriminator) {
            var saveFiles = GetSaveFilesFrameCached();
            SaveFile lastSave = null;
            foreach (var saveFile in saveFiles) {
                if (IsMatchingSave(levelDefinition, saveFile.Name, out var fileName, out var fileExtension)) {
                    // Skips parsing files that are not newer than the current best, so only
                    // candidates that could win are composed.
                    if (lastSave == null || lastSave.LastWriteTime < saveFile.LastWriteTime) {
                        SaveFile saveFileObject = ComposeSaveFileObject(levelDefinition, fileName, fileExtension, saveFile.LastWriteTime);
                        // The exact uuid test drops three-part names, whose LevelUuid is null, and
                        // uuids that merely share a prefix.
                        if (saveFileObject != null && saveFileObject.LevelUuid == levelDefinition.Uuid && (discriminator == null || saveFileObject.Discriminator == discriminator)) {
                            lastSave = saveFileObject;
                        }
                    }
                }
            }
            return lastSave;
        }

        /// <summary>
        /// Contest runs get their own save and score bucket keyed by the seed, or "contest" when
        /// there is none; every other run shares the null bucket.
        /// </summary>
        public string LevelDiscriminator(IMapSettings startSettings) {
            if (startSettings != null && startSettings.ContestParticipation) {
                return startSettings.RandomGeneratorSeed ?? "contest";
            }

            return null;
        }

        /// <summary>
        /// Returns the same array while Time.frameCount is unchanged and the cache has not been
        /// reset by GetSaveDir.
        /// </summary>
        private System.IO.FileInfo[] GetSaveFilesFrameCached() {
            var frameCount = Time.frameCount;
            if (frameCount == saveFilesCacheFrame) {
                return saveFilesFrameCached;
            }

            EnsureSaveDirectoryCreated();
            var directoryInfo = new DirectoryInfo(GetSaveDir());
            // GetSaveDir has just reset the frame marker to -1, so the frame must be stored after
            // the listing or the cache would never hit.
            saveFilesFrameCached = directoryInfo.GetFiles();
            saveFilesCacheFrame = frameCount;
            return saveFilesFrameCached;
        }

        /// <summary>
        /// Looks for the new extension first, then the old one; passing a null level definition
        /// means no uuid filter applies during parsing.
        /// </summary>
        public SaveFile GetSaveFile(string saveName) {
            if (!SaveExists(saveName, out var fileExtension)) {
                return null;
            }

            var path = GetSavePath(saveName, fileExtension);
            // File.GetLastWriteTime supplies the time that GetSaves would otherwise take from the
            // directory listing.
            return ComposeSaveFileObject(null, saveName, fileExtension, File.GetLastWriteTime(path));
        }

        /// <summary>
        /// Parses a base file name into a SaveFile, or returns null when the part count is neither
        /// three nor four or the uuid differs from levelDefinition.
        /// </summary>
        private SaveFile ComposeSaveFileObject(LevelDefinition levelDefinition, string fileName, string fileExtension, System.DateTime lastWriteTime) {
            // Turning "Autosave_" into "Autosave " keeps an autosave name segment from being split
            // into an extra part.
            string[] tags = (fileName.Contains("Autosave_") ? fileName.Replace("Autosave_", "Autosave ") : fileName).Split('_');

            string levelUuid = null;
            string discriminator = null;
            string saveName;
            string inGameTimeStr;
            string uuid;
            switch (tags.Length) {
                // Three parts carry no level uuid, so LevelUuid and Discriminator stay null.
                case 3:
                    saveName = tags[0];
                    inGameTimeStr = tags[1];
                    uuid = tags[2];
                    break;
                // "abc#7_Run_01-02-03_1a2b3" splits into levelUuid "abc", discriminator "7", save
                // name "Run", time "01-02-03" and suffix "1a2b3".
                case 4:
                    levelUuid = tags[0];
                    if (levelUuid.Contains("#")) {
                        var levelTags = levelUuid.Split('#');
                        levelUuid = levelTags[0];
                        discriminator = levelTags[1];
                    }

                    // With the exact uuid parsed, a file whose name only begins with the requested
                    // uuid is rejected here.
                    if (levelDefinition != null && levelUuid != levelDefinition.Uuid) {
                        return null;
                    }

                    saveName = tags[1];
                    inGameTimeStr = tags[2];
                    uuid = tags[3];
                    break;
                default:
                    return null;
            }

            // "01-02-03" becomes "01:02:03", i.e. 1 h 2 min 3 s; if parsing fails, the TimeSpan
            // stays zero.
            System.TimeSpan.TryParse(inGameTimeStr.Replace("-", ":"), out var inGameTime);
            // Autosave is true only when the last part equals the autosave marker.
            return new SaveFile(fileName, fileExtension, saveName, levelUuid, discriminator, inGameTime, lastWriteTime, uuid == AutosaveUuid);
        }

        public Texture2D LoadScreenshot(SaveFile saveFile) {
            return ImageUtils.LoadTexture(GetScreenshotPath(saveFile.FileName));
        }

        /// <summary>
        /// Failing for lack of access only logs a warning; later file calls then report their own
        /// errors.
        /// </summary>
        private void EnsureSaveDirectoryCreated() {
            try {
                Directory.CreateDirectory(GetSaveDir());
            } catch (System.UnauthorizedAccessException e) {
                Debug.LogWarning("Cannot create a storage for community levels: " + e.Message);
            }
        }

        /// <summary>
        /// Same pattern for the community levels folder, which LevelDefinitions lists.
        /// </summary>
        private void EnsureCommunityLevelsDirectoryCreated() {
            try {
                Directory.CreateDirectory(StoragePath(Storage.Community));
            } catch (System.UnauthorizedAccessException e) {
                Debug.LogWarning("Cannot create a storage for community levels: " + e.Message);
            }
        }

        /// <summary>
        /// Coroutine; the first yield defers the work by one frame.
        /// </summary>
        public IEnumerator PruneAutoSaves(LevelDefinition levelDefinition) {
            yield return null;
            // Filters all saves rather than calling GetSaves(levelDefinition), so only the exact
            // LevelUuid decides; with a limit of 5, the sixth-newest autosave and older ones are
            // passed to DeleteSave.
            var autoSaveFiles = GetSaves().Where(file => file.Autosave && file.LevelUuid == levelDefinition.Uuid)
                .OrderByDescending(file => file.LastWriteTime).Skip(NumberOfAutosaves);
            autoSaveFiles.ForEach(DeleteSave);
        }

        /// <summary>
        /// Tests every storage eligible for the level's category, so a regular level counts whether
        /// it is built in, local or external.
        /// </summary>
        public bool HasLevel(LevelDefinition levelDefinition) {
            return Storages(levelDefinition.LevelCategory).Any(storage => HasLevel(storage, levelDefinition));
        }


        /// <summary>
        /// Reads only the first line of the level text, which holds the definition.
        /// </summary>
        public bool HasLevel(Storage storage, LevelDefinition levelDefinition) {
            return GetLevelDefinition(storage, levelDefinition.Uuid) != null;
        }

        /// <summary>
        /// Storage, uuid and map author come from the argument and are written back onto the parsed
        /// definition at the end, because text loaded from disk can differ. Returns null when a
        /// saved-map file or asset is missing.
        /// </summary>
        public Level LoadLevel(LevelDefinition levelDefinition) {
            Level level;
            Storage storage = levelDefinition.Storage;
            string uuid = levelDefinition.Uuid;
            string mapAuthor = levelDefinition.MapAuthor;
            if (levelDefinition.StoredAsSavedMap) {
                SavedGame savedGame;
                // External and community maps are files on disk with a .bytes extension; built-in
                // ones are TextAssets loaded without an extension.
                if (storage == Storage.Community || storage == Storage.Steam || storage == Storage.ModIo) {
                    var path = SavedMapFilePath(storage, uuid) + ".bytes";
                    if (!File.Exists(path)) return null;
                    using var stream = File.OpenRead(path);
                    savedGame = MessagePackSerializer.Deserialize<SavedGame>(stream, MessagePackOptions);
                }
                else {
                    TextAsset savedMapStream = Resources.Load<TextAsset>(SavedMapFilePath(storage, uuid));
                    if (savedMapStream == null) return null;
                    savedGame = MessagePackSerializer.Deserialize<SavedGame>(savedMapStream.bytes, MessagePackOptions);
                }

                // A saved map carries its own level text, which is parsed, and the full save is
                // attached for the level to start from.
                level = Codec.ParseLevel(savedGame.LevelString);
                level.SavedMap = savedGame;
            }
            else {
                string content = LevelString(storage, uuid);
                Debug.Log($"Loading level for levelDefinition {levelDefinition}");
                level = Codec.ParseLevel(content);

                // When the definition read from the text says the level is stored as a saved map,
                // the load restarts down the saved-map branch with that definition.
                if (level.LevelDefinition.StoredAsSavedMap) {
                    // if levelDefinition changes to be stored in SavedMap, reload it saved way
                    level.LevelDefinition.Storage = levelDefinition.Storage; // this is needed for loading from proper place
                    return LoadLevel(level.LevelDefinition);
                }
            }

            level.LevelDefinition.Storage = storage;
            level.LevelDefinition.Uuid = uuid;
            level.LevelDefinition.MapAuthor = mapAuthor;
            return level;
        }

        /// <summary>
        /// Returns null when no file exists for the locale; a null locale reads the "orig" export
        /// written by SaveStations.
        /// </summary>
        public IDictionary<string, string> GetStationsLocalization(LevelDefinition levelDefinition, Locale locale) {
            Storage storage = levelDefinition.Storage;
            string uuid = levelDefinition.Uuid;
            string itemsJson;
            if (storage == Storage.Community || storage == Storage.Steam || storage == Storage.ModIo) {
                var path = StationsLocalizationFilePath(storage, uuid, locale) + ".json";
                if (!File.Exists(path)) {
                    return null;
                }

                itemsJson = File.ReadAllText(path);
            }
            else {
                TextAsset json = Resources.Load<TextAsset>(StationsLocalizationFilePath(storage, uuid, locale));
                if (json == null) {
                    return null;
                }

                itemsJson = json.text;
            }

            // Drops every line starting with '#', so the commented header SaveStations writes is
            // removed before JSON parsing.
            itemsJson = string.Join('\n', itemsJson.Split('\n').Where(line => !line.StartsWith("#")));
            var results = JsonConvert.DeserializeObject(itemsJson) as JObject;

            var stationCodeName = new Dictionary<string, string>();
            // Each property value must convert to a string; keys are station references as written
            // by SaveStations.
            foreach (var (codeName, value) in results) {
                stationCodeName[codeName] = value.Value<string>();
            }

            return stationCodeName;
        }

        /// <summary>
        /// Throws for non-community levels; returns null when the level has no savedMap.bytes,
        /// otherwise the raw file bytes.
        /// </summary>
        public byte[] GetSavedMapContent(LevelDefinition levelDefinition) {
            if (levelDefinition.Storage != Storage.Community) throw new System.ArgumentException($"Not a community level: {levelDefinition}");

            string path = SavedMapFilePath(levelDefinition.Storage, levelDefinition.Uuid) + ".bytes";
            if (!File.Exists(path)) return null;

            using var inputStream = File.OpenRead(path);
            var memoryStream = new MemoryStream();
            inputStream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the external id stored by StoreCustomLevelSteamId from the first line; a missing
        /// file, empty file or unparsable number all give null.
        /// </summary>
        public async Task<ulong?> GetOwnCustomLevelStorageId(ExternalStorage externalStorage, LevelDefinition levelDefinition) {
            string fileName = ExternalStorageIdFileName(externalStorage, levelDefinition);
            if (!File.Exists(fileName)) {
                return null;
            }

            var lines = await File.ReadAllLinesAsync(fileName);
            if (lines.Length == 0) {
                return null;
            }

            if (!ulong.TryParse(lines[0], out var steamFileId)) {
                return null;
            }

            return steamFileId;
        }

        /// <summary>
        /// Overwrites any earlier id, storing just the decimal number that
        /// GetOwnCustomLevelStorageId parses back.
        /// </summary>
        public async Task StoreCustomLevelSteamId(ExternalStorage externalStorage, LevelDefinition levelDefinition, ulong steamFileId) {
            await File.WriteAllTextAsync(ExternalStorageIdFileName(externalStorage, levelDefinition), steamFileId.ToString());
        }

        public void DeleteCustomLevelSteamId(ExternalStorage externalStorage, LevelDefinition levelDefinition) {
            File.Delete(ExternalStorageIdFileName(externalStorage, levelDefinition));
        }

        /// <summary>
        /// The id file lives inside the level's community folder, with one file name per external
        /// storage.
        /// </summary>
        private string ExternalStorageIdFileName(ExternalStorage externalStorage, LevelDefinition levelDefinition) {
            return Path.Combine(LevelDirPath(Storage.Community, levelDefinition.Uuid), externalStorage switch {
                ExternalStorage.SteamWorkshop => "steamId.txt",
                ExternalStorage.ModIo => "modIoId.txt",
                _ => ""
            });
        }

        /// <summary>
        /// Full path of the community screenshot, e.g. ".../community
        /// levels/&lt;uuid&gt;/screenshot.png".
        /// </summary>
        public string ScreenshotFileName(LevelDefinition levelDefinition) {
            return ScreenshotPath(Storage.Community, levelDefinition.Uuid) + ScreenshotExtension;
        }

        public bool ScreenshotExists(LevelDefinition levelDefinition) {
            return File.Exists(ScreenshotFileName(levelDefinition));
        }

        public string PreviewFileName(LevelDefinition levelDefinition) {
            return PreviewPath(Storage.Community, levelDefinition.Uuid) + ScreenshotExtension;
        }

        /// <summary>
        /// The screenshot file must exist, since its size is read first. Returns the preview path
        /// in both branches.
        /// </summary>
        public async Task<string> CreatePreview(LevelDefinition levelDefinition) {
            var screenshotFileName = ScreenshotFileName(levelDefinition);
            var previewFileName = PreviewFileName(levelDefinition);
            var size = new FileInfo(screenshotFileName).Length;
            if (size < PreviewSizeLimit) {
                File.Copy(screenshotFileName, previewFileName, true);
                return previewFileName;
            }

            // The factor scales width and height, so pixel count shrinks with its square;
            // 4,000,000 bytes gives sqrt(0.25) = 0.5, and after the first 0.9 step the first
            // attempt uses 0.45.
            var scaleFactor = System.Math.Sqrt((float) PreviewSizeLimit / size);
            do {
                scaleFactor *= 0.9;
                // Each attempt scales the original screenshot, not the previous preview, so the
                // quality loss does not compound across attempts.
                var texture2D = ImageUtils.ScaleTexture(ImageUtils.LoadTexture(screenshotFileName), scaleFactor);
                await ImageUtils.WriteToPng(texture2D, previewFileName);
                size = new FileInfo(previewFileName).Length;
            } while (size > PreviewSizeLimit);

            return previewFileName;
        }

        /// <summary>
        /// For a null category every regular storage is listed without filtering; results come
        /// newest first, and built-in levels carry DateTime.MinValue, so they sort last.
        /// </summary>
        public List<LevelDefinition> GetLevelDefinitions(LevelCategory? category) {
            return Storages(category).SelectMany(LevelDefinitions).Where(definition => {
                    return !category.HasValue || definition.LevelCategory == category.Value;
                })
                .OrderByDescending(definition => definition.LastWriteDateTime)
                .ToList();
        }

        /// <summary>
        /// Tutorial and Test each map to their own storage only; any other category, or none,
        /// covers Main, Community, Steam and ModIo.
        /// </summary>
        private IEnumerable<Storage> Storages(LevelCategory? levelCategory) {
            Storage[] values;
            if (levelCategory.HasValue) {
                switch (levelCategory.Value) {
                    case LevelCategory.Tutorial:
                        values = new[] { Storage.Tutorial };
                        break;
                    case LevelCategory.Test:
                        values = new[] { Storage.Test };
                        break;
                    default:
                        values = new[] { Storage.Main, Storage.Community, Storage.Steam, Storage.ModIo };
                        break;
                }
            }
            else {
                values = new[] { Storage.Main, Storage.Community, Storage.Steam, Storage.ModIo };
            }

            return values;
        }

        /// <summary>
        /// Needs only the first line of the level text, so it stays cheap even for large maps;
        /// returns null when no text exists.
        /// </summary>
        public LevelDefinition GetLevelDefinition(Storage storage, string uuid) {
            string levelString = LevelString(storage, uuid, true);
            if (levelString == null) {
                return null;
            }

            var levelDefinition = Codec.ExtractLevelDefinition(levelString);
            if (levelDefinition.Uuid == null) {
                Debug.LogWarning($"LevelDefinition without levelUuid in {storage}/{uuid}");
            }

            levelDefinition.Storage = storage;
            // External levels take their uuid from the folder, overriding whatever the text
            // declared.
            if (storage == Storage.Steam || storage == Storage.ModIo) {
                levelDefinition.Uuid = uuid;
            }

            // External and community definitions get the level.txt modification time, which
            // GetLevelDefinitions and LastEdited sort by.
            if (storage == Storage.Community || storage == Storage.Steam || storage == Storage.ModIo) {
                var txtFilePath = LevelTxtFilePath(storage, uuid) + ".txt";
                levelDefinition.LastWriteDateTime = File.GetLastWriteTime(txtFilePath);
            }

            return levelDefinition;
        }

        /// <summary>
        /// Tries every Storage value in enum order and returns the first definition found, or null.
        /// </summary>
        public LevelDefinition GetLevelDefinition(string uuid) {
            if (uuid == null) return null;

            return System.Enum.GetValues(typeof(Storage))
                .Cast<Storage>()
                .Select(storage => GetLevelDefinition(storage, uuid))
                .FirstOrDefault(ObjectUtils.NotNull);
        }

        /// <summary>
        /// Checks Main, Community, Steam, ModIo, Tutorial, then Test, taking the first hit; Unknown
        /// is set when no storage holds the uuid.
        /// </summary>
        public void DetermineStorage(LevelDefinition levelDefinition) {
            var allCandidateStorages = Storages(null).Concat(Storages(LevelCategory.Tutorial)).Concat(Storages(LevelCategory.Test));
            var potentialStorages = allCandidateStorages.Where(s => GetLevelDefinition(s, levelDefinition.Uuid) != null).ToList();
            levelDefinition.Storage = potentialStorages.Count > 0 ? potentialStorages.First() : Storage.Unknown;
        }

        /// <summary>
        /// Lazily maps each level folder or asset to its definition, dropping folders without a
        /// readable level file.
        /// </summary>
        private IEnumerable<LevelDefinition> LevelDefinitions(Storage storage) {
            if (storage == Storage.Community) {
                EnsureCommunityLevelsDirectoryCreated();
            }

            // Without the external storage controller, external storages yield an empty list
            // instead of failing.
            if (storage == Storage.Steam || storage == Storage.ModIo) {
                if (Deps.UgcStorageController == null) {
                    Debug.LogWarning("You should see this only during TEST. SteamUGCStorageController not initialized.");
                    return new List<LevelDefinition>();
                }
            }

            if (storage == Storage.Steam || storage == Storage.ModIo || storage == Storage.Community) {
                try {
                    var levelDirs = storage switch {
                        Storage.Steam => Deps.UgcStorageController.LevelDirPaths(ExternalStorage.SteamWorkshop),
                        Storage.ModIo => Deps.UgcStorageController.LevelDirPaths(ExternalStorage.ModIo),
                        _ => Directory.GetDirectories(StoragePath(storage))
                    };

                    // A null folder list from the external controller counts as no levels.
                    if (levelDirs == null) return System.Array.Empty<LevelDefinition>();
                    return levelDirs.Select(
                        levelDir => {
                            var uuid = parseUidFromDir(storage, levelDir);
                            var level = GetLevelDefinition(storage, uuid);
                            return level;
                        }).Where(ObjectUtils.NotNull);
                }
                catch (DirectoryNotFoundException) {
                    return System.Array.Empty<LevelDefinition>();
                }
            }
            else {
                // Built-in levels are TextAssets named "level" under the storage's Resources
                // folder; their time is DateTime.MinValue.
                return Resources.LoadAll<TextAsset>(StoragePath(storage))
                    .Where((textAsset) => textAsset.name == "level").Select((textAsset) => textAsset.text)
                    .Select((text) => GetLevelDefinitionFromText(storage, text, System.DateTime.MinValue));
            }
        }

        /// <summary>
        /// ModIo folder names start with the uuid followed by '_', e.g. "123_mymap" gives "123";
        /// other storages use the whole folder name.
        /// </summary>
        private string parseUidFromDir(Storage storage, string levelDir) {
            levelDir = Path.GetFileName(levelDir);
            if (storage == Storage.ModIo) {
                return levelDir.Split("_")[0];
            }

            return levelDir;
        }

        private LevelDefinition GetLevelDefinitionFromText(Storage storage, string text, System.DateTime lastWriteTime) {
            var definition = Codec.ExtractLevelDefinition(text);
            definition.LastWriteDateTime = lastWriteTime;
            definition.Storage = storage;
            return definition;
        }

        /// <summary>
        /// Throws for Steam and ModIo, whose folders only the external controller knows; Community
        /// is an absolute path, while the others are relative Resources paths such as
        /// "Levels/main".
        /// </summary>
        private string StoragePath(Storage storage) {
            if (storage == Storage.Steam || storage == Storage.ModIo) {
                throw new System.ArgumentException("Steam storage path not directly accessible");
            }

            if (storage == Storage.Community) {
                return Path.Combine(Application.persistentDataPath, "community levels");
            }

            if (!LevelDirs.ContainsKey(storage)) {
                return LevelsDirectory;
            }

            return Path.Combine(LevelsDirectory, LevelDirs[storage]);
        }

        /// <summary>
        /// Returns the path without extension: file reads add ".txt", while Resources.Load takes it
        /// as is. Gives null when an external folder is unknown.
        /// </summary>
        private string LevelTxtFilePath(Storage storage, string uuid) {
            var folderPath = LevelDirPath(storage, uuid);
            if (storage == Storage.Steam || storage == Storage.ModIo) {
                if (folderPath == null) return null;
            }

            return Path.Combine(folderPath, "level");
        }

        private string TrainsTxtFilePath(string uuid) {
            return Path.Combine(LevelDirPath(Storage.Community, uuid), "trains.txt");
        }

        /// <summary>
        /// Without extension; disk reads add ".bytes", Resources loads use it directly.
        /// </summary>
        private string SavedMapFilePath(Storage storage, string uuid) {
            var folderPath = LevelDirPath(storage, uuid);
            if (storage == Storage.Steam || storage == Storage.ModIo) {
                if (folderPath == null) return null;
            }

            return Path.Combine(folderPath, "savedMap");
        }

        /// <summary>
        /// File base name is "stations_" plus the locale code, e.g. "stations_fr", or
        /// "stations_orig" without a locale.
        /// </summary>
        private string StationsLocalizationFilePath(Storage storage, string uuid, Locale locale = null) {
            var folderPath = LevelDirPath(storage, uuid);
            if (storage == Storage.Steam || storage == Storage.ModIo) {
                if (folderPath == null) return null;
            }

            var localeName = locale?.Identifier.Code ?? "orig";
            return Path.Combine(folderPath, $"stations_{localeName}");
        }

        /// <summary>
        /// External storages ask the external controller and return null when it is absent; the
        /// others append the uuid to StoragePath.
        /// </summary>
        public string LevelDirPath(Storage storage, string uuid) {
            if (storage == Storage.Steam) {
                if (Deps.UgcStorageController == null) {
                    Debug.LogWarning("You should see this only during TEST. SteamUGCStorageController not initialized.");
                    return null;
                }

                return Deps.UgcStorageController.LevelDirPath(ExternalStorage.SteamWorkshop, uuid);
            }

            if (storage == Storage.ModIo) {
                if (Deps.UgcStorageController == null) {
                    Debug.LogWarning("You should see this only during TEST. SteamUGCStorageController not initialized.");
                    return null;
                }

                return Deps.UgcStorageController.LevelDirPath(ExternalStorage.ModIo, uuid);
            }

            return Path.Combine(StoragePath(storage), uuid);
        }

        private string ScreenshotPath(Storage storage, string uuid) {
            return Path.Combine(LevelDirPath(storage, uuid), "screenshot");
        }

        private string PreviewPath(Storage storage, string uuid) {
            return Path.Combine(LevelDirPath(storage, uuid), "preview");
        }

        /// <summary>
        /// Disk storages read level.txt, and built-in ones a TextAsset; firstLineEnough reads only
        /// the definition line from disk but has no effect for TextAssets, which are always whole.
        /// </summary>
        private string LevelString(Storage storage, string uuid, bool firstLineEnough = false) {
            if (storage == Storage.Community || storage == Storage.Steam || storage == Storage.ModIo) {
                var txtFilePath = LevelTxtFilePath(storage, uuid) + ".txt";
                if (!File.Exists(txtFilePath)) {
                    return null;
                }

                if (firstLineEnough) {
                    return File.ReadLines(txtFilePath).FirstOrDefault();
                }
                else {
                    return File.ReadAllText(txtFilePath);
                }
            }
            else {
                var textAsset = Resources.Load<TextAsset>(LevelTxtFilePath(storage, uuid));
                if (textAsset == null) {
                    return null;
                }

                return textAsset.text;
            }
        }

        /// <summary>
        /// External levels show their preview.png, community levels their screenshot.png, and
        /// built-in ones a Texture2D resource named "screenshot".
        /// </summary>
        public Texture2D LevelScreenshot(LevelDefinition levelDefinition) {
            Storage storage = levelDefinition.Storage;
            if (storage == Storage.Steam || storage == Storage.ModIo) {
                return ImageUtils.LoadTexture(PreviewPath(levelDefinition.Storage, levelDefinition.Uuid) + ScreenshotExtension);
            }
            if (levelDefinition.Storage == Storage.Community) {
                return ImageUtils.LoadTexture(ScreenshotPath(levelDefinition.Storage, levelDefinition.Uuid) + ScreenshotExtension);
            }

            return Resources.Load<Texture2D>(ScreenshotPath(levelDefinition.Storage, levelDefinition.Uuid));
        }

        /// <summary>
        /// Always writes into the community folder, whatever storage the definition names.
        /// </summary>
        public async Task SaveLevel(Level level) {
            LevelDefinition levelDefinition = level.LevelDefinition;
            EnsureLevelDirectoryExists(levelDefinition);
            var txtFilePath = LevelTxtFilePath(Storage.Community, levelDefinition.Uuid) + ".txt";
            // A saved-map level keeps only its definition in level.txt and the full save in
            // savedMap.bytes; going through SaveToPath also raises GameSaved.
            if (levelDefinition.StoredAsSavedMap) {
                var savePath = SavedMapFilePath(Storage.Community, levelDefinition.Uuid) + ".bytes";
                await File.WriteAllTextAsync(txtFilePath, Codec.WriteLevelDefinition(level.LevelDefinition));
                await SaveToPath(savePath, level.SavedMap);
            }
            else {
                await File.WriteAllTextAsync(txtFilePath, level.MapString);
            }
        }

        /// <summary>
        /// Creates the community folder for the uuid, including missing parent folders.
        /// </summary>
        private void EnsureLevelDirectoryExists(LevelDefinition levelDefinition) {
            Directory.CreateDirectory(LevelDirPath(Storage.Community, levelDefinition.Uuid));
        }

        /// <summary>
        /// Removes only the screenshots of the level's saves; the save files themselves stay in the
        /// saves folder.
        /// </summary>
        public void RemoveLevel(LevelDefinition level) {
            foreach (var file in GetSaves(level)) {
                file.DeleteScreenshot();
            }

            switch (level.Storage) {
                case Storage.Steam:
                case Storage.ModIo:
                    Deps.UgcStorageController.RemoveMap(level);
                    break;
                default:
                    // Every non-external storage deletes the community folder for the uuid, with
                    // its contents.
                    Directory.Delete(LevelDirPath(Storage.Community, level.Uuid), true);
                    break;
            }
        }

        /// <summary>
        /// The new file name comes from GetSaveFileName, so it gets a fresh five-character suffix;
        /// the screenshot is moved only when one exists.
        /// </summary>
        public SaveFile Rename(SaveFile oldSave, string newName) {
            var newSaveName = GetSaveFileName(oldSave.LevelUuid, oldSave.Discriminator, newName, oldSave.InGameTime);
            File.Move(GetSavePath(oldSave.FileName, oldSave.FileExtension), GetSavePath(newSaveName, oldSave.FileExtension));
            if (File.Exists(GetScreenshotPath(oldSave.FileName))) {
                File.Move(GetScreenshotPath(oldSave.FileName), GetScreenshotPath(newSaveName));
            }

            // Keeps the old write time and autosave flag, and stores the cleaned name as SaveName.
            return new SaveFile(newSaveName, oldSave.FileExtension, SafeFilenameCharacters(newName), oldSave.LevelUuid, oldSave.Discriminator, oldSave.InGameTime,
                oldSave.LastWriteTime, oldSave.Autosave);
        }

        /// <summary>
        /// Most recently written community level, or null when there are none.
        /// </summary>
        public LevelDefinition LastEdited() {
            var levelDefinitions = LevelDefinitions(Storage.Community);
            return levelDefinitions.OrderByDescending((level) => level.LastWriteDateTime).FirstOrDefault();
        }

        /// <summary>
        /// "My_Save: 1" becomes "My-Save- 1".
        /// </summary>
        private string SafeFilenameCharacters(string name) {
            return safeFilenamePattern.Replace(name, "-");
        }

        /// <summary>
        /// uuid "abc" with discriminator "7" gives "score_abc-7", or "score_endless_abc-7" for
        /// endless scores.
        /// </summary>
        public static string GetScoreKey(string uuid, string discriminator, bool endlessScore = false) {
            var key = endlessScore ? "score_endless_" + uuid : "score_" + uuid;
            if (discriminator != null) {
                key = key + "-" + discriminator;
            }
            return key;
        }

        /// <summary>
        /// Stores the score only when it beats the stored best, treating a missing key as 0, so a
        /// score of 0 or less is never stored.
        /// </summary>
        public static bool SubmitScore(LevelDefinition level, string discriminator, int score) {
            var currentBest = 0;
            // Economy levels keep their best under the endless key; other levels share the plain
            // key that SubmitStar uses for stars.
            string key = GetScoreKey(level.Uuid, discriminator, level.ScoringModel == ScoringModel.Economy);
            if (PlayerPrefs.HasKey(key)) {
                currentBest = PlayerPrefs.GetInt(key);
            }

            if (score > currentBest) {
                PlayerPrefs.SetInt(key, score);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns -1 when nothing was stored yet.
        /// </summary>
        public int GetScore(LevelDefinition level, string discriminator) {
            return PlayerPrefs.GetInt(GetScoreKey(level.Uuid, discriminator, level.ScoringModel == ScoringModel.Economy), defaultValue: -1);
        }

        /// <summary>
        /// Star progress is a bitmask under the plain score key, and the unlock order is a
        /// four-character string where 'x' marks an empty slot. Returns true only when a new star
        /// was added.
        /// </summary>
        public static bool SubmitStar(LevelDefinition level, string discriminator, ResearchController.ResearchType? starType) {
            string key = GetScoreKey(level.Uuid, discriminator, false);
            var currentBest = 0;
            if (PlayerPrefs.HasKey(key)) {
                currentBest = PlayerPrefs.GetInt(key);
                if (currentBest is < 0 or > 7) currentBest = 0; // packs adding an extra star, so e.g. a Sandbox Railroad moundt having 8 stars
            }

            string starOrder = PlayerSettings.GetEndlessStarUnlockOrder(key);
            // Rebuilds an order string for progress recorded without one; any count besides 1, 2,
            // 3 and 7 throws.
            if (currentBest > 0 && starOrder == "xxxx") {
                // prefilling in case we deal with a map that has progress but we didn't record the order it was progressed (old version)
                starOrder = currentBest switch {
                    1 => "gxxx",
                    2 => "rxxx",
                    3 => "rgxx",
                    7 => "rgcx",
                    _ => throw new System.ArgumentOutOfRangeException("starCount", currentBest, null)
                };

                PlayerSettings.SetEndlessStarUnlockOrder(key, starOrder);
            }

            // The first 'x' is the next free slot; a full string like "rgcb" means no star can be
            // added.
            int idx = starOrder.IndexOf('x');
            if (idx == -1) {
                return false;
            }

            // A null research type stands for the 'c' star.
            char starChar = starType switch {
                ResearchController.ResearchType.Green => 'g',
                ResearchController.ResearchType.Red => 'r',
                ResearchController.ResearchType.Blue => 'b',
                null => 'c',
                _ => throw new System.ArgumentOutOfRangeException(nameof(starType), starType, null)
            };
            // Each star type unlocks once, so a repeat returns false without writing anything.
            if (starOrder.Contains(starChar)) {
                return false;
            }

            // "gxxx" with a red star becomes "grxx".
            starOrder = starOrder.Remove(idx, 1).Insert(idx, starChar.ToString());
            PlayerSettings.SetEndlessStarUnlockOrder(key, starOrder);
            int stars = 4 - starOrder.Count(c => c == 'x');
            // Two filled slots give (1 << 2) - 1 = 3, i.e. the low two bits set; four stars give
            // 15.
            PlayerPrefs.SetInt(key, ((1 << stars) - 1));
            return true;
        }

        public int GetStars(LevelDefinition level, string discriminator) {
            var allStars = PlayerPrefs.GetInt(GetScoreKey(level.Uuid, discriminator), defaultValue: 0);
            // && binds tighter than ||, so negatives and values above 7 are zeroed, except 15,
            // which is kept as four stars.
            if (allStars < 0 || allStars > 7 && allStars != 15) allStars = 0; // packs adding an extra star, so e.g. a Sandbox Railroad moundt having 8 stars
            int count = 0;
            // Counts set bits, e.g. 7 (binary 111) gives 3 stars.
            while (allStars > 0) {
                if ((allStars & 1) == 1) {
                    count += 1;
                }

                allStars >>= 1;
            }

            return count;
        }

        /// <summary>
        /// Clears only the plain key, not the endless key used for Economy scores.
        /// </summary>
        public static void DeleteScore(LevelDefinition level, string discriminator) {
            PlayerPrefs.DeleteKey(GetScoreKey(level.Uuid, discriminator));
        }

        private static string GetLastFinishedKey(string uuid, string discriminator) {
            var key = "lastfinish_" + uuid;
            if (discriminator != null) {
                key = key + "-" + discriminator;
            }
            return key;
        }

        /// <summary>
        /// Stores the current local time as ticks, which GetLastFinished turns back into a
        /// DateTime.
        /// </summary>
        public void FlagFinished(LevelDefinition level, string discriminator) {
            PlayerSettings.SetLastMapAction(level.Uuid, "finished");
            PlayerPrefs.SetString(GetLastFinishedKey(level.Uuid, discriminator), System.DateTime.Now.Ticks.ToString());
        }

        public System.DateTime? GetLastFinished(LevelDefinition level, string discriminator) {
            string timestampStr = PlayerPrefs.GetString(GetLastFinishedKey(level.Uuid, discriminator));
            // A missing key comes back as an empty string, which then fails TryParse and gives
            // null.
            if (timestampStr == null) return null;
            if (!long.TryParse(timestampStr, out var timestamp)) return null;
            return new System.DateTime(timestamp);
        }

        /// <summary>
        /// Stages level.txt, savedMap.bytes, preview.png and one stations JSON in a WorkshopUpload
        /// subfolder. Returns "Success" or a failure message.
        /// </summary>
        public string CopyLevelForWorkshopUpload(string uuid) {
            var levelFileDir = LevelDirPath(Storage.Community, uuid);
            var uploadFileDir = Path.Combine(levelFileDir, "WorkshopUpload");
            string stationsJson = string.Empty;

            var levelFilesDir = new DirectoryInfo(levelFileDir);
            // When several stations_ files exist, the last one listed is the one staged.
            foreach (var jsonFile in levelFilesDir.GetFiles("*.json")) {
                if (jsonFile.Name.StartsWith("stations_")) {
                    stationsJson = jsonFile.Name;
                }
            }

            // A missing required file throws FileNotFoundException, an IOException, so it ends in
            // the file failure message.
            var requiredFiles = new List<string> {
                "level.txt",
                "savedMap.bytes",
                "preview.png"
            };
            if (!string.IsNullOrEmpty(stationsJson)) {
                requiredFiles.Add(stationsJson);
            }

            if (!Directory.Exists(uploadFileDir)) {
                try {
                    Directory.CreateDirectory(uploadFileDir);
                } catch (IOException e) {
                    Debug.LogError(e);
                    return "Folder upload preparation failed";
                }
            }

            // Stops at the first failed copy; files copied before it stay in the staging folder.
            foreach (var file in requiredFiles) {
                try {
                    File.Copy(Path.Combine(levelFileDir, file), Path.Combine(uploadFileDir, file), true);
                } catch (IOException e) {
                    Debug.LogError(e);
                    return "File upload preparation failed";
                }
            }

            return "Success";
        }

        /// <summary>
        /// Removes the staging folder written by CopyLevelForWorkshopUpload, logging instead of
        /// throwing on IO errors.
        /// </summary>
        public void CleanupLAfterWorkshopUpload(string uuid) {
            var uploadFileDir = Path.Combine(LevelDirPath(Storage.Community, uuid), "WorkshopUpload");
            try {
                var files = Directory.GetFiles(uploadFileDir);
                foreach (var file in files) {
                    // Resetting attributes clears flags such as read-only that would make
                    // File.Delete fail.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                // Non-recursive, so the folder is removed only once the loop has emptied it.
                Directory.Delete(uploadFileDir, false);
            } catch (IOException e) {
                Debug.LogError(e);
            }
        }

        #region Timetable

        /// <summary>
        /// Timetables exist only for community levels, in trains.txt inside the level folder.
        /// </summary>
        public bool HasSavedTimetable(LevelDefinition levelDefinition) {
            return File.Exists(TrainsTxtFilePath(levelDefinition.Uuid));
        }
        /// <summary>
        /// Creates the level folder first, because WriteAllTextAsync does not create missing
        /// folders.
        /// </summary>
        public async Task SaveTimetable(LevelDefinition levelDefinition, List<Contract.Contract> contracts, IEnumerable<Station> stations) {
            EnsureLevelDirectoryExists(levelDefinition);
            await File.WriteAllTextAsync(TrainsTxtFilePath(levelDefinition.Uuid), Codec.WriteTimetable(contracts, stations));
        }

        /// <summary>
        /// Writes the "orig" stations file used as a translation template; GetStationsLocalization
        /// strips its '#' lines on reading.
        /// </summary>
        public async Task SaveStations(LevelDefinition levelDefinition, IEnumerable<Station> stations) {
            EnsureLevelDirectoryExists(levelDefinition);
            var itemsFilePath = StationsLocalizationFilePath(Storage.Community, levelDefinition.Uuid) + ".json";
            // ToDictionary requires each station's LevelChar to be distinct; the character becomes
            // the reference key.
            var dict = stations.ToDictionary(station => station.LevelChar.ToString(), station => station.Name);
            StringBuilder fileContent = new StringBuilder();
            fileContent.AppendLine("# Export of stations in map '" + levelDefinition.Name + "' to be used as a translation template. Ignored by the game.");
            fileContent.AppendLine("#");
            fileContent.AppendLine("# Rename the file by replacing 'orig' by IETF BCP 47 language tag you are translating to, e. g. 'stations_fr.json' or 'stations_zh-Hans.json'.");
            fileContent.AppendLine("# Your current language tag is 'stations_" + LocalizationSettings.SelectedLocale.Identifier.Code + ".json'");
            fileContent.AppendLine("# Then open it and localize (translate or transliterate) the StationNames");
            fileContent.AppendLine("# Do not change the StationReference or the structure of the file.");
            fileContent.AppendLine("#");
            fileContent.AppendLine("# Format: ");
            fileContent.AppendLine("#{");
            fileContent.AppendLine("#  \"StationReference1\": \"StationName1\"");
            fileContent.AppendLine("#  \"StationReference2\": \"StationName2\"");
            fileContent.AppendLine("#  ...");
            fileContent.AppendLine("#}");
            fileContent.AppendLine("#");
            fileContent.Append(JsonConvert.SerializeObject(dict, Newtonsoft.Json.Formatting.Indented));
            await File.WriteAllTextAsync(itemsFilePath, fileContent.ToString());
        }

        /// <summary>
        /// Reads trains.txt as UTF-8 lines; the file must exist, as HasSavedTimetable checks.
        /// </summary>
        public async Task<List<TrainBuilder.TextRefTrain>> LoadTimetable(LevelDefinition levelDefinition) {
            return Codec.ParseTimetable(await File.ReadAllLinesAsync(TrainsTxtFilePath(levelDefinition.Uuid), Encoding.UTF8));
        }

        #endregion

        /// <summary>
        /// Opens the community level folder through a file URL, letting the operating system show
        /// it.
        /// </summary>
        public void OpenSavedMapDestination(LevelDefinition levelDefinition) {
            Application.OpenURL("file://" + LevelDirPath(Storage.Community, levelDefinition.Uuid));
        }

        public void OpenSavesDirectory() {
            Application.OpenURL("file://" + Path.Combine(Application.persistentDataPath, SaveDirectory));
        }

        /// <summary>
        /// Descriptor of one savegame as parsed from its file name; FileName has no extension,
        /// which FileExtension supplies.
        /// </summary>
        public class SaveFile {

            public readonly string FileName;
            public readonly string FileExtension;
            public readonly string SaveName;
            public readonly string LevelUuid;
            public readonly string Discriminator;
            public readonly System.TimeSpan InGameTime;
            public readonly System.DateTime LastWriteTime;
            public readonly bool Autosave;

            /// <summary>
            /// The only settable member; the constructor leaves it null.
            /// </summary>
            public string GameVersion { get; set; }

            public SaveFile(string fileName, string fileExtension, string saveName, string levelUuid, string discriminator, System.TimeSpan inGameTime, System.DateTime lastWriteTime, bool autosave) {
                FileName = fileName;
                FileExtension = fileExtension;
                SaveName = saveName;
                LevelUuid = levelUuid;
                Discriminator = discriminator;
                InGameTime = inGameTime;
                LastWriteTime = lastWriteTime;
                Autosave = autosave;
            }

            /// <summary>
            /// Goes through the storage controller in Ctx.Deps, so it needs that controller to be
            /// registered.
            /// </summary>
            public void DeleteScreenshot() {
                File.Delete(GetScreenshotPath());
            }

            private string GetScreenshotPath() {
                return Ctx.Deps.StorageController.GetScreenshotPath(FileName);
            }
        }
    }
}

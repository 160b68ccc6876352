/*
 * Stores player progress in one MessagePack file and moves older PlayerPrefs values into it. Every
 * accessor goes through Load, which reads the file once into a shared in-memory model. LevelEntry
 * or MapEntry then finds or creates the per-level or per-map record. Getters prefer the file
 * value; when it is missing they copy the PlayerPrefs value into the model and Save. Each setter
 * writes both the file and PlayerPrefs, so the two stores hold the same value.
 * ImportFromPlayerPrefs merges in bulk across map ids and their level-key variants, and
 * ProgressMerge settles conflicts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MessagePack;
using UnityEngine;

namespace Game.LevelStorage
{
    public class ProgressStore
    {
        /// <summary>
        /// Save uses this name as the base for its .tmp file, and Load uses it as the base for the
        /// .corrupt copy.
        /// </summary>
        public const string ProgressFileName = "progress.mp.lz4";

        private const string ScorePrefix = "score_";
        private const string EndlessScorePrefix = "score_endless_";
        private const string LastFinishPrefix = "lastfinish_";
        private const string EndlessJsonPrefix = "endlessScore_";
        private const string WavesJsonPrefix = "wavesDuration_";
        private const string StarUnlockOrderPrefix = "EndlessStarUnlockOrderscore_";
        private const string DiamondPrefix = "HappyPassengersDiamondUnlocked";
        private const string LastMapActionPrefix = "LastMapAction.";
        private const string ContestPrefix = "lastContest_";
        private const string FinishedLevelsKey = "FinishedLevels";
        private const string DefaultStarUnlockOrder = "xxxx";

        /// <summary>
        /// Level-key suffixes probed for every map id during import, in addition to the bare id,
        /// the caller's current discriminator and any discriminator parsed from contest data.
        /// </summary>
        private static readonly string[] KnownDiscriminators = { "jozic", "contest", "axonaa", "tokyoc", "launch", "unstbl" };


        private static ProgressStore instance;
        public static ProgressStore Instance
        {
            // Created lazily on first access, under persistentDataPath/profile; the setter
            // replaces the shared store outright.
            get { return instance ?? (instance = new ProgressStore(Path.Combine(Application.persistentDataPath, "profile"))); }
            set { instance = value; }
        }

        public string FilePath => Path.Combine(directory, ProgressFileName);

        private readonly string directory;
        /// <summary>
        /// Cached copy of the whole progress file, shared by every accessor; it is null until the
        /// first Load, and Save always writes this entire object back.
        /// </summary>
        private PlayerProgress model;

        public ProgressStore(string profileDirectory)
        {
            directory = profileDirectory;
        }

        /// <summary>
        /// Unlike the Instance getter, this lets the caller choose the directory, but only when no
        /// store exists yet; an existing instance is kept even if it points at another directory.
        /// </summary>
        public static void EnsureInstance(string profileDirectory)
        {
            if (instance == null)
                instance = new ProgressStore(profileDirectory);
        }

        // ===== key helpers =====

        public static string LevelKey(string uuid, string discriminator)
        {
            // Example: LevelKey("abc", "launch") gives "abc-launch"; a null discriminator gives
            // just "abc", which is also the first key MergeUuidFromPrefs probes.
            return discriminator != null ? uuid + "-" + discriminator : uuid;
        }

        // score_<uuid>-<discriminator> and score_endless_<uuid>-<discriminator>
        public static string LevelKeyFromScoreKey(string scoreKey)
        {
            if (scoreKey == null) return null;
            // The endless prefix begins with the plain score prefix, so it must be tested first;
            // otherwise "score_endless_abc" would come back as "endless_abc".
            if (scoreKey.StartsWith(EndlessScorePrefix))
                return scoreKey.Substring(EndlessScorePrefix.Length);
            if (scoreKey.StartsWith(ScorePrefix))
                return scoreKey.Substring(ScorePrefix.Length);
            // A key with neither prefix comes back unchanged, not null.
            return scoreKey;
        }

        // ===== scores =====

        public int GetScore(string levelKey, bool endless, int defaultValue)
        {
            var entry = LevelEntry(levelKey, create: false);
            // -1 means there is no score in the file: a missing entry is mapped to it here, and
            // DeleteScore writes it, so both cases fall through to PlayerPrefs.
            int fromFile = endless ? (entry != null ? entry.EndlessScore : -1) : (entry != null ? entry.Score : -1);
            if (fromFile != -1)
                return fromFile;

            // fall back to PlayerPrefs and migrate the value lazily
            string prefKey = (endless ? EndlessScorePrefix : ScorePrefix) + levelKey;
            // Neither store has a value, so the caller's default is returned and nothing is
            // written.
            if (!PlayerPrefs.HasKey(prefKey))
                return defaultValue;

            int value = PlayerPrefs.GetInt(prefKey);
            // The PlayerPrefs value is copied into the file and saved, so the next call is
            // answered from the file.
            entry = LevelEntry(levelKey, create: true);
            if (endless)
                entry.EndlessScore = value;
            else
                entry.Score = value;
            Save();
            return value;
        }

        public void SetScore(string levelKey, bool endless, int value)
        {
            var entry = LevelEntry(levelKey, create: true);
            if (endless)
                entry.EndlessScore = value;
            else
                entry.Score = value;
            Save();

            // Mirrored under the same key the getter falls back to, so both stores hold the same
            // value.
            PlayerPrefs.SetInt((endless ? EndlessScorePrefix : ScorePrefix) + levelKey, value);
            PlayerPrefs.Save();
        }

        public void DeleteScore(string levelKey)
        {
            var entry = LevelEntry(levelKey, create: false);
            if (entry != null && entry.Score != -1)
            {
                entry.Score = -1;
                Save();
            }
            // The pref is removed as well; otherwise the next GetScore would see -1 in the file
            // and copy the old score back. Only the normal score is cleared; the endless score and
            // its pref stay as they are.
            PlayerPrefs.DeleteKey(ScorePrefix + levelKey);
            PlayerPrefs.Save();
        }

        // ===== star unlock order =====

        public string GetStarUnlockOrder(string levelKey)
        {
            var entry = LevelEntry(levelKey, create: false);
            // An empty order in the file counts as unset, just like a missing entry.
            if (!string.IsNullOrEmpty(entry?.StarUnlockOrder))
                return entry.StarUnlockOrder;

            string prefKey = StarUnlockOrderPrefix + levelKey;
            if (!PlayerPrefs.HasKey(prefKey))
                return DefaultStarUnlockOrder;

            // HasKey was already checked, so the default here only guards the call.
            string value = PlayerPrefs.GetString(prefKey, DefaultStarUnlockOrder);
            LevelEntry(levelKey, create: true).StarUnlockOrder = value;
            Save();
            return value;
        }

        public void SetStarUnlockOrder(string levelKey, string unlockedStars)
        {
            LevelEntry(levelKey, create: true).StarUnlockOrder = unlockedStars;
            Save();

            PlayerPrefs.SetString(StarUnlockOrderPrefix + levelKey, unlockedStars);
            PlayerPrefs.Save();
        }

        // ===== diamond =====

        public bool GetDiamondUnlocked(string levelKey)
        {
            var entry = LevelEntry(levelKey, create: false);
            // Only true in the file is final; false still falls through to the PlayerPrefs key, so
            // an unlock recorded only there still counts.
            if (entry?.DiamondUnlocked == true)
                return true;

            // fall back to the legacy PlayerPrefs key:
            if (PlayerPrefs.GetInt(DiamondPrefix + levelKey, 0) == 1)
            {
                // Only the value 1 counts as unlocked; it is then copied into the file, so later
                // calls stop reading PlayerPrefs.
                LevelEntry(levelKey, create: true).DiamondUnlocked = true;
                Save();
                return true;
            }
            return false;
        }

        public void SetDiamondUnlocked(string levelKey, bool unlocked)
        {
            LevelEntry(levelKey, create: true).DiamondUnlocked = unlocked;
            Save();

            PlayerPrefs.SetInt(DiamondPrefix + levelKey, unlocked ? 1 : 0);
            PlayerPrefs.Save();
        }

        // ===== last finish (for grade sorting) =====

        public long GetLastFinishedTicks(string levelKey)
        {
            var entry = LevelEntry(levelKey, create: false);
            // Zero or negative ticks count as unset, and 0 is also what callers get when nothing
            // is recorded anywhere.
            if (entry != null && entry.LastFinishedTicks > 0)
                return entry.LastFinishedTicks;

            string prefKey = LastFinishPrefix + levelKey;
            if (!PlayerPrefs.HasKey(prefKey))
                return 0;

            // PlayerPrefs has no long setter, so ticks are kept there as text; a string that does
            // not parse gives 0 and is not copied into the file.
            if (!long.TryParse(PlayerPrefs.GetString(prefKey), out long value))
                return 0;
            LevelEntry(levelKey, create: true).LastFinishedTicks = value;
            Save();
            return value;
        }

        public void SetLastFinishedTicks(string levelKey, long ticks)
        {
            LevelEntry(levelKey, create: true).LastFinishedTicks = ticks;
            Save();

            PlayerPrefs.SetString(LastFinishPrefix + levelKey, ticks.ToString());
            PlayerPrefs.Save();
        }

        // ===== json blobs =====

        public string GetEndlessJson(string levelKey)
        {
            // The lambdas read and write the matching field, so GetJson and SetJson carry the
            // fallback and mirroring logic for both blobs.
            return GetJson(levelKey, EndlessJsonPrefix, e => e.EndlessJson, (e, v) => e.EndlessJson = v);
        }

        public void SetEndlessJson(string levelKey, string json)
        {
            SetJson(levelKey, EndlessJsonPrefix, json, (e, v) => e.EndlessJson = v);
        }

        public string GetWavesJson(string levelKey)
        {
            return GetJson(levelKey, WavesJsonPrefix, e => e.WavesJson, (e, v) => e.WavesJson = v);
        }

        public void SetWavesJson(string levelKey, string json)
        {
            SetJson(levelKey, WavesJsonPrefix, json, (e, v) => e.WavesJson = v);
        }

        /// <summary>
        /// A non-empty file value wins; otherwise a non-empty pref value is copied into the file
        /// and saved. Empty and missing values both count as absent and give null, never an empty
        /// string.
        /// </summary>
        private string GetJson(string levelKey, string prefKeyPrefix,
                               Func<LevelProgress, string> get, Action<LevelProgress, string> set)
        {
            var entry = LevelEntry(levelKey, create: false);
            string value = entry != null ? get(entry) : null;
            if (!string.IsNullOrEmpty(value))
                return value;

            string prefKey = prefKeyPrefix + levelKey;
            if (!PlayerPrefs.HasKey(prefKey))
                return null;

            string fromPrefs = PlayerPrefs.GetString(prefKey);
            if (string.IsNullOrEmpty(fromPrefs))
                return null;

            set(LevelEntry(levelKey, create: true), fromPrefs);
            Save();
            return fromPrefs;
        }

        /// <summary>
        /// Writes json as given; if it is empty, GetJson later treats it as absent and falls back
        /// to PlayerPrefs.
        /// </summary>
        private void SetJson(string levelKey, string prefKeyPrefix, string json, Action<LevelProgress, string> set)
        {
            set(LevelEntry(levelKey, create: true), json);
            Save();

            PlayerPrefs.SetString(prefKeyPrefix + levelKey, json);
            PlayerPrefs.Save();
        }

        // ===== map meta =====

        public string GetLastMapAction(string uuid)
        {
            // Map metadata is keyed by the bare map uuid, not by a level key, so every
            // discriminator variant of a map shares it.
            var entry = MapEntry(uuid, create: false);
            if (!string.IsNullOrEmpty(entry?.LastMapAction))
                return entry.LastMapAction;

            string prefKey = LastMapActionPrefix + uuid;
            if (!PlayerPrefs.HasKey(prefKey))
                return null;

            string value = PlayerPrefs.GetString(prefKey, null);
            // An empty pref value is returned unchanged and is not copied into the file, whereas
            // GetContestJson returns null in this case.
            if (string.IsNullOrEmpty(value))
                return value;

            MapEntry(uuid, create: true).LastMapAction = value;
            Save();
            return value;
        }

        public void SetLastMapAction(string uuid, string lastAction)
        {
            MapEntry(uuid, create: true).LastMapAction = lastAction;
            Save();

            PlayerPrefs.SetString(LastMapActionPrefix + uuid, lastAction);
            PlayerPrefs.Save();
        }

        public string GetContestJson(string uuid)
        {
            var entry = MapEntry(uuid, create: false);
            if (!string.IsNullOrEmpty(entry?.ContestJson))
                return entry.ContestJson;

            string prefKey = ContestPrefix + uuid;
            if (!PlayerPrefs.HasKey(prefKey))
                return null;

            string value = PlayerPrefs.GetString(prefKey);
            if (string.IsNullOrEmpty(value))
                return null;

            MapEntry(uuid, create: true).ContestJson = value;
            Save();
            return value;
        }

        public void SetContestJson(string uuid, string json)
        {
            MapEntry(uuid, create: true).ContestJson = json;
            Save();

            PlayerPrefs.SetString(ContestPrefix + uuid, json);
            PlayerPrefs.Save();
        }

        // ===== finished levels =====

        // the authoritative source is the progress file; the legacy '|'-joined PlayerPrefs string is only used
        // until the file holds a FinishedLevels entry
        public List<string> GetFinishedLevels()
        {
            // A copy is returned, so changes made by callers do not reach the cached model unless
            // they go through SetFinishedLevels.
            var progress = Load();
            // A non-null list in the file, even an empty one, is final, and PlayerPrefs is not
            // consulted.
            if (progress.FinishedLevels != null)
                return new List<string>(progress.FinishedLevels);

            if (!PlayerPrefs.HasKey(FinishedLevelsKey))
                return new List<string>();

            // Split keeps empty entries, so "a|b|" gives a, b and an empty string, and all three
            // are stored. The model gets its own copy, separate from the list that is returned.
            var fromPrefs = PlayerPrefs.GetString(FinishedLevelsKey).Split('|').ToList();
            progress.FinishedLevels = new List<string>(fromPrefs);
            Save();
            return fromPrefs;
        }

        public void SetFinishedLevels(IEnumerable<string> uuids)
        {
            var progress = Load();
            // The sequence is turned into a list once, so the model and the joined PlayerPrefs
            // string come from the same items.
            progress.FinishedLevels = uuids.ToList();
            Save();

            // Uses the '|' format that GetFinishedLevels and ImportFromPlayerPrefs split on.
            PlayerPrefs.SetString(FinishedLevelsKey, string.Join("|", progress.FinishedLevels));
            PlayerPrefs.Save();
        }

        // ===== import =====

        // merges everything currently in PlayerPrefs into the file (conflict rules in ProgressMerge)
        public void ImportFromPlayerPrefs(IEnumerable<string> candidateUuids, string currentDiscriminator)
        {
            // Collects the map ids to probe: the caller's candidates, both finished lists and
            // every map already in the file. It then merges PlayerPrefs data per map, and
            // afterwards per remaining level entry. The file is saved once, and only if something
            // changed.
            var progress = Load();
            bool dirty = false;

            // Null and empty ids are dropped here and in both finished lists below, and the
            // HashSet removes ids repeated across these sources.
            var uuids = new HashSet<string>(candidateUuids.Where(uuid => !string.IsNullOrEmpty(uuid)));
            if (PlayerPrefs.HasKey(FinishedLevelsKey))
            {
                foreach (var uuid in PlayerPrefs.GetString(FinishedLevelsKey).Split('|'))
                {
                    if (!string.IsNullOrEmpty(uuid))
                        uuids.Add(uuid);
                }
            }

            if (progress.FinishedLevels != null)
            {
                foreach (var uuid in progress.FinishedLevels)
                {
                    if (!string.IsNullOrEmpty(uuid))
                        uuids.Add(uuid);
                }
            }

            // Maps in the file are added too, so a map with stored metadata is probed even when no
            // other source lists it.
            foreach (var uuid in progress.Maps.Keys)
                uuids.Add(uuid);

            // merge the legacy flat '|'-list into the model's list
            if (PlayerPrefs.HasKey(FinishedLevelsKey))
            {
                // Union keeps the file's order, appends new ids from PlayerPrefs and drops
                // duplicates; unlike the id set above, it keeps empty strings from the split.
                // Example: file [a, b] and prefs "b|c" give [a, b, c].
                var merged = (progress.FinishedLevels ?? new List<string>())
                             .Union(PlayerPrefs.GetString(FinishedLevelsKey).Split('|')).ToList();
                // SequenceEqual keeps an unchanged list from marking the model dirty, so a repeat
                // import with nothing new does not rewrite the file.
                if (progress.FinishedLevels == null || !merged.SequenceEqual(progress.FinishedLevels))
                {
                    progress.FinishedLevels = merged;
                    dirty = true;
                }
            }

            // Records every level key that MergeUuidFromPrefs looked at, so the pass below skips
            // them and no key is merged twice.
            var probedLevelKeys = new HashSet<string>();

            foreach (var uuid in uuids)
                dirty |= MergeUuidFromPrefs(progress, uuid, currentDiscriminator, probedLevelKeys);

            // only levels that are already entries in the model and were not probed above
            foreach (var levelKey in progress.Levels.Keys.ToList())
            {
                // Add returns false for a key that was already probed, so this one call both
                // filters out that key and records a new one.
                if (!probedLevelKeys.Add(levelKey))
                    continue;
                bool anyFound;
                // This pass reaches file entries whose keys were not generated above, such as a
                // discriminator outside the known list.
                var prefsLevel = ProbeLevelFromPrefs(levelKey, out anyFound);
                if (anyFound)
                    dirty |= ProgressMerge.MergeLevel(progress.Levels[levelKey], prefsLevel);
            }

            // A single Save covers the whole import instead of one Save per merged value.
            if (dirty)
                Save();
        }

        /// <summary>
        /// Probes every level-key variant of one map id, adds or merges each level that has
        /// PlayerPrefs data, and tracks the newest finish ticks from each store. It then merges the
        /// map's metadata using those ticks and returns whether the model changed.
        /// </summary>
        private bool MergeUuidFromPrefs(PlayerProgress progress, string uuid, string currentDiscriminator,
                                        HashSet<string> probedLevelKeys)
        {
            bool dirty = false;

            // Read once up front, because it is used both to find the contest discriminator and
            // for the map metadata merge at the end.
            string contestJson = PlayerPrefs.HasKey(ContestPrefix + uuid) ? PlayerPrefs.GetString(ContestPrefix + uuid) : null;
            string fileContestJson = progress.Maps.TryGetValue(uuid, out var fileMeta) ? fileMeta.ContestJson : null;

            // Example: uuid "abc" with current discriminator "x" probes abc, abc-jozic and the
            // other known suffixes, then abc-x; the set absorbs a current or contest discriminator
            // that is already in the list.
            var levelKeys = new HashSet<string> { uuid };
            foreach (var discriminator in KnownDiscriminators)
                levelKeys.Add(LevelKey(uuid, discriminator));

            if (currentDiscriminator != null)
                levelKeys.Add(LevelKey(uuid, currentDiscriminator));

            // the contest discriminator from PlayerPrefs takes precedence over the one in the file
            string contestDiscriminator = ProgressMerge.ParseContestDiscriminator(contestJson)
                                          ?? ProgressMerge.ParseContestDiscriminator(fileContestJson);
            if (contestDiscriminator != null)
                levelKeys.Add(LevelKey(uuid, contestDiscriminator));


            // Newest finish ticks over all variants, kept separately for PlayerPrefs and for the
            // file; both go to MergeMap, and 0 matches what the getters use for never finished.
            long prefsFinish = 0;
            long fileFinish = 0;
            foreach (var levelKey in levelKeys)
            {
                // The key is marked as probed before the lookup, so even keys with no PlayerPrefs
                // data are skipped in the later pass.
                probedLevelKeys.Add(levelKey);

                bool anyFound;
                var prefsLevel = ProbeLevelFromPrefs(levelKey, out anyFound);
                prefsFinish = Math.Max(prefsFinish, prefsLevel.LastFinishedTicks);

                // File ticks are collected even when PlayerPrefs has nothing for this key, so
                // fileFinish covers every existing variant.
                bool existed = progress.Levels.TryGetValue(levelKey, out var fileLevel);
                if (existed)
                    fileFinish = Math.Max(fileFinish, fileLevel.LastFinishedTicks);
                if (!anyFound)
                    continue;

                // A level found only in PlayerPrefs is stored as the probe object itself; an
                // existing level is merged in place by ProgressMerge, which reports whether it
                // changed anything.
                if (!existed)
                {
                    // only copy entries that exist in PlayerPrefs
                    progress.Levels[levelKey] = prefsLevel;
                    dirty = true;
                }
                else
                {
                    dirty |= ProgressMerge.MergeLevel(fileLevel, prefsLevel);
                }
            }

            var prefsMeta = new MapMeta
            {
                LastMapAction = PlayerPrefs.HasKey(LastMapActionPrefix + uuid) ? PlayerPrefs.GetString(LastMapActionPrefix + uuid) : null,
                ContestJson = contestJson,
            };
            // With no map metadata in PlayerPrefs there is nothing to merge, and the file's map
            // entry is left as it is.
            if (string.IsNullOrEmpty(prefsMeta.LastMapAction) && string.IsNullOrEmpty(prefsMeta.ContestJson))
                return dirty;

            if (!progress.Maps.TryGetValue(uuid, out fileMeta))
            {
                // With no entry in the file, the PlayerPrefs metadata is stored directly.
                progress.Maps[uuid] = prefsMeta;
                dirty = true;
            }
            else
            {
                dirty |= ProgressMerge.MergeMap(fileMeta, prefsMeta, fileFinish, prefsFinish);
            }
            return dirty;
        }

        /// <summary>
        /// Builds a level record from every PlayerPrefs key for one level key; fields with no pref
        /// keep the new object's defaults. anyFound is set only by a value that is really present:
        /// an unparsable finish string, a diamond flag other than 1 or an empty json string does
        /// not count, but an empty star order does.
        /// </summary>
        private static LevelProgress ProbeLevelFromPrefs(string levelKey, out bool anyFound)
        {
            var progress = new LevelProgress();
            anyFound = false;

            if (PlayerPrefs.HasKey(ScorePrefix + levelKey))
            {
                progress.Score = PlayerPrefs.GetInt(ScorePrefix + levelKey);
                anyFound = true;
            }
            if (PlayerPrefs.HasKey(EndlessScorePrefix + levelKey))
            {
                progress.EndlessScore = PlayerPrefs.GetInt(EndlessScorePrefix + levelKey);
                anyFound = true;
            }
            if (PlayerPrefs.HasKey(LastFinishPrefix + levelKey))
            {
                if (long.TryParse(PlayerPrefs.GetString(LastFinishPrefix + levelKey), out long ticks))
                {
                    progress.LastFinishedTicks = ticks;
                    anyFound = true;
                }
            }
            if (PlayerPrefs.HasKey(StarUnlockOrderPrefix + levelKey))
            {
                progress.StarUnlockOrder = PlayerPrefs.GetString(StarUnlockOrderPrefix + levelKey);
                anyFound = true;
            }
            if (PlayerPrefs.GetInt(DiamondPrefix + levelKey, 0) == 1)
            {
                progress.DiamondUnlocked = true;
                anyFound = true;
            }

            string endlessJson = PlayerPrefs.HasKey(EndlessJsonPrefix + levelKey) ? PlayerPrefs.GetString(EndlessJsonPrefix + levelKey) : null;
            if (!string.IsNullOrEmpty(endlessJson))
            {
                progress.EndlessJson = endlessJson;
                anyFound = true;
            }

            string wavesJson = PlayerPrefs.HasKey(WavesJsonPrefix + levelKey) ? PlayerPrefs.GetString(WavesJsonPrefix + levelKey) : null;
            if (!string.IsNullOrEmpty(wavesJson))
            {
                progress.WavesJson = wavesJson;
                anyFound = true;
            }

            return progress;
        }

        // ===== file io =====

        private LevelProgress LevelEntry(string levelKey, bool create)
        {
            // With create false the model is never changed. With create true a blank entry is
            // added to the cached model but not written, so the caller must Save after filling it.
            var progress = Load();
            if (progress.Levels.TryGetValue(levelKey, out var entry))
                return entry;
            if (!create)
                return null;
            entry = new LevelProgress();
            progress.Levels[levelKey] = entry;
            return entry;
        }

        private MapMeta MapEntry(string uuid, bool create)
        {
            // Same find-or-create rule as LevelEntry, but for per-map metadata keyed by uuid.
            var progress = Load();
            if (progress.Maps.TryGetValue(uuid, out var entry))
                return entry;
            if (!create)
                return null;
            entry = new MapMeta();
            progress.Maps[uuid] = entry;
            return entry;
        }

        /// <summary>
        /// The file is read at most once per store; afterwards the cached model is returned, so
        /// later changes to the file on disk are not picked up.
        /// </summary>
        private PlayerProgress Load()
        {
            if (model != null)
                return model;

            if (File.Exists(FilePath))
            {
                try
                {
                    var bytes = File.ReadAllBytes(FilePath);
                    // Uses the serializer options from StorageController, so those options decide
                    // the file format.
                    model = MessagePackSerializer.Deserialize<PlayerProgress>(bytes, Game.Level.StorageController.MessagePackOptions, default(CancellationToken));
                }
                catch (Exception e)
                {
                    // a corrupt file must never take the game down; start fresh and keep the broken file aside
                    Debug.LogError($"Progress file {FilePath} could not be read ({e.Message}), starting fresh from PlayerPrefs");
                    try
                    {
                        // An older .corrupt copy is deleted first, because File.Move fails when
                        // the target exists; only the latest broken file is kept.
                        var corruptPath = FilePath + ".corrupt";
                        if (File.Exists(corruptPath))
                            File.Delete(corruptPath);
                        File.Move(FilePath, corruptPath);
                    }
                    catch (Exception moveEx)
                    {
                        Debug.LogError($"Could not quarantine corrupt progress file: {moveEx.Message}");
                    }
                    // Whether or not the move worked, the model starts empty, and the getters fill
                    // it again from PlayerPrefs.
                    model = null;
                }
            }

            if (model == null)
                model = new PlayerProgress();
            // Deserialized data may lack either dictionary; filling both here lets every caller
            // use them without null checks. FinishedLevels is left null, because GetFinishedLevels
            // reads null as not yet copied from PlayerPrefs.
            if (model.Levels == null)
                model.Levels = new Dictionary<string, LevelProgress>();
            if (model.Maps == null)
                model.Maps = new Dictionary<string, MapMeta>();
            return model;
        }

        private void Save()
        {
            // There is nothing to write before the first Load; every call in this class reaches
            // Save only after Load has set the model.
            if (model == null)
                return;
            try
            {
                // Creates the profile directory on the first save.
                Directory.CreateDirectory(directory);
                var bytes = MessagePackSerializer.Serialize(model, Game.Level.StorageController.MessagePackOptions, default(CancellationToken));
                // write to a temp file first so a crash mid-write can't leave a truncated file behind
                var tempPath = FilePath + ".tmp";
                File.WriteAllBytes(tempPath, bytes);
                // File.Move does not overwrite an existing file, so the old one is removed first.
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
                File.Move(tempPath, FilePath);
            }
            catch (Exception e)
            {
                // Errors are logged, not thrown, so callers carry on with the in-memory model,
                // which the next successful Save writes out in full.
                Debug.LogError($"Could not save progress file {FilePath}: {e.Message}");
            }
        }
    }
}

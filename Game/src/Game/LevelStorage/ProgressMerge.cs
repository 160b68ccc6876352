using System;
using Game.Score;
using static Game.Score.IWavesScore;
using static Game.Score.IncreasingScore;
using static Game.Score.WavesScore;
using UnityEngine;

namespace Game.LevelStorage
{
    /// <summary>
    /// Pure merge rule for two <see cref="PlayerProgress"/> snapshots. No I/O, no singletons: deterministic.
    /// </summary>
    /// <remarks>
    /// <para>The mode payloads (<see cref="LevelProgress.EndlessJson"/> / <see cref="LevelProgress.WavesJson"/>)
    /// are selected between the two raw snapshots by score — never parsed and re-serialized. Scalars
    /// (Score / EndlessScore / LastFinishedTicks) compare numerically.</para>
    /// </remarks>
    public static class ProgressMerge
    {
        /// <summary>
        /// Merge a <see cref="LevelProgress"/> from the incoming snapshot into the target.
        /// </summary>
        public static bool MergeLevel(LevelProgress target, LevelProgress incoming)
        {
            bool changed = false;

            // Numeric scalars only ever increase in a merge; lower incoming values are ignored.
            if (incoming.Score > target.Score)
            {
                target.Score = incoming.Score;
                changed = true;
            }
            if (incoming.EndlessScore > target.EndlessScore)
            {
                target.EndlessScore = incoming.EndlessScore;
                changed = true;
            }
            if (incoming.LastFinishedTicks > target.LastFinishedTicks)
            {
                target.LastFinishedTicks = incoming.LastFinishedTicks;
                changed = true;
            }
            // A diamond unlock is never revoked by a merge.
            if (incoming.DiamondUnlocked && !target.DiamondUnlocked)
            {
                target.DiamondUnlocked = true;
                changed = true;
            }

            string pickedOrder = PickStarUnlockOrder(target.StarUnlockOrder, incoming.StarUnlockOrder);
            // Reference or string equality means an identical incoming string does not count as a
            // change.
            if (pickedOrder != target.StarUnlockOrder)
            {
                target.StarUnlockOrder = pickedOrder;
                changed = true;
            }

            string pickedEndless = PickEndlessJson(target.EndlessJson, incoming.EndlessJson);
            if (pickedEndless != target.EndlessJson)
            {
                target.EndlessJson = pickedEndless;
                changed = true;
            }
            string pickedWaves = PickWavesJson(target.WavesJson, incoming.WavesJson);
            if (pickedWaves != target.WavesJson)
            {
                target.WavesJson = pickedWaves;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Merge map-meta. Contest entries win when the incoming peer has a newer dateTime; last-action wins
        /// when the incoming peer completed a later contest (or the target has none).
        /// </summary>
        public static bool MergeMap(MapMeta target, MapMeta incoming, long targetNewestFinishTicks, long incomingNewestFinishTicks)
        {
            bool changed = false;

            string pickedContest = PickContestJson(target.ContestJson, incoming.ContestJson);
            if (pickedContest != target.ContestJson)
            {
                target.ContestJson = pickedContest;
                changed = true;
            }

            // An empty incoming action never clears the target's action.
            if (!string.IsNullOrEmpty(incoming.LastMapAction) && incoming.LastMapAction != target.LastMapAction)
            {
                // The newest-finish ticks come from the caller, not from this map. The incoming
                // action wins on a strictly later finish, so ties keep the target's action.
                if (string.IsNullOrEmpty(target.LastMapAction) || incomingNewestFinishTicks > targetNewestFinishTicks)
                {
                    target.LastMapAction = incoming.LastMapAction;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>Pick rule for the per-star unlock-order code: the incoming code wins only if it has more
        /// unlocked stars (characters other than 'x'); otherwise the current code is kept.</summary>
        public static string PickStarUnlockOrder(string file, string incoming)
        {
            int UnlockedStarCount(string order)
            {
                int n = 0;
                foreach (char c in order)
                {
                    if (c != 'x') n++;
                }
                return n;
            }
            // An empty string on either side never wins over a non-empty one.
            if (string.IsNullOrEmpty(incoming)) return file;
            if (string.IsNullOrEmpty(file)) return incoming;
            // On equal counts the file code is kept. Example: "ab" beats "axx" because 2 unlocked
            // stars is more than 1.
            return UnlockedStarCount(incoming) > UnlockedStarCount(file) ? incoming : file;
        }

        /// <summary>
        /// Pick the higher-scoring endless snapshot; the strings are passed through unchanged.
        /// </summary>
        public static string PickEndlessJson(string file, string incoming)
        {
            if (string.IsNullOrEmpty(incoming)) return file;
            if (string.IsNullOrEmpty(file)) return incoming;
            int? fileScore = ParseEndlessScore(file);
            int? incomingScore = ParseEndlessScore(incoming);
            // An unparsable incoming snapshot never replaces the file; an unparsable file snapshot
            // loses to any parsable incoming one.
            if (incomingScore == null) return file;
            if (fileScore == null) return incoming;
            // Equal scores keep the file snapshot.
            return incomingScore > fileScore ? incoming : file;
        }

        /// <summary>Pick the better Waves snapshot: more waves first, then higher score. Same passthrough rule as
        /// <see cref="PickEndlessJson"/>.</summary>
        public static string PickWavesJson(string file, string incoming)
        {
            if (string.IsNullOrEmpty(incoming)) return file;
            if (string.IsNullOrEmpty(file)) return incoming;
            var fileScore = ParseWavesScore(file);
            var incomingScore = ParseWavesScore(incoming);
            if (incomingScore == null) return file;
            if (fileScore == null) return incoming;
            int fileRounds = fileScore.WavesDuration.Count;
            int incomingRounds = incomingScore.WavesDuration.Count;
            // The wave count decides first; score is used only when the wave counts are equal.
            if (incomingRounds != fileRounds) return incomingRounds > fileRounds ? incoming : file;
            return incomingScore.score > fileScore.score ? incoming : file;
        }

        /// <summary>
        /// Pick the contest payload with the larger dateTime.
        /// </summary>
        public static string PickContestJson(string file, string incoming)
        {
            if (string.IsNullOrEmpty(incoming)) return file;
            if (string.IsNullOrEmpty(file)) return incoming;
            long incomingTicks = ParseContestTicks(incoming);
            long fileTicks = ParseContestTicks(file);
            // An unreadable payload reads as -1, so it loses to any readable one; equal ticks keep
            // the file payload.
            return incomingTicks > fileTicks ? incoming : file;
        }

        /// <summary>Read a contest entry's discriminator from a <c>ContestJson</c> snapshot. Returns null when
        /// the JSON is empty, unreadable or has no discriminator.</summary>
        public static string ParseContestDiscriminator(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                var c = JsonUtility.FromJson<SavedContestParticipation>(json);
                return c?.discriminator;
            }
            catch (Exception) { return null; }
        }

        // Endless / Waves payload classification — pure helpers.
        private static int? ParseEndlessScore(string json)
        {
            try { return JsonUtility.FromJson<SavedEndlessScore>(json)?.Score; }
            catch (Exception) { return null; }
        }

        private static SavedWavesScore ParseWavesScore(string json)
        {
            try { return JsonUtility.FromJson<SavedWavesScore>(json); }
            catch (Exception) { return null; }
        }

        private static long ParseContestTicks(string json)
        {
            try
            {
                var c = JsonUtility.FromJson<SavedContestParticipation>(json);
                // -1 marks a snapshot with no readable date so it sorts below any real date.
                return c?.dateTime ?? -1L;
            }
            catch (Exception) { return -1L; }
        }
    }
}

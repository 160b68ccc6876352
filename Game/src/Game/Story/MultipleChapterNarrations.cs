/*
 * Keeps a set of narration keys with played flags and picks a random unplayed key on each call.
 * Once every key has been played, all flags are reset to unplayed before picking. The save state
 * copies the flags, and Load only updates keys already added with WithNarration, so those calls
 * must come before Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Story
{
    public class MultipleChapterNarrations
    {
        private readonly Dictionary<string, bool> narrations = new Dictionary<string, bool>();

        public int NarrationsCount => narrations.Count;

        public MultipleChapterNarrations WithNarration(string narrationKey, bool narrationPlayedState = false)
        {
            // Dictionary.Add throws on a duplicate key.
            narrations.Add(narrationKey, narrationPlayedState);
            return this;
        }

        public string GetNextRandomNarration()
        {
            // All is true on an empty dictionary, so with no narrations the list below is empty
            // and indexing it throws.
            if (narrations.All(narration => narration.Value))
            {
                narrations.Keys.ToList().ForEach(key => narrations[key] = false);
            }
            
            var notPlayedNarrations = narrations.Where(narration => !narration.Value).Select(pair => pair.Key).ToList();
            // The integer Range excludes its maximum, so with 3 unplayed keys the index is 0, 1 or
            // 2.
            var selectedNarration = notPlayedNarrations[UnityEngine.Random.Range(0, notPlayedNarrations.Count)];

            MarkNarrationAsPlayed(selectedNarration);
            return selectedNarration;
        }

        public void MarkNarrationAsPlayed(string narrationKey)
        {
            // The indexer also adds a key that was never registered, marking it as played.
            narrations[narrationKey] = true;
        }

        public SavedMultipleChapterNarrationsState GetSavedState()
        {
            return new SavedMultipleChapterNarrationsState(this);
        }

        [Serializable]
        public class SavedMultipleChapterNarrationsState
        {
            private Dictionary<string, bool> narrations = new Dictionary<string, bool>();

            private SavedMultipleChapterNarrationsState()
            {
            }

            public SavedMultipleChapterNarrationsState(MultipleChapterNarrations item)
            {
                item.narrations.ForEach(narration => { narrations.Add(narration.Key, narration.Value); });
            }

            public void Load(MultipleChapterNarrations item)
            {
                // Saved keys that are no longer registered are skipped, and registered keys
                // missing from the save keep their current flag.
                narrations?.ForEach(narration =>
                {
                    if (item.narrations.ContainsKey(narration.Key))
                    {
                        item.narrations[narration.Key] = narration.Value;
                    }
                });
            }
        }
    }
}

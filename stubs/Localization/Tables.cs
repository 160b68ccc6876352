// Stand-in for Unity Localization (UnityEngine.Localization.Tables): table and entry references, string tables kept in memory. See README.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference : IEquatable<TableReference>
    {
        [SerializeField]
        string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName;

        /// <summary>
        /// Any string becomes a collection name here. In Unity, a TableReference can also refer to
        /// its table by GUID.
        /// </summary>
        public static implicit operator TableReference(string tableCollectionName)
        {
            return new TableReference { m_TableCollectionName = tableCollectionName };
        }

        public static implicit operator string(TableReference reference)
        {
            return reference.m_TableCollectionName;
        }

        public bool Equals(TableReference other)
        {
            return m_TableCollectionName == other.m_TableCollectionName;
        }

        public override bool Equals(object obj)
        {
            return obj is TableReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The hash comes only from the collection name, so references compare and hash the
            // same whenever their names match.
            return m_TableCollectionName?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return "TableReference(" + m_TableCollectionName + ")";
        }
    }

    [Serializable]
    public struct TableEntryReference : IEquatable<TableEntryReference>
    {
        [SerializeField]
        string m_Key;

        public string Key => m_Key;

        /// <summary>
        /// Only string keys exist in this stub. In Unity, a TableEntryReference can also hold a
        /// numeric key id.
        /// </summary>
        public static implicit operator TableEntryReference(string key)
        {
            return new TableEntryReference { m_Key = key };
        }

        public static implicit operator string(TableEntryReference reference)
        {
            return reference.m_Key;
        }

        public bool Equals(TableEntryReference other)
        {
            return m_Key == other.m_Key;
        }

        public override bool Equals(object obj)
        {
            return obj is TableEntryReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Key?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return "TableEntryReference(" + m_Key + ")";
        }
    }

    public abstract class LocalizationTable : ScriptableObject
    {
        public LocaleIdentifier LocaleIdentifier { get; set; }

        public string TableCollectionName { get; set; }
    }

    public class TableEntry
    {
        public LocalizationTable Table { get; internal set; }

        public string Value { get; set; }
    }

    public abstract class DetailedLocalizationTable<TEntry> : LocalizationTable where TEntry : TableEntry, new()
    {
        readonly Dictionary<string, TEntry> entries = new Dictionary<string, TEntry>();

        /// <summary>
        /// Nothing in this stub ever adds to the dictionary, so GetEntry always returns null.
        /// Unity's table returns the entries it holds, which come from its serialized data or from
        /// AddEntry.
        /// </summary>
        public TEntry GetEntry(string key)
        {
            return key != null && entries.TryGetValue(key, out var entry) ? entry : null;
        }
    }

    public class StringTableEntry : TableEntry
    {
        // Arguments fill "{0}"-style placeholders; text that is not a valid format string is shown as it is.
        public string GetLocalizedString(params object[] args)
        {
            return Format(Value, args, (Table as StringTable)?.LocaleIdentifier.CultureInfo);
        }

        internal static string Format(string text, IList<object> args, CultureInfo culture)
        {
            if (text == null || args == null || args.Count == 0)
            {
                return text;
            }
            try
            {
                var array = new object[args.Count];
                args.CopyTo(array, 0);
                return string.Format(culture ?? CultureInfo.InvariantCulture, text, array);
            }
            catch (FormatException)
            {
                return text;
            }
        }
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
    }
}

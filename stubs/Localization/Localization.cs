// Stand-in for Unity Localization (UnityEngine.Localization, .Settings, .Metadata, .Components): locales, localized strings and tables resolved from string tables kept in memory; a missing entry shows its key. See README.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField]
        string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code;
        }

        public string Code => m_Code;

        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(m_Code))
                {
                    return null;
                }
                try
                {
                    return CultureInfo.GetCultureInfo(m_Code);
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }
        }

        public bool Equals(LocaleIdentifier other)
        {
            return string.Equals(m_Code, other.m_Code, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is LocaleIdentifier other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Code?.ToLowerInvariant().GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return m_Code;
        }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }

        public string LocaleName
        {
            get => name;
            set => name = value;
        }

        public MetadataCollection Metadata { get; } = new MetadataCollection();

        public static Locale CreateLocale(string code)
        {
            return CreateLocale(new LocaleIdentifier(code));
        }

        public static Locale CreateLocale(LocaleIdentifier identifier)
        {
            var locale = new Locale { Identifier = identifier };
            locale.LocaleName = identifier.CultureInfo?.EnglishName ?? identifier.Code;
            return locale;
        }

        public override string ToString()
        {
            return LocaleName + " (" + Identifier.Code + ")";
        }
    }

    public abstract class LocalizedReference
    {
        [SerializeField]
        TableReference m_TableReference;

        [SerializeField]
        TableEntryReference m_TableEntryReference;

        public TableReference TableReference
        {
            get => m_TableReference;
            set
            {
                m_TableReference = value;
                ForceUpdate();
            }
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set
            {
                m_TableEntryReference = value;
                ForceUpdate();
            }
        }

        public bool IsEmpty => string.IsNullOrEmpty(m_TableReference.TableCollectionName) && string.IsNullOrEmpty(m_TableEntryReference.Key);

        protected virtual void ForceUpdate()
        {
        }

        public override string ToString()
        {
            return m_TableReference.TableCollectionName + "/" + m_TableEntryReference.Key;
        }
    }

    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        public delegate void ChangeHandler(string value);

        readonly Dictionary<string, object> localVariables = new Dictionary<string, object>();
        ChangeHandler changeHandlers;

        public LocalizedString()
        {
        }

        public IList<object> Arguments { get; set; }

        public ICollection<string> Keys => localVariables.Keys;

        // A new handler is called at once with the current text; all handlers are called again when the locale changes.
        public event ChangeHandler StringChanged
        {
            add
            {
                if (changeHandlers == null)
                {
                    LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                }
                changeHandlers += value;
                value(GetLocalizedString());
            }
            remove
            {
                changeHandlers -= value;
                if (changeHandlers == null)
                {
                    LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
                }
            }
        }

        void OnLocaleChanged(Locale locale)
        {
            RefreshString();
        }

        protected override void ForceUpdate()
        {
            if (changeHandlers != null)
            {
                RefreshString();
            }
        }

        public bool RefreshString()
        {
            if (changeHandlers == null)
            {
                return false;
            }
            changeHandlers(GetLocalizedString());
            return true;
        }

        public string GetLocalizedString()
        {
            return LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, Arguments);
        }

        public string GetLocalizedString(params object[] arguments)
        {
            return LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, arguments == null || arguments.Length == 0 ? Arguments : arguments);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync()
        {
            // In this stub the handle has already succeeded with the text when returned; in Unity
            // Localization it can still be loading.
            return AsyncOperationHandle<string>.Succeeded(GetLocalizedString());
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(params object[] arguments)
        {
            return AsyncOperationHandle<string>.Succeeded(GetLocalizedString(arguments));
        }
    }

    [Serializable]
    public class LocalizedStringTable : LocalizedReference
    {
        public delegate void ChangeHandler(StringTable value);

        ChangeHandler changeHandlers;

        public LocalizedStringTable()
        {
        }

        public LocalizedStringTable(TableReference tableReference)
        {
            TableReference = tableReference;
        }

        // A new handler is called at once with the current table; all handlers are called again when the locale changes.
        public event ChangeHandler TableChanged
        {
            add
            {
                if (changeHandlers == null)
                {
                    LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                }
                changeHandlers += value;
                value(GetTable());
            }
            remove
            {
                changeHandlers -= value;
                if (changeHandlers == null)
                {
                    LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
                }
            }
        }

        void OnLocaleChanged(Locale locale)
        {
            changeHandlers?.Invoke(GetTable());
        }

        public StringTable GetTable()
        {
            return LocalizationSettings.StringDatabase.GetTable(TableReference);
        }
    }

    /// <summary>
    /// Empty in this stub, so no sprite can be loaded. In Unity Localization, LocalizedSprite loads
    /// the sprite for the selected locale and raises AssetChanged when that locale changes.
    /// </summary>
    [Serializable]
    public class LocalizedSprite : LocalizedReference
    {
    }
}

namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata
    {
    }

    public class MetadataCollection
    {
        readonly List<IMetadata> items = new List<IMetadata>();

        public void AddMetadata(IMetadata metadata)
        {
            items.Add(metadata);
        }

        public TObject GetMetadata<TObject>() where TObject : IMetadata
        {
            foreach (var item in items)
            {
                if (item is TObject found)
                {
                    return found;
                }
            }
            return default;
        }
    }

    [Serializable]
    public class FallbackLocale : IMetadata
    {
        public FallbackLocale()
        {
        }

        public Locale Locale { get; set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        readonly List<Locale> locales = new List<Locale>();

        public List<Locale> Locales => locales;

        public void AddLocale(Locale locale)
        {
            if (!locales.Contains(locale))
            {
                locales.Add(locale);
            }
        }
    }

    // Chooses the locale the game starts in; the settings ask each selector in turn until one answers.
    public interface IStartupLocaleSelector
    {
        Locale GetStartupLocale(LocalesProvider availableLocales);
    }

    // The locale whose code is stored under a player preference key (the project sets the key), if it is available.
    public class PlayerPrefLocaleSelector : IStartupLocaleSelector
    {
        public string PlayerPreferenceKey { get; set; } = "selected-locale";

        public Locale GetStartupLocale(LocalesProvider availableLocales)
        {
            var code = PlayerPrefs.GetString(PlayerPreferenceKey, null);
            return string.IsNullOrEmpty(code) ? null : availableLocales.Locales.Find(locale => locale.Identifier.Equals(new LocaleIdentifier(code)));
        }
    }

    public class LocalizedStringDatabase
    {
        readonly Dictionary<(string table, string locale), StringTable> tables = new Dictionary<(string, string), StringTable>();

        public TableReference DefaultTable { get; set; }

        // Puts a table in memory under its collection name and locale.
        public void AddTable(StringTable table)
        {
            tables[(table.TableCollectionName, table.LocaleIdentifier.Code?.ToLowerInvariant())] = table;
        }

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            var name = string.IsNullOrEmpty(tableReference.TableCollectionName) ? DefaultTable.TableCollectionName : tableReference.TableCollectionName;
            if (name == null || locale == null)
            {
                return null;
            }
            // A table nobody filled is an empty one, so each entry shows its key.
            if (!tables.TryGetValue((name, locale.Identifier.Code?.ToLowerInvariant()), out var table))
            {
                table = new StringTable { TableCollectionName = name, LocaleIdentifier = locale.Identifier };
                AddTable(table);
            }
            return table;
        }

        // The locale's entry, else the entry of its fallback locales, else the entry key; arguments are formatted in.
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, Locale locale = null)
        {
            var current = locale ?? LocalizationSettings.SelectedLocale;
            var visited = new HashSet<Locale>();
            while (current != null && visited.Add(current))
            {
                var entry = GetTable(tableReference, current)?.GetEntry(tableEntryReference.Key);
                if (entry?.Value != null)
                {
                    return StringTableEntry.Format(entry.Value, arguments, current.Identifier.CultureInfo);
                }
                current = current.Metadata.GetMetadata<FallbackLocale>()?.Locale;
            }
            return tableEntryReference.Key;
        }

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null)
        {
            return GetLocalizedString(tableReference, tableEntryReference, null, locale);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, Locale locale = null)
        {
            return AsyncOperationHandle<string>.Succeeded(GetLocalizedString(tableReference, tableEntryReference, arguments, locale));
        }
    }

    public class LocalizationSettings : ScriptableObject
    {
        static Locale selected;
        static readonly LocalesProvider availableLocales = new LocalesProvider();
        static readonly LocalizedStringDatabase stringDatabase = new LocalizedStringDatabase();
        static readonly List<IStartupLocaleSelector> startupLocaleSelectors = new List<IStartupLocaleSelector>();
        static LocalizationSettings instance;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizationSettings Instance => instance ??= new LocalizationSettings();

        public static LocalesProvider AvailableLocales => availableLocales;

        public static LocalizedStringDatabase StringDatabase => stringDatabase;

        public static List<IStartupLocaleSelector> StartupLocaleSelectors => startupLocaleSelectors;

        // Everything is in memory, so initialization is already done.
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => AsyncOperationHandle<LocalizationSettings>.Succeeded(Instance);

        // Until one is chosen, the start-up selectors' choice is the selected one, else the first available locale.
        public static Locale SelectedLocale
        {
            get
            {
                if (selected == null && availableLocales.Locales.Count > 0)
                {
                    foreach (var selector in startupLocaleSelectors)
                    {
                        selected ??= selector.GetStartupLocale(availableLocales);
                    }
                    selected ??= availableLocales.Locales[0];
                }
                return selected;
            }
            set
            {
                if (selected == value)
                {
                    return;
                }
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.Localization.Events
{
    [Serializable]
    public class UnityEventString : UnityEvent<string>
    {
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField]
        LocalizedString m_StringReference = new LocalizedString();

        [SerializeField]
        Events.UnityEventString m_UpdateString = new Events.UnityEventString();

        bool subscribed;

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                Unsubscribe();
                m_StringReference = value;
                if (isActiveAndEnabled)
                {
                    Subscribe();
                }
            }
        }

        public void SetTable(string tableReference)
        {
            m_StringReference.TableReference = tableReference;
        }

        public void SetEntry(string entryName)
        {
            m_StringReference.TableEntryReference = entryName;
        }

        public void RefreshString()
        {
            if (m_StringReference != null && !m_StringReference.RefreshString())
            {
                UpdateString(m_StringReference.GetLocalizedString());
            }
        }

        protected virtual void OnEnable()
        {
            Subscribe();
        }

        protected virtual void OnDisable()
        {
            Unsubscribe();
        }

        void Subscribe()
        {
            if (!subscribed && m_StringReference != null)
            {
                subscribed = true;
                m_StringReference.StringChanged += UpdateString;
            }
        }

        void Unsubscribe()
        {
            if (subscribed && m_StringReference != null)
            {
                m_StringReference.StringChanged -= UpdateString;
            }
            subscribed = false;
        }

        protected virtual void UpdateString(string value)
        {
            m_UpdateString.Invoke(value);
        }
    }
}

/*
 * Gives the game its localized text: serialized cached strings are exposed through properties, and
 * enum, speed and time values are mapped to text. Mappings with no matching case fall back to the
 * enum name. Duration and time methods return nothing and pass their text to a callback through
 * FillLocalizedStringOnce with numeric arguments. Awake subscribes to the level-start and
 * locale-change events, and both lead to LocalizeStationNames. That method renames the stations
 * found in the name table, records the frame, updates the repository's StationNamesLocalized flag
 * and then raises the stations-localization event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Board.Build;
using Game.Context;
using Game.Contract;
using Game.Controller;
using Game.Level;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Utils;

namespace Game
{
    /// <summary>
    /// Holds the localized interface strings and translates enums, durations and station names. It
    /// also re-applies station names when a level starts or the language changes.
    /// </summary>
    public class LocalizationController : AbstractController, ILocalizationController
    {
        /// <summary>
        /// Table references assigned in the inspector. The four read-only properties below return
        /// these same fields, so reassigning a field changes what they return.
        /// </summary>
        public TableReference TutorialTable;
        public TableReference UiTable;
        public TableReference ResearchTable;
        public TableReference AchievementsTable;

        public TableReference TutorialTableReference => TutorialTable;
        public TableReference UiTableReference => UiTable;
        public TableReference ResearchTableReference => ResearchTable;
        public TableReference AchievementsTableReference => AchievementsTable;
        /// <summary>
        /// Indexed by difficulty number in GetMapDifficultyLocalizedString and warmed entry by
        /// entry in OnEnable. It starts empty, so with no entries every index takes the placeholder
        /// branch.
        /// </summary>
        public List<CachedLocalizedString> Difficulties = new();

        /// <summary>
        /// Public, so the field loop in OnEnable warms it, unlike the private serialized strings
        /// further down. LsAnyPlatform returns this same object.
        /// </summary>
        [SerializeField] public CachedLocalizedString lsAnyPlatform;
        public CachedLocalizedString LsContractStateNew;
        public CachedLocalizedString LsContractStateTrial;
        public CachedLocalizedString LsContractStateActive;
        public CachedLocalizedString LsContractStateAccepted;
        public CachedLocalizedString LsContractStateFulfilled;
        public CachedLocalizedString LsContractStatePurged;
        public CachedLocalizedString LsContractStateRejected;
        /// <summary>
        /// Full train type names used by LocalizeTrainType. The Prefix fields below pair with them
        /// one to one for LocalizeTrainTypePrefix.
        /// </summary>
        public CachedLocalizedString LsTrainTypeFr;
        public CachedLocalizedString LsTrainTypeCom;
        public CachedLocalizedString LsTrainTypeUrban;
        public CachedLocalizedString LsTrainTypeReg;
        public CachedLocalizedString LsTrainTypeIc;
        public CachedLocalizedString LsTrainTypeFrPrefix;
        public CachedLocalizedString LsTrainTypeComPrefix;
        public CachedLocalizedString LsTrainTypeUrbanPrefix;
        public CachedLocalizedString LsTrainTypeRegPrefix;
        public CachedLocalizedString LsTrainTypeIcPrefix;
        /// <summary>
        /// Node state texts for LocalizeNodeState, one per handled state.
        /// </summary>
        public CachedLocalizedString LsStateFree;
        public CachedLocalizedString LsStateAllocated;
        /// <summary>
        /// Reached through LsStateOccupied and LocalizeNodeState, and through
        /// UnsuitableAllocationStateMessage when signalling safety is off.
        /// </summary>
        [SerializeField] private CachedLocalizedString lsStateOccupied;
        public CachedLocalizedString LsStateShunting;
        /// <summary>
        /// The GridDirection overload of LocalizeDirection uses all eight of these. The
        /// RailroadDirection overload uses only East and West.
        /// </summary>
        public CachedLocalizedString LsNorth;
        public CachedLocalizedString LsNorthEast;
        public CachedLocalizedString LsEast;
        public CachedLocalizedString LsSouthEast;
        public CachedLocalizedString LsSouth;
        public CachedLocalizedString LsSouthWest;
        public CachedLocalizedString LsWest;
        public CachedLocalizedString LsNorthWest;
        /// <summary>
        /// Used by LocalizeDuration24Limit. The 24+ text is filled with no arguments, HHMM with
        /// hours and minutes, and MM with minutes only.
        /// </summary>
        public CachedLocalizedString LsDuration24Plus;
        public CachedLocalizedString LsDurationHHMM;
        public CachedLocalizedString LsDurationMM;
        /// <summary>
        /// Each is filled with one number by LocalizeEndsIn. Minutes also uses LsMinutes, passing a
        /// fractional total.
        /// </summary>
        public CachedLocalizedString LsDays;
        public CachedLocalizedString LsHours;
        public CachedLocalizedString LsMinutes;
        /// <summary>
        /// Unit text placed after the formatted number in LocalizeSpeed.
        /// </summary>
        public CachedLocalizedString LsKMPH;
        public CachedLocalizedString lsLocked;
        /// <summary>
        /// Resolved from the cached string on each read. No separate copy of the text is kept here.
        /// </summary>
        public string Locked => lsLocked.GetLocalizedString();

        public CachedLocalizedString LsNewLevelName;

        public string NewLevelName => LsNewLevelName.GetLocalizedString();

        #region Universal Build Messages
        /// <summary>
        /// OnEnable's loop looks only at public fields, so none of these private strings is warmed
        /// there, even though their properties below are public.
        /// </summary>
        [Header("Common Building Messages")]
        [SerializeField] private CachedLocalizedString lsUnsuitableAllocationState;
        [SerializeField] private CachedLocalizedString lsNotBuiltFromInventory;
        [SerializeField] private CachedLocalizedString lsInactive;
        [SerializeField] private CachedLocalizedString lsAlreadyBuilt;
        [SerializeField] private CachedLocalizedString lsPointImpossible;
        [SerializeField] private CachedLocalizedString lsPlatformRequired;
        [SerializeField] private CachedLocalizedString lsConnectionImpossible;
        [SerializeField] private CachedLocalizedString lsTooShort;
        [SerializeField] private CachedLocalizedString lsSelect;
        [SerializeField] private CachedLocalizedString lsSelected;
        [SerializeField] private CachedLocalizedString lsPasted;
        [SerializeField] private CachedLocalizedString lsRotate;
        [SerializeField] private CachedLocalizedString lsReset;
        [SerializeField] private CachedLocalizedString lsCancel;
        [SerializeField] private CachedLocalizedString lsGrab;
        [SerializeField] private CachedLocalizedString lsBulldoze;
        [SerializeField] private CachedLocalizedString lsActivateBulldozingTool;
        [SerializeField] private CachedLocalizedString lsDeactivateBulldozingTool;
        [SerializeField] private CachedLocalizedString lsBuild;
        [SerializeField] private CachedLocalizedString lsBulldozeSection;
        [SerializeField] private CachedLocalizedString lsChange;
        [SerializeField] private CachedLocalizedString lsUpgrade;
        [SerializeField] private CachedLocalizedString lsDowngrade;
        [SerializeField] private CachedLocalizedString lsCloseConstruction;
        [SerializeField] private CachedLocalizedString lsUpgradeNotInstalled;
        [SerializeField] private CachedLocalizedString lsNoMoney;
        [SerializeField] private CachedLocalizedString lsNoItemInInventory;
        [SerializeField] private CachedLocalizedString lsActivateActionWheel;
        [SerializeField] private CachedLocalizedString lsDeallocate;
        [SerializeField] private CachedLocalizedString lsConfigure;
        #endregion Universal Build Messages
        
        /// <summary>
        /// Frame on which station names were last localized. It is set even in editor mode, where
        /// no names change.
        /// </summary>
        public int LocaleChangeFrame { get; private set; }

        /// <summary>
        /// Getter-only wrappers over the serialized fields. Callers can use the strings but cannot
        /// reassign them.
        /// </summary>
        public CachedLocalizedString LsAnyPlatform => lsAnyPlatform;
        public CachedLocalizedString LsUnsuitableAllocationState => lsUnsuitableAllocationState;
        public CachedLocalizedString LsStateOccupied => lsStateOccupied;
        public CachedLocalizedString LsNotBuiltFromInventory => lsNotBuiltFromInventory;
        public CachedLocalizedString LsInactive => lsInactive;
        public CachedLocalizedString LsAlreadyBuilt => lsAlreadyBuilt;
        public CachedLocalizedString LsPointImpossible => lsPointImpossible;
        public CachedLocalizedString LsPlatformRequired => lsPlatformRequired;
        public CachedLocalizedString LsConnectionImpossible => lsConnectionImpossible;
        public CachedLocalizedString LsTooShort => lsTooShort;
        public CachedLocalizedString LsSelect => lsSelect;
        public CachedLocalizedString LsSelected => lsSelected;
        public CachedLocalizedString LsPasted => lsPasted;
        public CachedLocalizedString LsRotate => lsRotate;
        public CachedLocalizedString LsReset => lsReset;
        public CachedLocalizedString LsCancel => lsCancel;
        public CachedLocalizedString LsGrab => lsGrab;
        public CachedLocalizedString LsBulldoze => lsBulldoze;
        public CachedLocalizedString LsActivateBulldozingTool => lsActivateBulldozingTool;
        public CachedLocalizedString LsDeactivateBulldozingTool => lsDeactivateBulldozingTool;
        public CachedLocalizedString LsBuild => lsBuild;
        public CachedLocalizedString LsBulldozeSection => lsBulldozeSection;
        public CachedLocalizedString LsChange => lsChange;
        public CachedLocalizedString LsUpgrade => lsUpgrade;
        public CachedLocalizedString LsDowngrade => lsDowngrade;
        public CachedLocalizedString LsCloseConstruction => lsCloseConstruction;
        public CachedLocalizedString LsUpgradeNotInstalled => lsUpgradeNotInstalled;
        public CachedLocalizedString LsNoMoney => lsNoMoney;
        public CachedLocalizedString LsNoItemInInventory => lsNoItemInInventory;
        public CachedLocalizedString LsActivateActionWheel => lsActivateActionWheel;
        public CachedLocalizedString LsDeallocate => lsDeallocate;
        public CachedLocalizedString LsConfigure => lsConfigure;
        
        /// <summary>
        /// The message depends on the signalling-safety setting: either the unsuitable-allocation
        /// text or the plain occupied-state text.
        /// </summary>
        public CachedLocalizedString UnsuitableAllocationStateMessage =>
            Ctx.Deps.InterfaceController.SignallingSafety ? LsUnsuitableAllocationState : LsStateOccupied;

        /// <summary>
        /// Declared with new, so it hides the base Awake rather than overriding it. The explicit
        /// base call keeps the base setup and runs it before the subscriptions.
        /// </summary>
        protected new void Awake()
        {
            base.Awake();
            
            // LevelStarted passes an object array whose first element OnLevelStarted treats as the
            // level. LocalizationChanged passes the new Locale.
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, new(OnLevelStarted));
            Deps.EventManager.LocalizationChanged += OnLocaleChanged;
        }
        
        private void OnEnable()
        {
            // Requests every cached string once to warm its cache. GetMembers() returns public
            // members only, so private serialized fields such as lsStateOccupied are not warmed
            // here.
            foreach (var localizedStringMember in GetType().GetMembers())
            {
                // A null field would throw on the cast call below, so every public
                // CachedLocalizedString must be assigned.
                if (localizedStringMember is not FieldInfo fieldInfo) continue;
                // The type must match exactly. List fields such as Difficulties do not match and
                // are handled by the loop below.
                if (fieldInfo.FieldType != typeof(CachedLocalizedString)) continue;
                ((CachedLocalizedString)fieldInfo.GetValue(this)).GetLocalizedString();
            }

            // The list's entries are not reached by the field loop above, so each one is warmed
            // here.
            foreach (var localizedString in Difficulties)
            {
                localizedString.GetLocalizedString();   
            }
        }

        /// <summary>
        /// Each handled status returns its own string. Any status without a case, including values
        /// added to the enum later, comes back as its enum name.
        /// </summary>
        public string LocalizeContractStatus(ContractStatus itemStatus)
        {
            switch (itemStatus)
            {
                case ContractStatus.OFFERED:
                    return LsContractStateNew.GetLocalizedString();
                case ContractStatus.TRIAL:
                    return LsContractStateTrial.GetLocalizedString();
                case ContractStatus.ACCEPTED:
                    return LsContractStateAccepted.GetLocalizedString();
                case ContractStatus.FULFILLED:
                    return LsContractStateFulfilled.GetLocalizedString();
                case ContractStatus.REJECTED:
                    return LsContractStateRejected.GetLocalizedString();
                case ContractStatus.PURGED:
                    return LsContractStatePurged.GetLocalizedString();
                default:
                    return itemStatus.ToString();
            }
        }
        
        /// <summary>
        /// i must be non-negative. An index at or past the list end returns placeholder text such
        /// as "3 difficulty" instead of throwing.
        /// </summary>
        public CachedLocalizedString GetMapDifficultyLocalizedString(int i)
        {
            // Count <= i also catches an empty list. For example, with 3 entries, i = 3 returns "3
            // difficulty" and i = 2 returns the last entry. A negative i passes this test and
            // reaches the indexer.
            if (Difficulties.Count <= i)
            {
                // The string is converted implicitly to CachedLocalizedString. This placeholder is
                // not looked up in any table.
                return i + " difficulty";
            }
            return Difficulties[i];
        }

        /// <summary>
        /// Any train type without a case returns its raw enum name.
        /// </summary>
        public string LocalizeTrainType(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT:
                    return LsTrainTypeFr.GetLocalizedString();
                case TrainType.IC:
                    return LsTrainTypeIc.GetLocalizedString();
                case TrainType.REG:
                    return LsTrainTypeReg.GetLocalizedString();
                case TrainType.COMMUTER:
                    return LsTrainTypeCom.GetLocalizedString();
                case TrainType.URBAN:
                    return LsTrainTypeUrban.GetLocalizedString();
                default:
                    return type.ToString();
            }
        }
        
        /// <summary>
        /// Same cases as LocalizeTrainType, but each returns the short prefix string.
        /// </summary>
        public string LocalizeTrainTypePrefix(TrainType type)
        {
            switch (type)
            {
                case TrainType.FREIGHT:
                    return LsTrainTypeFrPrefix.GetLocalizedString();
                case TrainType.IC:
                    return LsTrainTypeIcPrefix.GetLocalizedString();
                case TrainType.REG:
                    return LsTrainTypeRegPrefix.GetLocalizedString();
                case TrainType.COMMUTER:
                    return LsTrainTypeComPrefix.GetLocalizedString();
                case TrainType.URBAN:
                    return LsTrainTypeUrbanPrefix.GetLocalizedString();
                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Occupied reads the private field directly. The other states use the public fields.
        /// </summary>
        public string LocalizeNodeState(Node.State state)
        {
            switch (state)
            {
                case Node.State.Allocated:
                    return LsStateAllocated.GetLocalizedString();
                case Node.State.Free:
                    return LsStateFree.GetLocalizedString();
                case Node.State.Occupied:
                    return lsStateOccupied.GetLocalizedString();
                case Node.State.Shunting:
                    return LsStateShunting.GetLocalizedString();
                default :
                    return state.ToString();
            }
        }
        
        /// <summary>
        /// Only East and West are translated. Any other value falls back to its enum name.
        /// </summary>
        public string LocalizeDirection(RailroadDirection direction)
        {
            switch (direction)
            {
                case RailroadDirection.East:
                    return LsEast.GetLocalizedString();
                case RailroadDirection.West:
                    return LsWest.GetLocalizedString();
                default:
                    return direction.ToString();
            }
        }
        
        /// <summary>
        /// Checked in compass order. The first matching flag wins, and no match returns the enum
        /// name.
        /// </summary>
        public string LocalizeDirection(GridDirection direction)
        {
            if (direction.IsNorth)
            {
                return LsNorth.GetLocalizedString();
            }
            if (direction.IsNorthEast)
            {
                return LsNorthEast.GetLocalizedString();
            }
            if (direction.IsEast)
            {
                return LsEast.GetLocalizedString();
            }
            if (direction.IsSouthEast)
            {
                return LsSouthEast.GetLocalizedString();
            }
            if (direction.IsSouth)
            {
                return LsSouth.GetLocalizedString();
            }
            if (direction.IsSouthWest)
            {
                return LsSouthWest.GetLocalizedString();
            }
            if (direction.IsWest)
            {
                return LsWest.GetLocalizedString();
            }
            if (direction.IsNorthWest)
            {
                return LsNorthWest.GetLocalizedString();
            }
            // Reached only when none of the eight flags is set.
            return direction.ToString();
        }

        /// <summary>
        /// The text arrives through action rather than a return value, so callers must not expect
        /// it to be ready when this call returns.
        /// </summary>
        public void Minutes(TimeSpan duration, Action<string> action)
        {
            // TotalMinutes keeps the fraction, so 90 seconds is passed as 1.5.
            LsMinutes.FillLocalizedStringOnce(action, duration.TotalMinutes);
        }

        public string LocalizeSpeed(double speedKmph)
        {
            // "n0" rounds to a whole number and adds the current culture's group separator, so
            // 1234.6 becomes "1,235 km/h" in English.
            return String.Format("{0:n0} {1}", speedKmph, LsKMPH.GetLocalizedString());
        }

        /// <summary>
        /// Uses the largest non-zero unit, taken from TimeSpan components rather than totals. For
        /// example, 1 day 5 hours gives the days text with 1, and 3 hours 20 minutes gives the
        /// hours text with 3.
        /// </summary>
        public void LocalizeEndsIn(DateTime expire, DateTime today, Action<string> callback)
        {
            // The difference is recomputed in each branch, and seconds are ignored, so 45 seconds
            // left gives the minutes text with 0. A past expire gives negative parts. For example,
            // minus 30 minutes has Days 0 and Hours 0 and gives the minutes text with -30, while
            // minus 2 days gives the days text with -2.
            if ((expire - today).Days == 0)
            {
                if ((expire - today).Hours == 0)
                {
                    LsMinutes.FillLocalizedStringOnce(callback, (expire - today).Minutes);
                    return;
                }
                LsHours.FillLocalizedStringOnce(callback, (expire - today).Hours);
                return;
            }
            LsDays.FillLocalizedStringOnce(callback, (expire - today).Days);
        }
        
        /// <summary>
        /// 24 hours or more gives the fixed 24+ text. 90 minutes gives HH:MM with 1 and 30, and 45
        /// minutes gives MM with 45. Exactly 24 hours counts as 24+.
        /// </summary>
        public void LocalizeDuration24Limit(Action<string> resultProcessor, TimeSpan duration)
        {
            // TotalHours includes whole days, so 1 day 2 hours counts as 26 and takes this branch.
            if (duration.TotalHours >= 24)
            {
                LsDuration24Plus.FillLocalizedStringOnce(resultProcessor.Invoke);
            }
            else
            {
                // Below 24 hours the Days part is zero, so Hours and Minutes describe the value
                // fully. Seconds are dropped, so 59 minutes 59 seconds gives MM with 59. A
                // negative duration also falls to MM, with a negative minute count.
                if (duration.TotalMinutes >= 60)
                    LsDurationHHMM.FillLocalizedStringOnce(resultProcessor.Invoke, duration.Hours, duration.Minutes);
                else
                    LsDurationMM.FillLocalizedStringOnce(resultProcessor.Invoke, duration.Minutes);
            }
        }

        /// <summary>
        /// The cast uses as, so a first argument that is not a Level becomes null, and
        /// LocalizeStationNames then throws at its first log line.
        /// </summary>
        private void OnLevelStarted(object[] args)
        {
            LocalizeStationNames(args[0] as Level.Level);
        }
        
        /// <summary>
        /// Locale changes outside a level have no stations to rename.
        /// </summary>
        private void OnLocaleChanged(Locale locale)
        {
            if (Deps.LevelController.CurrentLevel == null) return;
            LocalizeStationNames(Deps.LevelController.CurrentLevel);
        }
        
        private void LocalizeStationNames(Level.Level level)
        {
            // The same line is logged again after the update and after the notification, so the
            // log shows how far the method got.
            Debug.Log($"Localizing station names of {level.LevelDefinition.Name} to {LocalizationSettings.SelectedLocale}");
            
            LocaleChangeFrame = UnityEngine.Time.frameCount;
            // The frame is recorded before this return, so editor mode still reports a locale
            // change.
            if (Deps.CurrentMode == GameMode.Editor) return;
            // Translated names are requested only when the player setting allows them. With the
            // setting off, this follows the same path as a level with no translation table.
            IDictionary<string, string> stationNames = PlayerSettings.GetLocalizedStationsEnabled() ? Deps.StorageController.GetStationsLocalization(level.LevelDefinition, LocalizationSettings.SelectedLocale) : null;
            bool namesLocalized;
            // With no translated names, only stations currently showing translated names need
            // resetting. The level is reloaded from storage to get the names it was built with.
            if (stationNames == null)
            {
                // If stations already show their build names, there is nothing to reset: the
                // method returns without changing the flag or raising the event.
                if (!Deps.StationRepository.StationNamesLocalized) return;
                Level.Level noLocalizationLevel = Deps.StorageController.LoadLevel(level.LevelDefinition);
                // Names from the saved map are preferred. The rail network's names are used when
                // there is no saved map or it yields no names.
                stationNames = noLocalizationLevel.SavedMap?.ExtractStationNames() ?? noLocalizationLevel.RailNetwork.StationNames;
                namesLocalized = false;
            }
            else
            {
                namesLocalized = true;
            }
            foreach (var station in Deps.StationRepository.GetStations())
            {
                // Keys are the station's level character as a string. Stations missing from the
                // table keep their current name.
                if (stationNames.ContainsKey(station.LevelChar.ToString()))
                {
                    // The name is stored on every matching station. The sign is updated only when
                    // the station has one.
                    station.LocalizedName = stationNames[station.LevelChar.ToString()];
                    station.StationSign?.SetName(station.LocalizedName);
                }
            }

            // Set after the loop so the flag matches what was applied. Listeners are notified only
            // after this.
            Deps.StationRepository.StationNamesLocalized = namesLocalized;

            Debug.Log($"Localizing station names of {level.LevelDefinition.Name} to {LocalizationSettings.SelectedLocale} done");
            // Raised after the flag is set, on both the translated path and the reset path, so
            // listeners see a repository that is already consistent.
            Deps.EventManager.TriggerStationsLocalizationChanged();
            Debug.Log($"Localizing station names of {level.LevelDefinition.Name} to {LocalizationSettings.SelectedLocale} notified");
        }
    }
}

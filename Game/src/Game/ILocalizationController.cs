/*
 * Central source of localized text. It supplies table references for tutorial, UI, research and
 * achievement strings, a set of CachedLocalizedString properties for board, build and allocation
 * messages, and plain strings for the new-level name and the locked label. It also provides
 * helpers that turn contract status, train type, node state, directions, durations, expiry times
 * and speed into display text. Most helpers return a string, but the duration, expiry and minute
 * helpers deliver their text through an Action callback, so callers must consume the text inside
 * that callback rather than from a return value.
 */
using System;
using Game.Contract;
using UnityEngine.Localization.Settings;
using Utils;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using Game.Building;
using Game.Railroad;

namespace Game
{
  public interface ILocalizationController
  {
    TableReference TutorialTableReference { get; }
    TableReference UiTableReference { get; }
    TableReference ResearchTableReference { get; }
    TableReference AchievementsTableReference { get;}
    CachedLocalizedString LsStateOccupied { get; }
    CachedLocalizedString LsNotBuiltFromInventory { get; }
    CachedLocalizedString LsInactive { get; }
    CachedLocalizedString LsAlreadyBuilt { get; }
    CachedLocalizedString LsPointImpossible { get; }
    CachedLocalizedString LsPlatformRequired { get; }
    CachedLocalizedString LsConnectionImpossible { get; }
    CachedLocalizedString LsTooShort { get; }
    CachedLocalizedString LsSelect { get; }
    CachedLocalizedString LsSelected { get; }
    CachedLocalizedString LsPasted { get; }
    CachedLocalizedString LsRotate { get; }
    CachedLocalizedString LsReset { get; }
    CachedLocalizedString LsCancel { get; }
    CachedLocalizedString LsGrab { get; }
    CachedLocalizedString LsBulldoze { get; }
    CachedLocalizedString LsActivateBulldozingTool { get; }
    CachedLocalizedString LsDeactivateBulldozingTool { get; }
    CachedLocalizedString LsBuild { get; }
    CachedLocalizedString LsBulldozeSection { get; }
    CachedLocalizedString LsChange { get; }
    CachedLocalizedString LsUpgrade { get; }
    CachedLocalizedString LsDowngrade { get; }
    CachedLocalizedString LsCloseConstruction { get; }
    CachedLocalizedString LsUpgradeNotInstalled { get; }
    CachedLocalizedString LsNoMoney { get; }
    CachedLocalizedString LsNoItemInInventory { get; }
    CachedLocalizedString LsActivateActionWheel { get; }
    CachedLocalizedString LsDeallocate { get; }
    CachedLocalizedString UnsuitableAllocationStateMessage { get; }
    CachedLocalizedString LsAnyPlatform { get; }
    CachedLocalizedString LsConfigure { get; }

    string NewLevelName { get; }
    string Locked { get; }
    /// <summary>
    /// A bare int that callers can compare with a value they stored earlier.
    /// </summary>
    int LocaleChangeFrame { get; }

    string LocalizeContractStatus(ContractStatus itemStatus);
    /// <summary>
    /// Takes a difficulty as an int index and returns a cached string rather than plain text.
    /// </summary>
    CachedLocalizedString GetMapDifficultyLocalizedString(int i);
    string LocalizeTrainType(TrainType type);
    string LocalizeTrainTypePrefix(TrainType type);
    string LocalizeNodeState(Node.State state);
    /// <summary>
    /// Overloaded for RailroadDirection and for Board.Build.GridDirection, which are separate
    /// types.
    /// </summary>
    string LocalizeDirection(RailroadDirection direction);
    string LocalizeDirection(Board.Build.GridDirection direction);
    /// <summary>
    /// The text arrives through resultProcessor, not as a return value.
    /// </summary>
    void LocalizeDuration24Limit(Action<string> resultProcessor, TimeSpan duration);
    /// <summary>
    /// The current date is supplied by the caller alongside the expiry, and the text is delivered
    /// to the callback.
    /// </summary>
    void LocalizeEndsIn(DateTime expire, DateTime today, Action<string> callback);
    void Minutes(TimeSpan duration, Action<string> action);
    string LocalizeSpeed(double speedKmph);
  }
}

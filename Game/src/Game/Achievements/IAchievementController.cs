/*
 * Defines the contract for an achievement and stat service. Two dictionaries keyed by identifier
 * types nested in AchievementController expose the achievements and stats. The stat-changing
 * methods are generic over IStatValue, so one call shape serves every stat value type.
 */
using System.Collections.Generic;

namespace Game.Achievements
{
  public interface IAchievementController
  {
    Dictionary<AchievementController.AchievementIdentifier, Achievement> Achievements { get; }
    Dictionary<AchievementController.StatIdentifier, GameStat> Stats { get; }
    void UnlockAchievement(AchievementController.AchievementIdentifier achievement);
    void ShowAchievementUnlockedPopup(Achievement achievement);
    bool IsAchievementUnlocked(AchievementController.AchievementIdentifier achievement);
    void CompleteStat(AchievementController.StatIdentifier statIdentifier);
    void ResetStat(AchievementController.StatIdentifier statIdentifier);
    /// <summary>
    /// T is constrained to the non-generic IStatValue, so any implementing value type is accepted.
    /// When T is a struct it is passed without boxing.
    /// </summary>
    void IncreaseStat<T>(AchievementController.StatIdentifier statIdentifier, T amount) where T : IStatValue;
    void UpdateStat<T>(AchievementController.StatIdentifier statIdentifier, T value) where T : IStatValue;
    void InitializeLateForGoG();
  }
}

/*
 * Contract for the research tree. Items are looked up by Research key, optionally at a given value
 * or at the next value above one. Items are researched, checked for availability and
 * prerequisites, and grouped by category. A second layer tracks tiers per ResearchType, with
 * per-type configuration, unlock thresholds and throughput-based point and star rewards.
 * UnlockingConstraint is a settable predicate over items, and automation and tier requirements are
 * toggled by properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
  using Game.Level;
  using static Game.ResearchController;

  public interface IResearchController
  {
    ResearchItem GetResearchItem(Research research);
    ResearchItem GetResearchItem(Research research, int researchValue, bool exactMatch = true);
    ResearchItem GetNextResearchItem(Research research, int researchValueGreaterThen);
    /// <summary>
    /// The public modifier on an interface member is allowed from C# 8 on but changes nothing,
    /// because interface members are public by default. The same holds for
    /// UpgradeTiersConfigurations.
    /// </summary>
    public List<ResearchItem> ResearchItems { get; }
    bool HasResearched(Research research);
    int ResearchedValue(Research research);
    void CompleteResearch(Research research, bool ignoreLockedState = false);
    bool IsAvailable(ResearchItem item);
    void Reset();
    void ResearchAll();
    void InitDefaults(ScoringModel scoringModel, string mapVersion = null);
    bool CanResearch(Research research);
    bool CanResearch(ResearchItem item);
    bool HasPrerequisiteLocked(ResearchItem item);
    ResearchItem GetUpgradeRequiredForUnlock(ResearchItem item);
    IEnumerable<ResearchItem> GetResearchItemsByCategory(ResearchCategory category);
    void OverrideInitialResearchState(ResearchItem item, bool locked, bool unlockedOnStart);
    public Dictionary<ResearchType, SystemUpgradeTierConfiguration> UpgradeTiersConfigurations { get; set; }
    /// <summary>
    /// dontIgnoreTierRequirements defaults to false. It sits alongside the IgnoreTierRequirements
    /// property below.
    /// </summary>
    int GetCurrentTier(ResearchType researchType, bool dontIgnoreTierRequirements = false);
    int GetCurrentTierProgress(ResearchType researchType);
    int GetTierMaximum(ResearchType researchType, bool ignorePointReward = false);
    void SetTierUnlockThreshold(ResearchType researchType, int tier, int threshold);
    void ModifyThroughputPointReward(ResearchType requiredThroughputType, int newRequiredThroughput);
    void ModifyThroughputStarReward(ResearchType requiredThroughputType, int newRequiredThroughput);
    /// <summary>
    /// The overload without a ResearchType takes only the new throughput value.
    /// </summary>
    void ModifyThroughputStarReward(int newRequiredThroughput);
    Color GetResearchTypeColor(ResearchType researchType);
    int GetCurrentStars();
    Func<ResearchItem, bool> UnlockingConstraint { get; set;  }
    bool IsAutomationEnabled { get; set; }
    bool IgnoreTierRequirements { get; set; }
    SystemUpgradeTierDefaults TierDefaults { get; }
    List<ThroughputReward> ThroughputRewards { get; set; }
  }
}

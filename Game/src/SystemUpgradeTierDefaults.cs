/*
 * Holds tier and star unlock thresholds as a ScriptableObject asset, which can be created from the
 * Configuration/System Upgrades asset menu.
 */
using Game.Contract;
using Game.Level;
using UnityEngine;

[CreateAssetMenu(fileName = "System Upgrade Tier Defaults", menuName = "Configuration/System Upgrades")]
public class SystemUpgradeTierDefaults : ScriptableObject
{
    [Header("Tiers unlock thresholds")]
    public int GreenT1Threshold;
    public int RedT1Threshold;

    [Space]
    public int BlueT1Threshold;

    public int GreenT2Threshold = 10;
    public int GreenT3Threshold = 25;

    [Space]
    public int RedT0Threshold = 8;
    public int RedT2Threshold = 8;
    public int RedT3Threshold = 30;

    public int BlueT2Threshold = 2;
    public int BlueT3Threshold = 5;

    [Header("Star unlock thresholds")]
    public int GreenStarThreshold = 20;
    public int RedStarThreshold = 20;
    public int EndlessCompleteStarThreshold = 60;
}

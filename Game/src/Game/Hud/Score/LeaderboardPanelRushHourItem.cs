/*
 * Fills one row of a Rush Hour leaderboard list from a leaderboard entry: rank, player name, the
 * duration of a chosen wave, the summed duration of all waves, score and traffic seed. The list
 * owner sets shownWave, isContest, showPlayWithSeedButton and leaderboardLevelDefinition. It also
 * subscribes to OnClick after SetItem, because SetItem clears the event. An entry with neither a
 * user nor wave durations is a placeholder row, shown as dots and ignored by clicks. A row can
 * also open the player's Steam profile, or start a new game with the entry's seed after a
 * confirmation dialog.
 */
using System;
using System.Linq;
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Steam;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.Score
{
public class LeaderboardPanelRushHourItem : AbstractListPanelItem<ISteamController.RushHourLeaderboardEntry>
{
    [Header("UI Elements")]
    [SerializeField] private GameObject playWithSeedButton;
    [SerializeField] private GameObject seedContent;
    [SerializeField] private ObjectButton itemButton;

    [Header("Columns")]
    [SerializeField] private TMPro.TextMeshProUGUI position;
    [SerializeField] private TMPro.TextMeshProUGUI playerName;
    [SerializeField] private TMPro.TextMeshProUGUI waveTime;
    [SerializeField] private TMPro.TextMeshProUGUI totalTime;
    [SerializeField] private TMPro.TextMeshProUGUI score;
    [SerializeField] private TMPro.TextMeshProUGUI levelSeed;

    [Header("Configuration")]
    [SerializeField] private Color evenRowColor;
    [SerializeField] private Color oddRowColor;

    [Header("Localizations")]
    [SerializeField] private CachedLocalizedString lsPlayWithSeedConfirmationTitle;
    [SerializeField] private CachedLocalizedString lsPlayWithSeedConfirmationText;
    [SerializeField] private CachedLocalizedString lsNewGame;
    [SerializeField] private CachedLocalizedString lsCancel;

    /// <summary>
    /// Which wave's duration is displayed on the leaderboard.
    /// </summary>
    public int shownWave;

    /// <summary>
    /// Needed to be able to call PlayWithSeed button.
    /// </summary>
    public LevelDefinition leaderboardLevelDefinition;

    /// <summary>
    /// Defines if the leaderboard allows for playing the levels with seed.
    /// </summary>
    public bool showPlayWithSeedButton;

    /// <summary>
    /// Is this a contest leaderboard.
    /// </summary>
    public bool isContest;

    /// <summary>
    /// Called when the item has been clicked.
    /// </summary>
    public event Action<ISteamController.RushHourLeaderboardEntry> OnClick;

    public override void SetItem(ISteamController.RushHourLeaderboardEntry item, bool even)
    {
        base.SetItem(item, even);

        if (itemButton != null)
        {
            // Alternates the row color by parity and resets the button to its default state.
            itemButton.ChangeDefaultColor(even ? evenRowColor : oddRowColor);
            itemButton.ButtonState = CustomButtonState.Default;
        }

        // The wave column appears only when shownWave is 1 or more.
        waveTime.gameObject.SetActive(shownWave > 0);

        // Contest leaderboards hide the seed column.
        seedContent.SetActive(!isContest);

        // A placeholder entry has no user and no durations.
        if (!item.User.HasValue && !item.WavesDuration.Any())
        {
            position.text = "...";
            playerName.text = "...";
            waveTime.text = "...";
            totalTime.text = "...";
            score.text = "...";
            levelSeed.text = "...";
            playWithSeedButton?.SetActive(false);
        }
        else
        {
            position.text = item.GlobalRank.ToString();
            playerName.text = item.User.Value.Name;

            if (shownWave > 0)
            {
                // shownWave is 1-based and clamped to the number of recorded waves: shownWave 5
                // with 3 durations shows the third duration.
                waveTime.text = item.WavesDuration.Any() ? StringUtils.TimeHHMMSS(item.WavesDuration[Mathf.Min(shownWave, item.WavesDuration.Count) - 1]) : "--:--:--";
            }

            // Total time sums all wave durations in milliseconds: 1 minute and 2.5 minutes give
            // 3.5 minutes.
            totalTime.text = item.WavesDuration.Any()
                ? StringUtils.TimeHHMMSS(TimeSpan.FromMilliseconds(item.WavesDuration.Sum(duration => duration.TotalMilliseconds)))
                : "--:--:--";

            score.text = StringUtils.Score(item.Score);

            // A missing seed, or one whose text form is blank, shows dots and hides the
            // play-with-seed button.
            if (string.IsNullOrWhiteSpace(item.TrafficGeneratorTrafficGeneratorSeed.HasValue ? StringUtils.SeedToString(item.TrafficGeneratorTrafficGeneratorSeed.Value) : null))
            {
                levelSeed.text = "...";
                playWithSeedButton?.SetActive(false);
            }
            else
            {
                levelSeed.text = StringUtils.SeedToString(item.TrafficGeneratorTrafficGeneratorSeed.Value);

                // Even with a seed, the button appears only when the owner allows playing with a
                // seed.
                playWithSeedButton?.SetActive(showPlayWithSeedButton);
            }
        }

        // Every SetItem clears all OnClick subscribers, so handlers must be attached after the
        // item is set.
        OnClick = null;
    }

    /// <summary>
    /// Called when a leaderboard item has been clicked.
    /// </summary>
    public void Clicked()
    {
        // Placeholder rows do not raise OnClick.
        if (!Item.User.HasValue && !Item.WavesDuration.Any())
        {
            return;
        }
        
        OnClick?.Invoke(Item);
    }

    public void OpenSteamProfile()
    {
        // Reads User.Value, so it expects an entry that has a user.
        Deps.SocialLinks.OpenSteamProfilePage(Item.User.Value.Id);
    }

    /// <summary>
    /// Handles starting the level with current seed.
    /// </summary>
    public void PlayWithSeed()
    {
        // Needs both a seed and a level definition; otherwise no dialog opens.
        if (!Item.TrafficGeneratorTrafficGeneratorSeed.HasValue || leaderboardLevelDefinition == null)
        {
            return;
        }

        // Opens a topmost confirmation dialog over the main menu, with the seed text filled into
        // the message.
        var msg = ModalDialogUiController.CreateTopmostModalDialog()
            .WithTitle(lsPlayWithSeedConfirmationTitle)
            .WithText(lsPlayWithSeedConfirmationText, StringUtils.SeedToString(Item.TrafficGeneratorTrafficGeneratorSeed.Value))
            .WithButton(lsNewGame, () =>
            {
                // On confirm, builds start settings carrying the entry's seed as a string and
                // starts the leaderboard's level without reloading the scene; Cancel has no
                // action.
                IMapSettings settings = new MapStartSettings.MapSettingsBuilder()
                    .RandomGeneratorSeed(StringUtils.SeedToString(Item.TrafficGeneratorTrafficGeneratorSeed.Value))
                    .Build();

                SceneController.Get().StartNewGameWithoutReloadingScene(leaderboardLevelDefinition, settings, true);
            }, "")
            .WithButton(lsCancel, null, "")
            .OverMainMenu(true);

        msg.Show();
    }
}
}

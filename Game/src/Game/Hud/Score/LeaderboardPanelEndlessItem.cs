/*
 * Fills one row of an endless-mode leaderboard list from a Steam leaderboard entry and routes
 * clicks on that row. SetItem has to run first: it sets the row's alternating color, writes the
 * rank, name, score and traffic counts (or "..." when the entry has no user), and then clears
 * OnClick, so listeners must subscribe after each SetItem call. Clicked and OpenSteamProfile both
 * read the stored Item and do nothing for entries without a user.
 */
using System;
using Game.Level;
using Game.Steam;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.Score
{
    public class LeaderboardPanelEndlessItem : Game.Hud.LeftPanel.AbstractListPanelItem<ISteamController.EndlessLeaderboardEntry>
    {
        [Header("UI Elements")]
        [SerializeField] private ObjectButton itemButton;

        [Header("Columns")]
        [SerializeField] private TextMeshProUGUI position;
        [SerializeField] private TextMeshProUGUI playerName;
        [SerializeField] private TextMeshProUGUI score;
        [SerializeField] private TextMeshProUGUI greenTraffic;
        [SerializeField] private TextMeshProUGUI redTraffic;

        [Header("Configuration")]
        [SerializeField] private Color evenRowColor;
        [SerializeField] private Color oddRowColor;

        public LevelDefinition leaderboardLevelDefinition;
        public bool isContest;


        public event Action<ISteamController.EndlessLeaderboardEntry> OnClick;

        public override void SetItem(ISteamController.EndlessLeaderboardEntry item, bool even)
        {
            base.SetItem(item, even);

            if (itemButton != null)
            {
                itemButton.ChangeDefaultColor(even ? evenRowColor : oddRowColor);
                itemButton.ButtonState = CustomButtonState.Default;
            }

            // A null User marks a placeholder row: every column shows "...", and both click
            // handlers return early for it.
            if (item.User == null)
            {
                position.text = "...";
                playerName.text = "...";
                score.text = "...";
                greenTraffic.text = "...";
                redTraffic.text = "...";
            }
            else
            {
                position.text = item.GlobalRank.ToString();
                playerName.text = item.User.Value.Name;
                score.text = StringUtils.Score(item.Score);
                greenTraffic.text = StringUtils.Score(item.GreenTrafficCount);
                redTraffic.text = StringUtils.Score(item.RedTrafficCount);
            }

            // Dropping all subscribers means a row filled again with a new entry won't fire
            // handlers attached for its previous entry.
            OnClick = null;
        }

        public void Clicked()
        {
            if (Item.User == null)
            {
                return;
            }

            OnClick?.Invoke(Item);
        }

        public void OpenSteamProfile()
        {
            if (Item.User == null)
            {
                return;
            }

            Deps.SocialLinks.OpenSteamProfilePage(Item.User.Value.Id);
        }
    }
}

using System.Linq;
using Game.Context;
using Game.Hud.Score;
using TMPro;
using UnityEngine;
using Utils;
using static Game.ResearchController;

namespace Game.Score
{
    /// <summary>
    /// Endless-level result screen: best score and best points per cycle of each traffic type
    /// against the star thresholds, the stars earned for the level, and its leaderboard. Opened from
    /// the score panel and from the star and diamond reward panels; the game goes on after closing.
    /// </summary>
    public class VictoryScreenEndless : Hud.Modals.AbstractModal
    {
        [SerializeField] private FMODUnity.EventReference victorySound;
        [SerializeField] private FMODUnity.EventReference defaultOpenSound;

        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI scoreText;
        [SerializeField] private TextMeshProUGUI starCountText;
        [SerializeField] private TextMeshProUGUI greenTrafficText;
        [SerializeField] private TextMeshProUGUI redTrafficText;
        [SerializeField] private TextMeshProUGUI blueTrafficText;
        [SerializeField] private TextMeshProUGUI diamondThresholdText;
        [SerializeField] private LeaderboardPanelEndless leaderboardList;

        [SerializeField] private CachedLocalizedString lsRewardTitle;
        [SerializeField] private CachedLocalizedString lsScoreTitle;
        [SerializeField] private CachedLocalizedString lsScoreText;

        private const int StarsPerLevel = 4;

        public override void Show()
        {
            Show(false);
        }

        /// <summary>
        /// With rewardEarned the screen opens with the victory sound and the reward title, as it
        /// does when a star has just been awarded.
        /// </summary>
        public void Show(bool rewardEarned)
        {
            OpenSound = rewardEarned ? victorySound : defaultOpenSound;
            titleText.text = (rewardEarned ? lsRewardTitle : lsScoreTitle).GetLocalizedString();

            var wallet = Ctx.Deps.GameControllers.Wallet;
            lsScoreText.FillLocalizedString(s => scoreText.text = s, wallet.ScoreReachedMax.ToString());
            greenTrafficText.text = ProgressText(wallet.PrimaryPointsPerCycleReachedMax, ResearchType.Green);
            redTrafficText.text = ProgressText(wallet.SecondaryPointsPerCycleReachedMax, ResearchType.Red);
            blueTrafficText.text = ProgressText(wallet.TertiaryPointsPerCycleReachedMax, ResearchType.Blue);
            diamondThresholdText.text = Ctx.Deps.TransportDemandsController.DiamondThreshold.ToString();

            var levelDefinition = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition;
            var startSettings = Ctx.Deps.LevelController.StartSettings;
            string discriminator = Ctx.Deps.StorageController.LevelDiscriminator(startSettings);
            starCountText.text = $"{Ctx.Deps.StorageController.GetStars(levelDefinition, discriminator)}/{StarsPerLevel}";
            leaderboardList.SetLevel(levelDefinition, discriminator, startSettings.ContestParticipation);

            base.Show();
        }

        /// <summary>
        /// "reached/threshold" for the traffic type's star, or only the reached value when the level
        /// has no star for that type.
        /// </summary>
        private static string ProgressText(int reached, ResearchType researchType)
        {
            var starReward = Ctx.Deps.ResearchController.ThroughputRewards
                .FirstOrDefault(reward => reward.RewardedStarType == researchType);
            return starReward == null ? reached.ToString() : $"{reached}/{starReward.RequiredThroughput}";
        }

        public void ContinueClicked()
        {
            Hide();
        }

        public void MainMenuClicked()
        {
            Ctx.Deps.MenuController.ShowMainMenu();
        }
    }
}

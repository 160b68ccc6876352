/*
 * Shows a timed popup for an installed system upgrade, a reached milestone, an unlocked
 * achievement or a transport demand, then closes itself. Awake builds one animation sequence. Show
 * fills the texts and visible parts for the given type, opens the modal and replays the sequence,
 * whose last step calls Hide. The sequence is kept after it completes and is killed only when the
 * object is destroyed.
 */
using DG.Tweening;
using Game.Hud.Modals;
using Game.Railroad;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.Notification
{
    public class UnlockPopup : AbstractModal
    {
        [SerializeField] private TextMeshProUGUI icon;
        [SerializeField] private TextMeshProUGUI popupTitle;
        [SerializeField] private TextMeshProUGUI unlockableTitle;
        [SerializeField] private TextMeshProUGUI unlockableDescription;
        [SerializeField] private StationSignUi station;
        [Space, SerializeField] private CanvasGroup popupGroup;
        [SerializeField] private RectTransform popupRect;
        [SerializeField] private RectTransform shineRect;
        [SerializeField] private GameObject achievementIcon;

        public CachedLocalizedString LsSystemUpgradeInstalled;
        public CachedLocalizedString LsProgressionMilestoneReached;
        public CachedLocalizedString LsAchievementUnlocked;
        public CachedLocalizedString LsTransportDemandUnlocked;
        public CachedLocalizedString LsTransportDemandUnlockedTitle;
        public CachedLocalizedString LsTransportDemandUnlockedDescription;

        /// <summary>
        /// The popup slides on y from StartPosition -50 down to EndPosition -150 and back; the
        /// shine sweeps on x from -700 to 700.
        /// </summary>
        private const float EndPosition = -150;
        private const float StartPosition = -50;
        private const float ShowTime = 2f;
        private const float ShineMoveDistance = 700;

        private Sequence unlockShowSequence;

        public enum UnlockableType
        {
            SystemUpgrade,
            ProgressionMilestone,
            Achievement,
            TransportDemand,
        }

        /// <summary>
        /// Overrides without calling base.Awake, so the base setup of hiding Content and finding
        /// the Canvas does not run here; only the start positions and the sequence are set up.
        /// </summary>
        protected override void Awake()
        {
            popupGroup.alpha = 0;
            popupRect.anchoredPosition = new Vector2(popupRect.anchoredPosition.x, StartPosition);
            shineRect.anchoredPosition = new Vector2(-ShineMoveDistance, shineRect.anchoredPosition.y);
            // Timeline: fade in, slide down and punch scale start together and end at 0.5 s; the
            // shine waits 1 s and moves from 1.5 to 2.0 s; after ShowTime the popup slides back
            // from 4.0 to 4.5 s, fades out by 5.0 s, then Hide runs. SetAutoKill(false) keeps the
            // sequence for Restart on every Show, and OnKill clears the field.
            unlockShowSequence = DOTween.Sequence()
                .Join(popupGroup.DOFade(1f, 0.5f))
                .Join(popupRect.DOAnchorPosY(EndPosition, 0.5f).SetEase(Ease.OutQuart))
                .Join(popupRect.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.3f))
                .Append(shineRect.DOAnchorPosX(ShineMoveDistance, 0.5f).SetDelay(1f))
                .Append(popupRect.DOAnchorPosY(StartPosition, 0.5f).SetEase(Ease.OutQuart).SetDelay(ShowTime))
                .Append(popupGroup.DOFade(0f, 0.5f))
                .AppendCallback(Hide)
                .SetAutoKill(false)
                .OnKill(() => unlockShowSequence = null);
        }

        private void OnDestroy()
        {
            unlockShowSequence?.Kill();
        }

        public void Show(string title, string description, UnlockableType unlockableType, string iconCode = null, Station demandsStation = null)
        {
            // For a transport demand the passed title and description are ignored; both are filled
            // from localized strings below.
            if (unlockableType != UnlockableType.TransportDemand)
            {
                unlockableTitle.text = title;
                unlockableDescription.text = description;
            }

            // A null icon code leaves the icon object and its text as they were.
            if (iconCode != null)
            {
                icon.gameObject.SetActive(true);
                icon.text = iconCode;
            }

            // Only achievements show the achievement icon, only transport demands show the station
            // sign, and the description is hidden for upgrades and milestones.
            switch (unlockableType)
            {
                case UnlockableType.SystemUpgrade:
                    achievementIcon.SetActive(false);
                    unlockableDescription.gameObject.SetActive(false);
                    station.transform.parent.gameObject.SetActive(false);
                    popupTitle.text = LsSystemUpgradeInstalled.GetLocalizedString();
                    break;
                case UnlockableType.ProgressionMilestone:
                    achievementIcon.SetActive(false);
                    unlockableDescription.gameObject.SetActive(false);
                    station.transform.parent.gameObject.SetActive(false);
                    popupTitle.text = LsProgressionMilestoneReached.GetLocalizedString();
                    break;
                case UnlockableType.Achievement:
                    achievementIcon.SetActive(true);
                    unlockableDescription.gameObject.SetActive(true);
                    station.transform.parent.gameObject.SetActive(false);
                    popupTitle.text = LsAchievementUnlocked.GetLocalizedString();
                    break;
                case UnlockableType.TransportDemand:
                    achievementIcon.SetActive(false);
                    unlockableDescription.gameObject.SetActive(true);
                    GameObjectExtensions.SetActiveWithCheck(station.transform.parent.gameObject, true);
                    popupTitle.text = LsTransportDemandUnlocked.GetLocalizedString();
                    LsTransportDemandUnlockedTitle.FillLocalizedString((s) => unlockableTitle.text = s);
                    LsTransportDemandUnlockedDescription.FillLocalizedString((s) => unlockableDescription.text = s);
                    // The station sign gets demandsStation, which is null when the caller does not
                    // pass one.
                    station.SetStation(demandsStation);
                    break;
            }

            base.Show();
            // Restart replays the sequence from its beginning each time the popup is shown.
            unlockShowSequence.Restart();
        }
    }
}

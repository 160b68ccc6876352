/*
 * Sets up a star reward panel when it is initialised: it plays a one-shot sound picked by the
 * player's current star count, shows the reward type markers and threshold, then runs a tween that
 * reveals the achieved star. The two click handlers only forward to the model, which removes the
 * panel and, for details, opens the victory screen first.
 */
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    /// <summary>
    /// Plays the star sound for the current star count and animates the star unlocking.
    /// </summary>
    public class StarRewardInfoPanelView : InfoPanelView
    {
        [SerializeField] 
        private EventReference star1Sound;
        [SerializeField] 
        private EventReference star2Sound;
        [SerializeField] 
        private EventReference star3Sound;
        [Space]
        [SerializeField] private CanvasGroup starRewardGroup;
        [SerializeField] private TextMeshProUGUI starTypeAmount;
        [SerializeField] private GameObject starTypeGreen;
        [SerializeField] private GameObject starTypeRed;
        [Space] [SerializeField] private GameObject nonAchievedStar;

        [SerializeField] private RectTransform achievedStarRect;
        [SerializeField] private CanvasGroup achievedStarGroup;
        [SerializeField] private ParticleSystem starParticles;
        [SerializeField] private ParticleSystem completedParticles;
    
        private StarRewardInfoPanelModel starRewardInfoPanelModel;
   
        public override void Init(InfoPanelModel model)
        {
            base.Init(model);
            // If the model is not a StarRewardInfoPanelModel, this field is null and the later
            // reads of StarRewardType and UnlockThreshold throw.
            starRewardInfoPanelModel = model as StarRewardInfoPanelModel;

            // The count is read once, at Init, so the sound reflects the stars held when the panel
            // opens.
            var currentStarCount = Deps.ResearchController.GetCurrentStars();
            // Counts outside 1 to 3 play no sound.
            switch (currentStarCount)
            {
                case 1:
                    // Passing default as the position plays the event at the world origin.
                    RuntimeManager.PlayOneShot(star1Sound, default);
                    break;
                case 2:
                    RuntimeManager.PlayOneShot(star2Sound, default);
                    break;
                case 3:
                    RuntimeManager.PlayOneShot(star3Sound, default);
                    break;
            }
            
            // A type other than Green or Red leaves both markers as they were.
            if (starRewardInfoPanelModel.StarRewardType is {} rewardType)
            {
                switch (rewardType)
                {
                    case ResearchController.ResearchType.Green:
                        starTypeGreen.SetActive(true);
                        starTypeRed.SetActive(false);
                        break;
                    case ResearchController.ResearchType.Red:
                        starTypeGreen.SetActive(false);
                        starTypeRed.SetActive(true);
                        break;
                }
            }
            else
            {
                //All stars
                starTypeGreen.SetActive(true);
                // Both markers on together signal a reward that counts for every star type.
                starTypeRed.SetActive(true);
            }
            
            // The threshold is shown as a plain integer, for example 500 becomes "500", with no
            // unit added.
            starTypeAmount.text = starRewardInfoPanelModel.UnlockThreshold.ToString();

            // Start state for the animation: group hidden, achieved star invisible and at zero
            // scale.
            starRewardGroup.alpha = 0;
            nonAchievedStar.SetActive(true);
            achievedStarRect.localScale = Vector3.zero;
            achievedStarGroup.alpha = 0;

            // SetLink(gameObject) kills the tween when the panel's object is destroyed, and OnKill
            // then clears this local.
            Sequence starUnlockAnimation = null;
            // The group fades in, then the star fades and bounces to full size, then the empty
            // star is hidden and particles play.
            starUnlockAnimation = DOTween.Sequence()
                .Join(starRewardGroup.DOFade(1, 0.5f))
                .Append(achievedStarGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                .Join(achievedStarRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce, 2f))
                .AppendCallback(() =>
                {
                    // This runs at about 1.0 s. The group fade takes 0.5 s, and then the 0.3 s
                    // fade and the 0.5 s scale run side by side, so the callback fires when the
                    // longer scale ends.
                    nonAchievedStar.SetActive(false);
                    starParticles.Play();
                    completedParticles.Play();
                }).SetLink(gameObject).OnKill(() =>
                {
                    starUnlockAnimation = null;
                }).Play();
        }

        public void ViewDetailsClicked()
        {
            // The model opens the victory screen if it can and removes this panel either way.
            starRewardInfoPanelModel.ViewDetails();
        }

        public void ClosePanelClicked()
        {
            starRewardInfoPanelModel.ClosePanel();
        }
    }
}

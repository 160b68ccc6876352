/*
 * Shows a count next to a train icon coloured by research type. Changes to the count are animated
 * as a count-up tween, and a zero can optionally hide the whole holder. shownNumber remembers the
 * last value so that repeated calls are skipped, and so the first display is written without
 * animation.
 */
using DG.Tweening;
using Game.Configuration;
using Game.Context;
using UnityEngine;
using TMPro; // TextMeshPro
using UnityEngine.UI;

namespace Game.Hud {
    [ExecuteInEditMode]
    public class TrainWithNumber : MonoBehaviour {
        public ResearchController.ResearchType ShownResearchType;
        [SerializeField]
        private bool customColor = false;
        [SerializeField]
        private TextMeshProUGUI number;
        [SerializeField]
        private GameObject holder;
        [SerializeField]
        private TextMeshProUGUI trainIcon;
        [SerializeField]
        protected ColorsProfile defaultColors;
        Tween incrementAnimation;
        /// <summary>
        /// -1 marks that nothing has been shown yet; the first SetNumber then writes the text
        /// directly without animating.
        /// </summary>
        private int shownNumber = -1;


        void Awake() {
            UpdateColor();
        }

        public void UpdateColor() {
            // With customColor set, the icon keeps the colour given in the inspector instead of
            // the research-type colour.
            if (customColor) {
                return;
            }
            trainIcon.color = Ctx.Deps.ResearchController.GetResearchTypeColor(ShownResearchType);
            
        }

        public void SetNumber(int number, bool hideZeros = true, bool animateChange = true) {
            // Unchanged value: the text and any running tween are left as they are.
            if (number == shownNumber) {
                return;
            }

            // Zero with hideZeros hides the holder and cancels the count-up. shownNumber still
            // becomes 0, so a later 5 counts up from 0.
            if (number == 0 && hideZeros) {
                incrementAnimation?.Kill();
                holder.gameObject.SetActiveWithCheck(false);
            } else {
                holder.gameObject.SetActiveWithCheck(true);
                if (animateChange && (shownNumber != -1)) {
                    // Finishes a previous count-up first, so its final text is written before the
                    // new tween starts. Example: showing 3, SetNumber(7) counts 3 to 7 over one
                    // second with InOutSine easing.
                    incrementAnimation?.Complete();
                    int animatedNumber = shownNumber;
                    incrementAnimation = DOTween.To(() => animatedNumber, x => {
                        animatedNumber = x;
                        this.number.text = animatedNumber.ToString();
                    }, number, 1f)
                        .SetEase(Ease.InOutSine)
                        .SetLink(gameObject)
                        .OnComplete(() => {
                            // Writes the exact target at the end, whatever the last interpolated
                            // value was.
                            this.number.text = number.ToString();
                        }).Play();
                } else {
                    incrementAnimation?.Kill();
                    this.number.text = number.ToString();
                }
            }
            
            shownNumber = number;
        }

        /// <summary>
        /// Shows arbitrary text without changing shownNumber or stopping a running tween.
        /// </summary>
        public void SetText(string text) {
            holder.gameObject.SetActiveWithCheck(true);
            number.text = text;
        }
    }
}

/*
 * Animates one displayed digit by turning a rect edge-on around its Y axis, swapping the text at
 * that midpoint and turning it back. InitFlipper sets the timing and shows a starting digit
 * without animation. FlipToDigit then does either one slower flip straight to the target or a
 * chain of awaited flips through each intermediate digit. The running tween sits in one field, so
 * a new request can finish it first and OnDestroy can kill it.
 */
using DG.Tweening;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Time {
    public class DigitFlipper : MonoBehaviour {
        public RectTransform DigitRect;
        public TextMeshProUGUI DigitText;
        
        private float flipSequenceSpeed = 0.15f;
        private float singleFlipDurationMultiplier = 2f;
        
        private Sequence flipSequence;

        /// <summary>
        /// Changed inside the tween at the midpoint, not when a flip is requested.
        /// </summary>
        private int shownDigit;
        
        public enum DigitAnimationStyle {
            SingleFlip,
            EnumerateDown,
            EnumerateUp
        }

        public void InitFlipper(int startDigit, float flipSequenceSpeed, float singleFlipDurationMultiplier) {
            this.flipSequenceSpeed = flipSequenceSpeed;
            this.singleFlipDurationMultiplier = singleFlipDurationMultiplier;
            shownDigit = startDigit;
            DigitText.text = shownDigit.ToString();
            DigitRect.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
        }

        public async Task FlipToDigit(int targetDigit, DigitAnimationStyle animationStyle) {
            if (targetDigit == shownDigit) return;
            
            // Completing the running flip also fires its midpoint callback, so the face is settled
            // before the new flip starts.
            flipSequence?.Complete();
            
            if (animationStyle == DigitAnimationStyle.SingleFlip) {
                await AnimateToDigit(targetDigit, singleFlipDurationMultiplier);
            } else {
                var direction = animationStyle == DigitAnimationStyle.EnumerateUp ? 1 : -1;
                // Steps wrap past 9. For example, EnumerateUp from 8 to 1 flips to 9, then 0, then
                // 1, and stops when i reaches 11.
                for (int i = shownDigit; MathUtils.Mod(i, 10) != targetDigit; i += direction) {
                    var digit = MathUtils.Mod(i + direction, 10);
                    await AnimateToDigit(digit);
                }
            }
        }

        private async Task AnimateToDigit(int targetDigit, float durationMultiplier = 1f) {
            // With the defaults of 0.15 and a multiplier of 2, each half of a single flip lasts
            // 0.3 seconds, or 0.6 in total.
            flipSequence = DOTween.Sequence()
                .Append(DigitRect.DORotate(new Vector3(0, 90, 0), 1f * flipSequenceSpeed * durationMultiplier)
                    .SetEase(Ease.InSine))
                .AppendCallback(() => {
                    // The text is swapped while the rect stands at 90 degrees, edge-on.
                    DigitText.text = targetDigit.ToString();
                    shownDigit = targetDigit;
                })
                .Append(DigitRect.DORotate(new Vector3(0, 0, 0), 1f * flipSequenceSpeed * durationMultiplier)
                    .SetEase(Ease.OutSine))
                .OnComplete(() => {
                    flipSequence = null;
                });
            await flipSequence.AsyncWaitForCompletion();
        }

        void OnDestroy() {
            flipSequence?.Kill();
        }
    }
}

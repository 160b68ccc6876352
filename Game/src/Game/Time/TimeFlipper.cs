/*
 * Animates a six-digit HH:MM:SS flip clock. InitTimeFlipper sets every digit to a start time and
 * is meant to run before flipping. FlipToTime is a coroutine that drives FlipClockToTarget, an
 * async task, by waiting each frame until the task completes. It compares shownTime with
 * targetTime so that a sequence that did not finish can be completed before a new target is shown.
 */
using System.Collections;
using System.Threading.Tasks;
using Utils;
using UnityEngine;

namespace Game.Time
{
    public class TimeFlipper : MonoBehaviour
    {
        [Header("Clock digits")]
        public DigitFlipper HourTensDigit;
        public DigitFlipper HourSinglesDigit;
        public DigitFlipper MinuteTensDigit;
        public DigitFlipper MinuteSinglesDigit;
        public DigitFlipper SecondTensDigit;
        public DigitFlipper SecondSinglesDigit;

        /// <summary>
        /// Passed to each digit at init; it also sets the limit given to the final wait, 0.15 × 10
        /// × 1.2 = 1.8 seconds.
        /// </summary>
        private float flipSequenceSpeed = 0.15f;
        private float singleFlipDurationMultiplier = 3f;

        /// <summary>
        /// These two differ only while a flip sequence is under way or after one was cut short.
        /// </summary>
        private System.TimeSpan shownTime;
        private System.TimeSpan targetTime;

        public void InitTimeFlipper(System.TimeSpan startTime)
        {
            HourTensDigit.InitFlipper(MathUtils.GetDigit(startTime.Hours, 10), flipSequenceSpeed,
                singleFlipDurationMultiplier);
            HourSinglesDigit.InitFlipper(MathUtils.GetDigit(startTime.Hours, 1),
                flipSequenceSpeed, singleFlipDurationMultiplier);
            MinuteTensDigit.InitFlipper(MathUtils.GetDigit(startTime.Minutes, 10), flipSequenceSpeed,
                singleFlipDurationMultiplier);
            MinuteSinglesDigit.InitFlipper(MathUtils.GetDigit(startTime.Minutes, 1),
                flipSequenceSpeed, singleFlipDurationMultiplier);
            SecondTensDigit.InitFlipper(MathUtils.GetDigit(startTime.Seconds, 10), flipSequenceSpeed,
                singleFlipDurationMultiplier);
            SecondSinglesDigit.InitFlipper(MathUtils.GetDigit(startTime.Seconds, 1),
                flipSequenceSpeed, singleFlipDurationMultiplier);
            // Both set equal, so the first FlipToTime call needs no catch-up flip.
            shownTime = targetTime = startTime;
        }

        public IEnumerator FlipToTime(System.TimeSpan newTargetTime, bool randomStartTimes,
            DigitFlipper.DigitAnimationStyle animationStyle, System.TimeSpan? customStartTime = null)
        {
            // A custom start first sets the clock to that time with single flips, and the animated
            // flip then begins from there.
            if (customStartTime != null)
            {
                var singleFlip = FlipClockToTarget(customStartTime.Value, DigitFlipper.DigitAnimationStyle.SingleFlip,
                    false);
                yield return new WaitUntil(() => singleFlip.IsCompleted);
                shownTime = customStartTime.Value;
            }
            else
            {
                // A previous sequence that never reached its target is finished with single flips
                // before the new target is taken.
                if (shownTime != targetTime)
                {
                    StopAllCoroutines();
                    var singleFlip = FlipClockToTarget(targetTime, DigitFlipper.DigitAnimationStyle.SingleFlip,
                        false);
                    yield return new WaitUntil(() => singleFlip.IsCompleted);
                }
            }

            targetTime = newTargetTime;
            // Nothing to animate when the new target is already shown.
            if (targetTime == shownTime)
            {
                yield break;
            }

            var flipClockToTarget = FlipClockToTarget(targetTime, animationStyle, randomStartTimes);
            yield return new WaitUntil(() => flipClockToTarget.IsCompleted);

            // Set only once the task completes, so an interrupted run leaves shownTime at the old
            // value and the next call catches up.
            shownTime = targetTime;
        }

        private async Task FlipClockToTarget(System.TimeSpan targetTime,
            DigitFlipper.DigitAnimationStyle digitAnimationStyle, bool randomStartTimes)
        {
            // With random start times, each digit waits 0 to 0.5 seconds before it starts, so
            // across six digits the starts can spread over up to 3 seconds.
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }

            // Each flip task is started here without being awaited; all six run alongside each
            // other and are only awaited together at the end.
            var flipHourTens = HourTensDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Hours, 10), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }

            var flipHourSingles = HourSinglesDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Hours, 1), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }

            var flipMinuteTens = MinuteTensDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Minutes, 10),
                digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }

            var flipMinuteSingles =
                MinuteSinglesDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Minutes, 1), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }

            var flipSecondTens = SecondTensDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Seconds, 10),
                digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }

            var flipSecondSingles =
                SecondSinglesDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Seconds, 1), digitAnimationStyle);

            if (flipMinuteTens.IsFaulted)
                Debug.LogException(flipMinuteTens.Exception);

            // Completes once all six digit tasks are done, with flipSequenceSpeed × 10 × 1.2 = 1.8
            // seconds given as the time limit.
            await new WaitUntilWithTimeout(() =>
                flipHourTens.IsCompleted && flipHourSingles.IsCompleted && flipMinuteTens.IsCompleted &&
                flipMinuteSingles.IsCompleted && flipSecondTens.IsCompleted && flipSecondSingles.IsCompleted,
                flipSequenceSpeed * 10f * 1.2f, false);
        }
    }
}

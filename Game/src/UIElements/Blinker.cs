/*
 * Makes a UI element blink by swapping its colour between a highlight and its original colour on a
 * repeating coroutine. The target is either a Graphic or the legacy Colorable, and Colorable wins
 * when both are set. EnsureBlinking and EnsureNotBlinking use the isBlinking flag, so repeated
 * calls do nothing. OnEnable reloads the highlight colour from the shared colour profile, which
 * replaces any custom highlight set earlier.
 */
using System.Collections;
using Game.Board;
using Game.Context;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements
{
    public class Blinker : MonoBehaviour
    {
        [System.Obsolete("use TargetGraphic instead")]
        public Colorable Colorable;

        public Graphic TargetGraphic;
        public float Interval = .5f;

        private bool isBlinking;
        public bool IsBlinking => isBlinking;

        private Color highlightColor;
        private Colors colors;
        private Color defaultColor;


        private void OnEnable()
        {
            colors = Ctx.Deps.Colors;
            highlightColor = colors.HighlightedColor;
        }

        private IEnumerator Blink()
        {
            if (TargetGraphic == null)
            {
                yield return null;
            }

            while (true)
            {
                // When the graphic is already highlighted, it shows the default colour for one
                // interval and then goes back to the highlight. With an Interval of 0.5, one full
                // blink takes one second.
                if (TargetGraphic.color == highlightColor)
                {
                    TargetGraphic.color = defaultColor;
                    yield return new WaitForSeconds(Interval);
                }

                TargetGraphic.color = highlightColor;
                yield return new WaitForSeconds(Interval);
            }
        }

        private IEnumerator BlinkColorable()
        {
            while (true)
            {
                if (Colorable.CurrentColor == Colorable.AlternativeColor)
                {
                    Colorable.CurrentColor = Colorable.DefaultColor;
                    yield return new WaitForSeconds(Interval);
                }

                Colorable.CurrentColor = Colorable.AlternativeColor;
                yield return new WaitForSeconds(Interval);
            }
        }

        public void EnsureBlinking(Color highlightColor)
        {
            if (isBlinking) return;
            // The custom highlight is stored only when blinking is not already running.
            this.highlightColor = highlightColor;
            EnsureBlinking();
        }

        public void EnsureBlinking()
        {
            // Coroutines cannot start on an inactive object. Returning here leaves isBlinking
            // false, so a later call can try again.
            if (isBlinking || !gameObject.activeInHierarchy) return;

            StopAllCoroutines();

            // Records the colour before blinking starts, as the colour to restore later. It must
            // be read before the coroutine changes it.
            if (TargetGraphic != null) defaultColor = TargetGraphic.color;
            if (Colorable != null)
            {
                StartCoroutine(BlinkColorable());
            }
            else if (TargetGraphic != null)
            {
                StartCoroutine(Blink());
            }

            isBlinking = true;
        }

        public void EnsureNotBlinking()
        {
            if (!isBlinking) return;

            // Coroutines are stopped before the colour is restored, so a pending blink step cannot
            // overwrite the restored colour.
            StopAllCoroutines();

            isBlinking = false;
            if (Colorable != null)
            {
                Colorable.CurrentColor = Colorable.DefaultColor;
            }
            else if (TargetGraphic != null)
            {
                TargetGraphic.color = defaultColor;
            }
        }
    }
}

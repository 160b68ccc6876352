/*
 * Each time the legend is enabled, it refreshes its four color swatches from the shared color
 * settings. Color changes made while it was hidden therefore show when it reopens.
 */
using Game.Context;
using UnityEngine;

namespace Game.Hud
{
    public class TimelineLegend : MonoBehaviour
    {
        public ColorPickerPreview BlinkingColor;
        public ColorPickerPreview StoppingColor;
        public ColorPickerPreview PassingColor;
        public ColorPickerPreview PastColor;

        private void OnEnable()
        {
            BlinkingColor.UpdateColor(Ctx.Deps.Colors.TimelineBlinkingColor);
            StoppingColor.UpdateColor(Ctx.Deps.Colors.TimelineStoppingColor);
            PassingColor.UpdateColor(Ctx.Deps.Colors.TimelinePassingColor);
            PastColor.UpdateColor(Ctx.Deps.Colors.TimelinePastColor);
        }
    }
}

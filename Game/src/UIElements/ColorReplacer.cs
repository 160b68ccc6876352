/*
 * Tints a UI Selectable's five interaction states with theme colors from the global context,
 * letting each state be pinned to its own color instead. UpdateColors runs on Awake and after
 * every public override or clear call. It refreshes each non-overridden field from the theme, then
 * ApplyColors pushes all five fields to the target. The color fields also store override values,
 * so clearing a flag lets the next update replace that value.
 */
using Game;
using Game.Configuration;
using UnityEngine;
using UnityEngine.UI;
using Context = Game.Context;


namespace UIElements
{
    /// <summary>
    /// Awake also runs in the editor, so the target previews theme colors without play mode, and
    /// Context.Ctx is read there too.
    /// </summary>
    [ExecuteInEditMode]
    public class ColorReplacer : MonoBehaviour
    {
        [SerializeField]
        Selectable elementToChangeColorsOn;
        [SerializeField]
        ColorsProfile defaultColors;

        /// <summary>
        /// While a flag is true, UpdateColors leaves the matching color field below untouched.
        /// </summary>
        [SerializeField]
        bool overrideNormalColor;
        [SerializeField]
        bool overrideHighlightedColor;
        [SerializeField]
        bool overridePressedColor;
        [SerializeField]
        bool overrideSelectedColor;
        [SerializeField]
        bool overrideDisabledColor;

        [SerializeField]
        Color normalColor;
        [SerializeField]
        Color highlightedColor;
        [SerializeField]
        Color pressedColor;
        [SerializeField]
        Color selectedColor;
        [SerializeField]
        Color disabledColor;

        void Awake()
        {
            UpdateColors();
        }

        /// <summary>
        /// Example: with only overridePressedColor true and pressedColor red, pressed stays red
        /// while the other four take theme colors; selected reuses the highlight theme color.
        /// </summary>
        void UpdateColors()
        {
            if (!overrideNormalColor) 
                normalColor = Context.Ctx.Deps.Colors.SurfaceContentColor; 

            if(!overrideHighlightedColor)
                highlightedColor = Context.Ctx.Deps.Colors.ContentHighlightColor;

            if (!overridePressedColor)
                pressedColor = Context.Ctx.Deps.Colors.ContentPressedColor;

            if (!overrideSelectedColor)
                selectedColor = Context.Ctx.Deps.Colors.ContentHighlightColor;

            if (!overrideDisabledColor)
                disabledColor = Context.Ctx.Deps.Colors.ContentDisabledColor;

            ApplyColors();
        }

        void ApplyColors()
        {
            // With no target, the fields are still refreshed but nothing is applied.
            if (elementToChangeColorsOn == null) 
                return;
            
            // The whole ColorBlock is replaced, so fadeDuration is zero rather than kept from the
            // target.
            ColorBlock block = new ColorBlock()
            {
                normalColor = this.normalColor,
                highlightedColor = this.highlightedColor,
                pressedColor = this.pressedColor,
                selectedColor = this.selectedColor,
                disabledColor = this.disabledColor,
                colorMultiplier = 1
            };

            elementToChangeColorsOn.colors = block;
        }

        /// <summary>
        /// The old normal color is replaced by the theme color during UpdateColors.
        /// </summary>
        public void ClearOverrideNormalColor()
        {
            overrideNormalColor = false;
            UpdateColors();
        }

        public void OverrideNormalColor(Color overrideColor)
        {
            // The flag is set first so UpdateColors keeps overrideColor instead of the theme
            // color.
            overrideNormalColor = true;
            normalColor = overrideColor;
            UpdateColors();
        }

        public void ClearOverrideHighlightedColor()
        {
            overrideHighlightedColor = false;
            UpdateColors();
        }

        public void OverrideHighlightedColor(Color overrideColor)
        {
            overrideHighlightedColor = true;
            highlightedColor = overrideColor;
            UpdateColors();
        }

        public void ClearOverridePressedColor()
        {
            overridePressedColor = false;
            UpdateColors();
        }

        public void OverridePressedColor(Color overrideColor)
        {
            overridePressedColor = true;
            pressedColor = overrideColor;
            UpdateColors();
        }

        public void ClearOverrideSelectedColor()
        {
            overrideSelectedColor = false;
            UpdateColors();
        }

        public void OverrideSelectedColor(Color overrideColor)
        {
            overrideSelectedColor = true;
            selectedColor = overrideColor;
            UpdateColors();
        }

        public void ClearOverrideDisabledColor()
        {
            overrideDisabledColor = false;
            UpdateColors();
        }

        /// <summary>
        /// As with the other states, the new color reaches the target at once because UpdateColors
        /// ends by applying the block.
        /// </summary>
        public void OverrideDisabledColor(Color overrideColor)
        {
            overrideDisabledColor = true;
            disabledColor = overrideColor;
            UpdateColors();
        }
    }
}

/*
 * Enums shared by custom buttons: the visual style, the interaction state, the corner for a
 * keybind hint, and where a label shows, if anywhere.
 */
using static UIElements.KeybindIcons;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UIElements
{
    public enum NormalButtonType
    {
        Solid,
        Icon,
        Checkbox,
        Flat,
        Game
    }

    /// <summary>
    /// DisabledPressed and PressedHighlighted each fold a pair of conditions into a single value.
    /// </summary>
    public enum CustomButtonState
    {
        Disabled,
        DisabledPressed,
        Default,
        Highlighted,
        Pressed,
        PressedHighlighted
    }

    public enum KeybindHintLocation
    {
        TopRight,
        BottomRight,
        TopLeft,
        BottomLeft
    }

    public enum LabelVisibilityState
    {
        Hidden,
        Top, 
        Bottom,
        Right,
        Left
    }
}

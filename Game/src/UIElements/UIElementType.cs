/*
 * Kinds of UI element, from buttons and map items to event-only ones.
 */
using UnityEngine;

namespace UIElements
{
    public enum UIElementType
    {
        CustomButton,
        SortingButton,
        MapItem,
        TextButton,
        EventsOnly,
        ObjectButton
    }
}

/*
 * Three sort states for sorting: unsorted, ascending or descending.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UIElements;
using Utils;
using Image = UnityEngine.UI.Image;

namespace UIElements
{
    public enum SortState
    {
        /// <summary>
        /// None is the first member, so it is the default value of a SortState.
        /// </summary>
        None,
        Ascending,
        Descending
    }
}

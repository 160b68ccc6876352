/*
 * Contract for UI items whose colour can change: a settable current colour alongside fixed default
 * and alternative colours.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;
using Utils;
using Image = UnityEngine.UI.Image;

namespace UIElements
{
    public interface Colorable
    {
        /// <summary>
        /// This is the only settable member; the default and alternative colours are read-only.
        /// </summary>
        public Color CurrentColor { get; set; }

        public Color DefaultColor { get; }

        public Color AlternativeColor { get; }
    }
}

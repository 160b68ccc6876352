/*
 * Serializable pair of localized text and localized sprite for one dropdown entry.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using System;

namespace UIElements
{
    [System.Serializable]
    public class LocalizedDropdownOption
    {
        public Utils.CachedLocalizedString text;
        public LocalizedSprite sprite;
    }
}

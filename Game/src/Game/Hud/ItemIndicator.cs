/*
 * Shows the name of one selected item from a list, with dot markers on each side for the items
 * before and after it. SetupIndicator replaces the list, and SetIndicatedItem updates the name and
 * creates or destroys dots until each side's child count matches. While the component is enabled,
 * the name is refilled whenever the locale changes. Rich-text tags are stripped from it, and it is
 * blanked when HideItemName is set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game.Context;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using Utils;
using TMPro;

namespace Game.Hud
{
    [Obsolete("Not used after new building bottom bar design")]
    public class ItemIndicator : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Image indicatedItemBackground;
        [SerializeField] private RectTransform indicatedItemRect;
        [SerializeField] private RectTransform itemNameRect;
        // keep the reference because otherwise the event will be removed after the first localized string lookup                
        [SerializeField] private LocalizeStringEvent localizedItemName;
        [SerializeField] private TextMeshProUGUI itemName;
        [SerializeField] private Transform dotsLocationRight;
        [SerializeField] private Transform dotsLocationLeft;
        [SerializeField] private GameObject dotPrefab;

        [SerializeField] private bool hideItemName;
        
        /// <summary>
        /// Item2 is passed along with Item1's cached string to FillLocalizedString.
        /// </summary>
        private List<Tuple<CachedLocalizedString, string>> items = new();
        /// <summary>
        /// -1 means no item is selected, and UpdateItemLocalization does nothing then.
        /// </summary>
        private int currentItemIndex = -1;

        public bool HideItemName
        {
            get => hideItemName;
            set
            {
                if(value == hideItemName) return;
                hideItemName = value;

                // The locale argument is never read, so null is passed to refresh the text.
                UpdateItemLocalization(null);
            }
        }

        private void OnEnable()
        {
            Ctx.Deps.EventManager.LocalizationChanged += UpdateItemLocalization;
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.LocalizationChanged -= UpdateItemLocalization;
        }

        public void SetupIndicator(List<Tuple<CachedLocalizedString,string>> items, int selectedItemIndex)
        {
            this.items = items;

            // Without this reset, selecting the same index in a new list would hit
            // SetIndicatedItem's early return and leave the old name and dots.
            currentItemIndex = -1;
            SetIndicatedItem(selectedItemIndex);
        }

        private void UpdateItemLocalization(Locale locale)
        {
            if (currentItemIndex < 0)
                return;

            if (hideItemName)
            {
                itemName.text = string.Empty;
                return;
            }

            items[currentItemIndex].Item1.FillLocalizedString(text =>
            {
                // The non-greedy pattern removes each tag on its own, so "<b>Coal</b>" becomes
                // "Coal".
                itemName.text = Regex.Replace(text, "<.*?>", string.Empty);
            }, items[currentItemIndex].Item2);
        }

        public void SetIndicatedItem(int index)
        {
            // An empty list leaves the name and dots as they were.
            if (items.Count == 0 || currentItemIndex == index)
            {
                return;
            }

            currentItemIndex = index;

            UpdateItemLocalization(null);

            // With 5 items and index 1, 3 items come after the current one.
            var itemsAfterCurrent = items.Count - (currentItemIndex + 1);

            // handle the right dots
            var diffLeft = itemsAfterCurrent - dotsLocationRight.childCount;
            // The right side should end with itemsAfterCurrent dots, so dots are added or removed
            // to match.
            if (diffLeft > 0)
            {                
                for (int i = 0; i < diffLeft; i++)
                {
                    GameObject.Instantiate(dotPrefab, dotsLocationRight);
                }
            }
            else if (diffLeft < 0)
            {
                // Unity defers Destroy to the end of the frame, so the indices do not shift inside
                // the loop, and this removes the first -diffLeft children.
                for (int i = 0; i < -diffLeft; i++)
                {
                    GameObject.Destroy(dotsLocationRight.GetChild(i).gameObject);                    
                }
            }

            // handle the left dots
            var diffRight = (currentItemIndex == items.Count ? 0 : items.Count - itemsAfterCurrent - 1) - dotsLocationLeft.childCount;
            // The target left count works out to currentItemIndex. With 5 items and index 1, that
            // is 5 - 3 - 1 = 1 dot.
            if (diffRight > 0)
            {                

                for (int i = 0; i < diffRight; i++)
                {
                    GameObject.Instantiate(dotPrefab, dotsLocationLeft);
                }
            }
            else if (diffRight < 0)
            {
                for (int i = 0; i < -diffRight; i++)
                {
                    GameObject.Destroy(dotsLocationLeft.GetChild(i).gameObject);
                }
            }
        }
    }
}

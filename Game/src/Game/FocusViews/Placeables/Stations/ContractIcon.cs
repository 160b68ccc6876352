/*
 * Sets up one contract-type badge from three flags: whether the station serves that contract type,
 * whether the matching office exists, and whether the game is in the editor. Init shows or hides
 * the not-served, locked and warning markers, fills the tooltip from localized strings and dims
 * the badge.
 */
using System;
using Game.Hud;
using TMPro;
using Game.Hud.Elements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.FocusViews.Placeables.Stations
{
    public class ContractIcon : MonoBehaviour
    {
        [SerializeField]
        private UnlockedByResearch unlockedByResearch;
        [Header("icons")]
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image border;
        [SerializeField]
        private TextMeshProUGUI icon;
        [SerializeField]
        private GameObject lockedIcon;
        [SerializeField]
        private GameObject warningIcon;
        [SerializeField]
        private GameObject notServedIcon;
        
        [Space]
        [SerializeField]
        private Tooltip tooltip;
        [SerializeField]
        private CachedLocalizedString lsContractType;
        [SerializeField]
        private CachedLocalizedString lsNotServed;

        public void Init(bool isServed, bool officeBuilt, bool inEditor)
        {
            var isLocked = false;
            // The not-served marker stays hidden in the editor, even for a type the station does
            // not serve.
            notServedIcon.SetActive(!isServed && !inEditor);
            if(isServed)
            {
                lsContractType.FillLocalizedStringOnce(s =>
                {
                    tooltip.Text = s;
                }, Array.Empty<object>());
                // The lock applies only while a research component is assigned and enabled;
                // otherwise isLocked stays false.
                if(unlockedByResearch != null && unlockedByResearch.enabled)
                    isLocked = !unlockedByResearch.Unlocked;
                lockedIcon.SetActive(isLocked);
                // The warning appears only for a served, unlocked type whose office is missing,
                // and never in the editor.
                warningIcon.SetActive(!isLocked && !officeBuilt && !inEditor);
            }
            else
            {
                // The served branch reads the lock state only while this component is enabled.
                if (unlockedByResearch != null)
                    unlockedByResearch.enabled = false;
                lockedIcon.SetActive(false);
                warningIcon.SetActive(false);

                var trainType = string.Empty;
                lsContractType.FillLocalizedStringOnce(s => { trainType = s; }, Array.Empty<object>());
                var notServed = string.Empty;
                lsNotServed.FillLocalizedStringOnce(s => { notServed = s; }, Array.Empty<object>());
                // The tooltip joins the contract-type text and the not-served text with a blank
                // line between them.
                tooltip.Text = trainType + "\n\n" + notServed;
            }

            // Dimming sets alpha to 0.3 on all three graphics and keeps their RGB. A served,
            // unlocked badge outside the editor gets alpha 1, while the same badge in the editor
            // gets 0.3.
            var isDimmed = (isLocked || !isServed) | inEditor;
            icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, isDimmed ? 0.3f : 1f);
            border.color = new Color(border.color.r, border.color.g, border.color.b, isDimmed ? 0.3f : 1f);
            background.color = new Color(background.color.r, background.color.g, background.color.b,
                isDimmed ? 0.3f : 1f);
        }

    }
}

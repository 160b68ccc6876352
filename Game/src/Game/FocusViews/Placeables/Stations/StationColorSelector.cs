/*
 * Builds a row of colour options, one for each entry in the station colour pool, and marks the
 * selected one. SetupColorOptions rebuilds the row and gives each option its pool index and the
 * shared callback; SelectColor later moves the highlight.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Placeables.Stations
{
    public class StationColorSelector : MonoBehaviour
    {
        [SerializeField]
        private StationColorSelectorOption stationColorOptionPrefab;
        [SerializeField]
        private RectTransform optionsLocation;
        private List<StationColorSelectorOption> shownColors = new List<StationColorSelectorOption>();

        public void SetupColorOptions(int selectedColorIndex, Action<int> OnColorSelectedCallback)
        {
            // Clears the list and the children under the options container before rebuilding, so
            // repeated calls do not stack options.
            shownColors.Clear();
            optionsLocation.DestroyChildren();
            for (int i = 0; i < Ctx.Deps.Colors.StationColorPool.Length; i++)
            {
                var option = Instantiate(stationColorOptionPrefab, optionsLocation);
                shownColors.Add(option);
                option.SetColor(Ctx.Deps.Colors.StationColorPool[i], OnColorSelectedCallback, i);
                // An index outside the pool leaves every option unselected.
                if (i == selectedColorIndex)
                    option.Select();
            }
        }

        public void SelectColor(int stationColorIndex)
        {
            // A mismatch, for example before any setup, logs a warning and leaves the highlight
            // unchanged.
            if (shownColors.Count != Ctx.Deps.Colors.StationColorPool.Length)
            {
                Debug.LogWarning("number of shown colors does not match station color pool");
                return;
            }
            // Selects only the matching option and deselects all others; an out-of-range index
            // deselects every option.
            for (int i = 0; i < shownColors.Count; i++)
            {
                if (i == stationColorIndex)
                    shownColors[i].Select();
                else
                    shownColors[i].Deselect();
            }
        }
    }
}

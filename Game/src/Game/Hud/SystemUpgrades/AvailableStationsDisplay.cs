/*
 * Draws one icon per buildable station, up to 30, colouring each as active, available or locked
 * from the station repository and the researched station allowance. UpdateDisplay recomputes
 * everything on each call and reuses a pool of instantiated icons, growing or shrinking it to
 * match. When there are more than 30 stations, the last icons fade out and a count label shows
 * active over total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Utils;
using TMPro;
using UnityEngine;

namespace Game.Hud.SystemUpgrades
{
    public class AvailableStationsDisplay : MonoBehaviour
    {
        [SerializeField]
        private RectTransform iconsContainer;

        [SerializeField]
        private TextMeshProUGUI count;

        [SerializeField]
        private TextMeshProUGUI iconPrefab;

        private const string lockedStationIconCode = "\uF30D";
        private const string availableStationIconCode = "\uE027";

        /// <summary>
        /// Icon pool kept across calls; after each UpdateDisplay its length equals maxStationCount.
        /// </summary>
        private List<TextMeshProUGUI> stationIcons = new List<TextMeshProUGUI>();

        public void UpdateDisplay()
        {
            // Stations with a plain sign are excluded from every count below.
            var buildableStations = Ctx.Deps.StationRepository.GetStations().ToList()
                .FindAll(station => !station.StationSign.PlainSign);
            var usedStationCount = buildableStations.Count;
            var maxStationCount = Math.Min(usedStationCount, 30);
            var activeStationCount = buildableStations.Count(station => station.Active);
            // Slots beyond the researched allowance are locked, floored at zero. E.g. 12 stations,
            // 5 active, allowance 8: max 12, locked 4, available 3, so icons 0–4 are highlighted,
            // 5–7 default and 8–11 locked. If active exceeds the allowance, available goes
            // negative and the middle band is empty.
            var lockedStationCount = Math.Max(
                maxStationCount - Ctx.Deps.ResearchController.ResearchedValue(ResearchController.Research.StationCount),
                0);
            var availableStationCount = maxStationCount - activeStationCount - lockedStationCount;

            var iconCount = stationIcons.Count;

            if (iconCount < maxStationCount)
            {
                var newIconCount = maxStationCount - iconCount;
                for (var i = 0; i < newIconCount; i++)
                {
                    var newIcon = Instantiate(iconPrefab, iconsContainer);
                    stationIcons.Add(newIcon);
                }
            }
            else if (iconCount > maxStationCount)
            {
                var excessIconCount = iconCount - maxStationCount;
                for (var i = 0; i < excessIconCount; i++)
                {
                    // Removing from the front is harmless because every remaining icon is restyled
                    // below.
                    Destroy(stationIcons[0].gameObject);
                    stationIcons.RemoveAt(0);
                }
            }

            for (var i = 0; i < maxStationCount; i++)
            {
                if (i < activeStationCount)
                {
                    stationIcons[i].color = Ctx.Deps.Colors.ContentHighlightColor;
                    stationIcons[i].text = availableStationIconCode;
                }
                else if (i < activeStationCount + availableStationCount)
                {
                    stationIcons[i].color = Ctx.Deps.Colors.ContentDefaultColor;
                    stationIcons[i].text = availableStationIconCode;
                }
                else
                {
                    stationIcons[i].color = Ctx.Deps.Colors.ContentDisabledColor;
                    stationIcons[i].text = lockedStationIconCode;
                }
            }

            if (usedStationCount > maxStationCount)
            {
                // Fades up to four trailing icons. With max 30, i runs 26 to 29 and scales the
                // current alpha by 4/5, 3/5, 2/5 and 1/5.
                var fadeIconCount = Math.Min(4, maxStationCount);

                for (var i = maxStationCount - fadeIconCount; i < maxStationCount; i++)
                {
                    var color = stationIcons[i].color;
                    var alpha = ((maxStationCount - i) / (fadeIconCount + 1f)) * color.a;
                    stationIcons[i].color = new Color(color.r, color.g, color.b, alpha);
                }

                count.gameObject.SetActive(true);
		count.text = $"{activeStationCount} / {usedStationCount}";
                // New icons are appended as the container's last children, so the label is moved
                // to the last index again to stay after them.
                count.transform.SetSiblingIndex(iconsContainer.childCount - 1);
            }
            else
            {
                count.gameObject.SetActive(false);
            }
        }
    }
}

/*
 * Shows a discount banner whose settings come from a downloaded live config, requested each time
 * the view is shown. The config supplies three lines in order: an integer discount value, a start
 * date and an end date. Once they parse, the value and end texts are localized.
 * RefreshUiVisibility then turns the controlled elements on or hides the view, and each UI update
 * repeats that check. Download or parse failures are only logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Controller;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud {
    public class DiscountInfo : AbstractUiView {
        [SerializeField] private GameObject[] controlledElements;
        [SerializeField] private TextMeshProUGUI discountValueText, discountEndText;
        [SerializeField] private CachedLocalizedString lsDiscountValue;
        [SerializeField] private CachedLocalizedString lsDiscountEnd;
        
        private int? discountValue;
        private DateTime? discountStart;
        private DateTime? discountEnd;

        protected override void OnShow() {
            StartCoroutine(Refresh());
        }

        protected override void OnUiUpdate() {
            RefreshUiVisibility();
        }

        private IEnumerator Refresh() {
            yield return NetworkingUtils.DownloadLiveConfig(
                "https://config.example/ingame-discount/",
                OnSuccess,
                OnError,
                OnNotFound);
        }

        /// <summary>
        /// Lines past the third are ignored. A failure at any step logs and returns, so fields
        /// parsed earlier keep their values; discountValue is stored before either date is parsed.
        /// </summary>
        private void OnSuccess(IList<string> configLines) {
            if (configLines.Count < 3) {
                Debug.LogError($"Error parsing discount. Invalid number of config lines {configLines.Count}");
                return;
            }

            if (!int.TryParse(configLines[0], out int discountIntValue)) {
                Debug.LogError("Error parsing discount. Invalid format for discount " + configLines[0] + ".");
                return;
            }
            discountValue = discountIntValue;

            // A value of zero or less skips date parsing. The visibility check then hides the view
            // only if dates were stored by an earlier download; otherwise it returns at its null
            // check.
            if (discountValue <= 0) {
                RefreshUiVisibility();
                return;
            }

            try {
                discountStart = DateTime.Parse(configLines[1]);
            }
            catch (Exception ex) {
                Debug.LogError($"Error parsing discountStart {configLines[1]}, cause: {ex}");
                return;
            }
            try {
                discountEnd = DateTime.Parse(configLines[2]);
                // The remaining-time text is built once here against the current time; OnUiUpdate
                // does not rebuild it.
                Deps.LocalizationController.LocalizeEndsIn(discountEnd.Value, DateTime.Now, s1 => {
                    lsDiscountEnd.FillLocalizedString(s2 => discountEndText.text = s2, s1);
                });
            }
            catch (Exception ex) {
                Debug.LogError($"Error parsing discountEnd {configLines[2]}, cause: {ex}");
                return;
            }

            lsDiscountValue.FillLocalizedString(s => discountValueText.text = s, discountValue);
            RefreshUiVisibility();
        }

        /// <summary>
        /// Nothing happens until all three fields are set. Expiry is checked before the start time,
        /// so a discount that has ended hides the view even if its start is also in the future. A
        /// discount that has not started yet leaves the elements as they are. Example: value 20,
        /// start tomorrow → returns. This method only ever activates the elements; turning them off
        /// happens through Hide.
        /// </summary>
        private void RefreshUiVisibility() {
            if (discountStart == null || discountEnd == null || discountValue == null) {
                return;
            }
            if (discountValue <= 0 || discountEnd < DateTime.Now) { // discount was turned off or has expired
                Hide();
                return;
            }
            if (discountStart > DateTime.Now) {
                return;
            }   

            controlledElements.ForEach(e => e.SetActiveWithCheck(true));
        }

        private void OnError(string error) {
            Debug.LogError("Unable to retrieve discount. Reason: " + error);
        }

        private void OnNotFound() {
            Debug.LogError("Unable to retrieve discount. Content not found");
        }
    }
}

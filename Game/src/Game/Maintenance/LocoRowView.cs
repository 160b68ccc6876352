/*
 * Fills one depot row for either a parked loco or a free slot by switching which buttons are
 * visible and wiring their click handlers. Every serialized reference is checked for null, so a
 * row without some of the buttons still binds.
 */
using System;
using Game.Hud;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Maintenance
{
    /// <summary>
    /// One row of the maintenance depot panel: a parked service loco with sell and dispatch
    /// buttons, or an empty slot with a buy button.
    /// </summary>
    public class LocoRowView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private Button sellButton;
        [SerializeField] private Button dispatchButton;
        [SerializeField] private Button buyButton;
        [SerializeField] private Tooltip buyTooltip;

        /// <summary>
        /// Shows sell and dispatch and hides buy. Each handler receives this row's train uuid
        /// through the lambda's capture.
        /// </summary>
        public void Bind(string trainUuid, string reportingNumber, Action<string> onSell, Action<string> onDispatch)
        {
            if (nameText != null)
            {
                nameText.text = reportingNumber;
            }

            SetActive(sellButton, true);
            SetActive(dispatchButton, true);
            SetActive(buyButton, false);
            sellButton?.onClick.AddListener(() => onSell(trainUuid));
            dispatchButton?.onClick.AddListener(() => onDispatch(trainUuid));
        }

        /// <summary>
        /// Shows only the buy button. Its tooltip and interactable state come from the caller, so a
        /// slot the player cannot afford can still explain why.
        /// </summary>
        public void BindEmpty(string tooltip, bool interactable, Action onBuy)
        {
            if (nameText != null)
            {
                nameText.text = string.Empty;
            }

            SetActive(sellButton, false);
            SetActive(dispatchButton, false);
            SetActive(buyButton, true);
            if (buyTooltip != null)
            {
                buyTooltip.Text = tooltip;
            }

            if (buyButton != null)
            {
                buyButton.interactable = interactable;
                // onBuy is called without arguments because an empty slot has no train.
                buyButton.onClick.AddListener(() => onBuy());
            }
        }

        /// <summary>
        /// Lets the panel disable dispatch later without binding the row again.
        /// </summary>
        public void SetDispatchInteractable(bool interactable)
        {
            if (dispatchButton != null)
            {
                dispatchButton.interactable = interactable;
            }
        }

        private static void SetActive(Button button, bool active)
        {
            if (button != null)
            {
                button.gameObject.SetActive(active);
            }
        }
    }
}

/*
 * Keeps the happy-passengers option in the game settings in step with DLC ownership and the
 * checkbox, re-applying everything every frame in Update. Owners see the checkbox and its label;
 * when it is on, the label is highlighted and yellow faces and a yellow border appear, and when it
 * is off, black faces appear. Players without the DLC see only the buy background and the get-DLC
 * text.
 */
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.MainMenu.Pages
{
    public class GameSettingsHappyPassengers : MonoBehaviour
    {
        [SerializeField] private GameObject blackFacesBackground;
        [SerializeField] private GameObject yellowFacesBackground;
        [SerializeField] private GameObject yellowBorder;
        [SerializeField] private GameObject buyBackground;
        [SerializeField] private GameObject clickToGetDlcText;
        [SerializeField] private TextMeshProUGUI enableHappyPassengersText;
        [SerializeField] private CustomCheckbox enableHappyPassengersCheckbox;

        /// <summary>
        /// Ownership is checked every frame, so a DLC acquired while the page is open takes effect
        /// without reopening it.
        /// </summary>
        void Update()
        {
            if (Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers))
            {
                buyBackground.SetActiveWithCheck(false);
                clickToGetDlcText.SetActiveWithCheck(false);
                enableHappyPassengersText.gameObject.SetActiveWithCheck(true);
                enableHappyPassengersText.color = enableHappyPassengersCheckbox.IsOn
                                                      ? Ctx.Deps.Colors.ContentHighlightColor
                                                      : Ctx.Deps.Colors.ContentDefaultColor;
                enableHappyPassengersCheckbox.gameObject.SetActiveWithCheck(true);
                blackFacesBackground.SetActiveWithCheck(!enableHappyPassengersCheckbox.IsOn);
                yellowFacesBackground.SetActiveWithCheck(enableHappyPassengersCheckbox.IsOn);
                yellowBorder.SetActiveWithCheck(enableHappyPassengersCheckbox.IsOn);
            }
            else
            {
                buyBackground.SetActiveWithCheck(true);
                clickToGetDlcText.SetActiveWithCheck(true);
                blackFacesBackground.SetActiveWithCheck(false);
                yellowFacesBackground.SetActiveWithCheck(false);
                yellowBorder.SetActiveWithCheck(false);
                enableHappyPassengersText.gameObject.SetActiveWithCheck(false);
                enableHappyPassengersCheckbox.gameObject.SetActiveWithCheck(false);
            }
        }
    }
}

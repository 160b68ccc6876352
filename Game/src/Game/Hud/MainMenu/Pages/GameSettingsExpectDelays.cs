/*
 * Every frame, switches the settings card between a prompt to get the DLC and the live checkbox
 * row, depending on whether the DLC is owned, and highlights the label and border while the
 * checkbox is on.
 */
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.MainMenu.Pages
{
    public class GameSettingsExpectDelays : MonoBehaviour
    {
        [SerializeField] private GameObject defaultBackground;
        [SerializeField] private GameObject enabledBorder;
        [SerializeField] private GameObject clickToGetDlcText;
        [SerializeField] private TextMeshProUGUI enableExpectDelaysText;
        [SerializeField] private CustomCheckbox enableExpectDelaysCheckbox;

        private void Update()
        {
            // Ownership is checked again on every Update rather than cached, so the card follows
            // any change in ownership while the page stays open.
            bool isOwned = Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays);
            clickToGetDlcText.SetActiveWithCheck(!isOwned);

            if (isOwned)
            {
                enabledBorder.SetActiveWithCheck(enableExpectDelaysCheckbox.IsOn);

                enableExpectDelaysText.gameObject.SetActiveWithCheck(true);
                enableExpectDelaysText.color = enableExpectDelaysCheckbox.IsOn ? Ctx.Deps.Colors.ContentHighlightColor : Ctx.Deps.Colors.ContentDefaultColor;
                enableExpectDelaysCheckbox.gameObject.SetActiveWithCheck(true);
            }
            else
            {
                // When not owned, the border is forced off even if the hidden checkbox is still
                // on.
                enabledBorder.SetActiveWithCheck(false);
                enableExpectDelaysText.gameObject.SetActiveWithCheck(false);
                enableExpectDelaysCheckbox.gameObject.SetActiveWithCheck(false);
            }
        }
    }
}

/*
 * Sets a status icon's look from a TransportDemandStatus. The zero status hides the background and
 * uses the dotted border sprite, and any other status shows the background with the plain border.
 * For every status, the text, the border colour and the background colour come from the demand
 * controller.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using TMPro;

namespace Game.TransportDemand
{
    public class TransportDemandStatusIcon : MonoBehaviour
    {
        [SerializeField] Image iconBorder;
        [SerializeField] Image iconBackground;
        [SerializeField] TextMeshProUGUI iconText;
        [Space]
        [SerializeField]
        Sprite dottedCircleBorder;
        [SerializeField] Sprite defaultCircleBorder;

        public void SetStatus(TransportDemandStatus status)
        {
            switch (status)
            {
                // default(TransportDemandStatus) is the enum's zero value, matched whatever member
                // name it has.
                case default(TransportDemandStatus):
                    iconBackground.gameObject.SetActiveWithCheck(false);
                    iconBorder.sprite = dottedCircleBorder;
                    break;
                default:
                    iconBackground.gameObject.SetActiveWithCheck(true);
                    iconBorder.sprite = defaultCircleBorder;
                    break;
            }
            iconText.text = TransportDemandsController.GetIconCode(status);
            iconBorder.color = Ctx.Deps.TransportDemandsController.GetIconColor(status);
            iconBackground.color = Ctx.Deps.TransportDemandsController.GetIconColor(status, background : true);
        }
    }
}

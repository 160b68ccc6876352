/*
 * Fills a UI contract badge from a Contract: the background takes the contract colour, the border
 * that colour plus the shared hover adjustment, and the glyph and tooltip text come from
 * TrainTypeConfig for the contract's train type.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Contract;
using TMPro;
using Game.Context;
using Game.Hud;

namespace Game.GameIcons
{
    public class ContractTypeIcon : MonoBehaviour
    {
        [SerializeField] private Image border = null;
        [SerializeField] private Image background = null;
        [SerializeField] private TextMeshProUGUI icon = null;
        [SerializeField] private Tooltip contractTypeTooltip = null;

        public void Init(Contract.Contract contract)
        {
            background.color = contract.Color;
            border.color = contract.Color + Ctx.Deps.Colors.HoverColorAdjustment;
            icon.text = TrainTypeConfig.Icon(contract.TrainType);
            contractTypeTooltip.Text = TrainTypeConfig.Name(contract.TrainType);
        }
    }
}

/*
 * Shows one train vehicle's icon and a popup list of choices: hovering shows the list, and a click
 * pins it open until the next click. A choice or a delete is reported to the ContractEditorView
 * found among the parents, using this object's sibling index minus one as the vehicle index.
 */
using System.Collections.Generic;
using Game.Hud.InGame.InfoPanel.Variants;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud.InGame.InfoPanel
{
    public class TrainVehicleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private GameObject vehiclesList;
        [SerializeField] private NormalButton vehicleButton;
        [SerializeField] private List<string> vehicleIcons;

        private bool isClicked;

        private ContractEditorView contractEditorView;

        private void Awake()
        {
            vehiclesList.SetActive(false);

            // GetComponentInParent also searches this object itself and returns the first match
            // walking upward.
            contractEditorView = GetComponentInParent<ContractEditorView>();
        }

        public void SetCode(int codeIndex)
        {
            // codeIndex indexes vehicleIcons, so a value outside the list throws
            // ArgumentOutOfRangeException.
            vehicleButton.IconCode = vehicleIcons[codeIndex];
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (isClicked)
            {
                return;
            }

            vehiclesList.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (isClicked)
            {
                return;
            }

            vehiclesList.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // While pinned, hover events are ignored; clicking again hides the list, and hover
            // only shows it again on the next pointer enter.
            isClicked = !isClicked;
            vehiclesList.SetActive(isClicked);
        }

        public void ChangeVehicleTypeClicked(int codeIndex)
        {
            SetCode(codeIndex);
            // The index reported is offset by one, so a button at sibling index 3 reports vehicle
            // 2.
            contractEditorView.TrainVehicleChanged(transform.GetSiblingIndex() - 1, codeIndex);
        }

        public void DeleteVehicle()
        {
            // Reports before Destroy, so the index is read while the object still holds its place
            // among its siblings.
            contractEditorView.TrainVehicleDeleted(transform.GetSiblingIndex() - 1);
            Destroy(gameObject);
        }
    }
}

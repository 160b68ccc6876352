/*
 * Shared section of the node configuration panels: the node's name with inline rename, a free,
 * allocated or occupied indicator, and a dotted line from the node's board position to the panel.
 * Until SetNode runs, OnUiUpdate does nothing. After that, each update moves the line's loose end
 * to the panel and re-toggles the indicators only when the allocation state differs from the one
 * last shown.
 */
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Controller;
using Game.FocusViews.Common;
using Game.Railroad;
using UIElements;
using UnityEngine;

namespace Game.FocusViews.Placeables.Configuration
{
    public class NodeConfigurationView : AbstractUiView
    {
        [SerializeField] private GameObject occupiedState;
        [SerializeField] private GameObject allocatedState;
        [SerializeField] private GameObject freeState;

        [SerializeField] private TMPro.TextMeshProUGUI nameField;
        [SerializeField] private NormalButton okButton;
        [SerializeField] private NormalButton editButton;
        [SerializeField] private CustomInputField editBox;
        [SerializeField] private DottedLineRenderer dottedLineRenderer;
        [SerializeField] private CopyPasteButtonsView copyPasteButtonsView;

        private Node.State shownState;

        protected override void Awake()
        {
            base.Awake();
            // Start on Free, so only the free indicator shows before a node is assigned.
            shownState = Node.State.Free;
            RefreshAllocationState();
        }

        private Node node;

        private Vector3[] connectorPoints;

        protected override void OnUiUpdate()
        {
            if (node == null)
            {
                return;
            }

            // Index 0 stays at the node's board position; index 1 follows the panel.
            connectorPoints[1] = transform.position;
            dottedLineRenderer.UpdatePositions(connectorPoints);

            if (node.AllocationState == shownState)
                return;

            shownState = node.AllocationState;
            RefreshAllocationState();
        }

        private void RefreshAllocationState()
        {
            occupiedState.SetActive(shownState == Node.State.Occupied);
            allocatedState.SetActive(shownState == Node.State.Allocated);
            freeState.SetActive(shownState == Node.State.Free);
        }

        public void SetNode(Node node)
        {
            this.node = node;
            this.connectorPoints = new[] { node.BoardNode.Position, Vector3.zero };
            RefreshVisibilityState();


            // The copy-paste buttons are optional; the null-conditional call skips them when the
            // field is unset.
            copyPasteButtonsView?.SetNode(node);
        }

        private void RefreshVisibilityState()
        {
            nameField.gameObject.SetActive(true);
            editBox.gameObject.SetActive(false);
            editButton.gameObject.SetActive(true);
            okButton.gameObject.SetActive(false);
            nameField.text = node.FriendlyName;
            // Syncs the edit box to the current name without raising its change events.
            editBox.InputField.SetTextWithoutNotify(node.FriendlyName);
        }

        /// <summary>
        /// Handler input from Unity Inspector
        /// </summary>
        public void ForceClearClicked()
        {
            node.ResetAllocationState();
            if (node is Connection connection)
            {
                // For a Connection, each SinkEntry endpoint is reset as well.
                connection.EndPoints.OfType<SinkEntry>().ForEach(s => s.ResetAllocationState());
            }
        }

        /// <summary>
        /// Handler input from Unity Inspector
        /// </summary>
        public void EditNameClicked()
        {
            // Swaps the name label and edit button for the edit box and OK button, then focuses
            // the box.
            nameField.gameObject.SetActive(false);
            editBox.gameObject.SetActive(true);
            editButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(true);
            editBox.InputField.Select();
            editBox.InputField.ActivateInputField();
        }

        /// <summary>
        /// Handler input from Unity Inspector
        /// </summary>
        public void EditNameEnded()
        {
            editBox.InputFieldEditExited();
            // Blank or whitespace-only input is discarded; RefreshVisibilityState then restores
            // the box text to the old name.
            if (!Utils.StringUtils.IsNullEmptyOrWhiteSpace(editBox.InputField.text))
            {
                node.FriendlyName = editBox.InputField.text;
            }
            RefreshVisibilityState();
        }
    }
}

/*
 * Drives the shared header of a node's detail panel. It shows and renames the selected node,
 * refreshes its allocation state text on each UI update, and copies, pastes or pastes to
 * neighbours the node's saved configuration. OnNodeDetailShown must run first, since every other
 * handler reads shownNode. The copied state survives later node selections, so it can be carried
 * from one node to another. Which buttons are visible comes from the node's NodeDetailPanel, and
 * whether paste is enabled comes from the node's own IConfigTransferable check.
 */
using Game.Context;
using Utils;
using System;
using System.Collections.Generic;
using FMODUnity;
using Game.Board;
using Game.LevelEditor;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Ctx = Game.Context.Ctx;

namespace Game.Hud.Detail.NodePanel
{
    public class NodeDetailPanelsContainer : Controller.AbstractUiView
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI State;
        public TMP_InputField EditBox;

        public EventReference CopyClickedSound;
        public EventReference PasteClickedSound;
        public MultiTargetButton CopyButton;
        public MultiTargetButton PasteButton;
        public MultiTargetButton PasteAllButton;
        public MultiTargetButton ResetButton;
        public CachedLocalizedString LsCopied;
        public CachedLocalizedString LsPasted;
        public CachedLocalizedString LsPastedToAll;
        
        /// <summary>
        /// Last copied saved state; nothing here clears it when another node is shown, which is
        /// what lets a configuration move between nodes.
        /// </summary>
        private ISavedNodeState nodeConfigToPaste;
        private Node shownNode;

        protected override void OnUiUpdate()
        {
            // Before any node has been shown there is nothing to describe, so the state text is
            // left unchanged.
            if (shownNode == null)
                return;

            State.text = Deps.LocalizationController.LocalizeNodeState(shownNode.AllocationState);
        }

        public void OnNodeDetailShown(Node node)
        {
            shownNode = node;
            
            // Reshowing always switches from edit mode back to the title, which is how
            // EditNameEnded leaves the edit box.
            Title.gameObject.SetActive(true);
            EditBox.gameObject.SetActive(false);

            // only track accessories can be reset
            ResetButton.gameObject.SetActive(node is TrackAccessory);

            Title.text = node.FriendlyName;
            // Filling the edit box without notification keeps this setup from being treated as a
            // user edit.
            EditBox.SetTextWithoutNotify(node.FriendlyName);

            UpdateCopyPasteButtonsVisibility();
        }

        public void EditNameClicked()
        {
            Title.gameObject.SetActive(false);
            EditBox.gameObject.SetActive(true);
            EditBox.Select();
        }

        public void EditNameEnded()
        {
            // A blank entry keeps the old name. In either case the node is reshown so that both
            // the title and the edit box match shownNode.FriendlyName.
            if (!EditBox.text.IsNullEmptyOrWhiteSpace()) shownNode.FriendlyName = EditBox.text;
            OnNodeDetailShown(shownNode);
        }

        public void CopyClicked()
        {
            nodeConfigToPaste = shownNode.GetSavedState();
            // Refreshing at once makes the paste buttons usable as soon as the copied state is
            // transferable to this same node.
            UpdateCopyPasteButtonsVisibility();

            // play sound on the node position and show small text "Configuration copied"
            LsCopied.FillLocalizedStringOnce(s =>
            {
                // The localized text is fetched once and shown at 80% size at the node's board
                // position.
                ScrollText.ShowText("<size=80%>" + s + "</size>", shownNode.BoardNode.Position, ScrollText.Type.Default, true, 7);
            });
            
            RuntimeManager.PlayOneShot(CopyClickedSound, shownNode.BoardNode.Position);
        }

        public void PasteClicked()
        {
            // Paste needs three things: a copied state, a node that accepts configs, and a state
            // that node judges transferable. If any one is missing, nothing changes and no sound
            // plays.
            if (nodeConfigToPaste == null)
                return;

            if (shownNode is not IConfigTransferable configTransferable)
                return;

            if (!configTransferable.IsConfigTransferable(nodeConfigToPaste))
                return;

            configTransferable.PasteConfig(nodeConfigToPaste);
            
            // recreate context to recreate visual appearance
            Deps.DetailPanelController.ShowDetailPanel(shownNode);
            
            // play sound on node position and show small text "Configuration pasted"
            ScrollText.ShowText(LsPasted, shownNode.BoardNode.Position);
            RuntimeManager.PlayOneShot(PasteClickedSound, shownNode.BoardNode.Position);
        }

        public void PasteAllClicked()
        {
            if (nodeConfigToPaste == null)
                return;

            // Neighbours are null when the shown node is not IConfigTransferable, which ends
            // paste-all before any text is shown.
            var configTransferables = NeighboursForPaste();
            
            if (configTransferables == null) 
                return;
            
            foreach (var t in configTransferables)
            {
                if (!t.IsConfigTransferable(nodeConfigToPaste)) continue;
                
                t.PasteConfig(nodeConfigToPaste);
                
                // The shown node can be among its own neighbours. It gets the pasted-to-all text
                // below instead of a per-node one.
                if (!ReferenceEquals(t, shownNode))
                {
                    // show scroll text for each pasted node
                    ScrollText.ShowText(LsPasted, t.Position);
                }
            }
            
            // show scroll text "Pasted to all" at the current node
            ScrollText.ShowText(LsPastedToAll, shownNode.BoardNode.Position);
            
            // recreate context to recreate visual appearance
            Deps.DetailPanelController.ShowDetailPanel(shownNode);
        }

        public void ResetClicked()
        {
        }

        private IEnumerable<IConfigTransferable> NeighboursForPaste()
        {
            if (shownNode is not IConfigTransferable configTransferable)
                return null;

            return configTransferable.NeighboursForConfigPaste();
        }

        private void UpdateCopyPasteButtonsVisibility()
        {
            // The panel returns three flags in order: copy, paste and paste-all visibility.
            var copyState = Ctx.Deps.DetailPanelController.GetDetailPanel<NodeDetailPanel>(shownNode).DoesNeedCopyPasteButtons();

            var copySupported = copyState[0];
            var pasteSupported = copyState[1];
            var pasteAllSupported = copyState[2];
            
            CopyButton.gameObject.SetActive(copySupported);
            PasteButton.gameObject.SetActive(pasteSupported);
            PasteAllButton.gameObject.SetActive(pasteAllSupported);

            // pasting supported? set enabled state
            if (shownNode is IConfigTransferable configTransferable)
            {
                var enableButtons = nodeConfigToPaste != null &&
                                    configTransferable.IsConfigTransferable(nodeConfigToPaste);
                
                PasteButton.interactable = enableButtons;
                // Paste-all also needs the node to return a non-null neighbour set.
                PasteAllButton.interactable = enableButtons &&
                                              configTransferable.NeighboursForConfigPaste() != null;
            }
        }
    }
}

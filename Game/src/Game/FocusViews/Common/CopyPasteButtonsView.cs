/*
 * Copy, paste, paste-to-all and reset buttons for a node's configuration panel. Copy stores the
 * node's saved state in a static slot shared by every instance, so a configuration copied from one
 * node can be pasted in another node's panel. Paste and paste-to-all go through
 * IConfigTransferable, and reset goes through IConfigClearable. SetNode must be called before the
 * copy, paste and paste-to-all buttons do anything, and the panel owner can register callbacks
 * that run after each action.
 */
using System.Collections.Generic;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Common
{
    public class CopyPasteButtonsView : MonoBehaviour
    {
        [SerializeField]
        private EventReference copyClickedSound;
        [SerializeField]
        private EventReference pasteClickedSound;

        [SerializeField]
        public CachedLocalizedString lsCopied;

        [SerializeField]
        public CachedLocalizedString lsPasted;

        [SerializeField]
        public CachedLocalizedString lsPastedToAll;

        [SerializeField]
        public UIElements.NormalButton pasteButton;

        [SerializeField]
        public UIElements.NormalButton pasteAllButton;

        /// <summary>
        /// Static, so it outlives any single panel and is shared by all of them; null until
        /// something is copied.
        /// </summary>
        private static ISavedNodeState nodeConfigToPaste;
        private Node node;

        private System.Action onCopy;
        private System.Action onPaste;
        private System.Action onPasteAll;
        private System.Action onClear;

        public void CopyClicked()
        {
            if (node == null)
            {
                return;
            }

            nodeConfigToPaste = node.GetSavedState();

            ScrollText.ShowText(lsCopied, node.BoardNode.Position);
            RuntimeManager.PlayOneShot(copyClickedSound, node.BoardNode.Position);

            // Refreshes button state so paste becomes interactable right after a compatible copy.
            UpdateButtonsVisibility();

            onCopy?.Invoke();
        }

        public void PasteClicked()
        {
            if (node == null || nodeConfigToPaste == null)
            {
                return;
            }

            // Nothing is pasted when the node cannot take configurations or rejects the stored
            // state, for example a state copied from a different kind of node.
            if (node is not IConfigTransferable configTransferable
                    || !configTransferable.IsConfigTransferable(nodeConfigToPaste))
            {
                return;
            }

            configTransferable.PasteConfig(nodeConfigToPaste);

            ScrollText.ShowText(lsPasted, node.BoardNode.Position);
            RuntimeManager.PlayOneShot(pasteClickedSound, node.BoardNode.Position);

            onPaste?.Invoke();
        }

        public void PasteAllClicked()
        {
            if (node == null)
            {
                return;
            }

            // Paste-to-all spreads the node's own current state, not the copied one.
            var savedState = node.GetSavedState();
            var neighbours = NeighboursForPaste();
            if (neighbours != null)
            {
                foreach (var configTransferable in neighbours)
                {
                    if (!configTransferable.IsConfigTransferable(savedState))
                    {
                        continue;
                    }

                    configTransferable.PasteConfig(savedState);
                    // The source node, if it is in the neighbour list, gets no per-node text; it
                    // gets the summary text below instead.
                    if ((object)configTransferable != node)
                        ScrollText.ShowText(lsPasted, configTransferable.Position);
                }

                ScrollText.ShowText(lsPastedToAll, node.BoardNode.Position);

                // Runs whenever a neighbour list exists, even if no neighbour accepted the state.
                onPasteAll?.Invoke();
            }
        }

        private IEnumerable<IConfigTransferable> NeighboursForPaste()
        {
            if (node is not IConfigTransferable configTransferable)
            {
                return null;
            }

            return configTransferable.NeighboursForConfigPaste();
        }

        public void ResetClicked()
        {
            if (node is not IConfigClearable configClearable)
            {
                return;
            }

            configClearable.ClearConfiguration();
            UpdateButtonsVisibility();

            onClear?.Invoke();
        }

        public void SetNode(Node node)
        {
            this.node = node;
            UpdateButtonsVisibility();
        }

        public void RegisterCallbacks(System.Action onCopy, System.Action onPaste, System.Action onPasteAll, System.Action onClear)
        {
            this.onClear = onClear;
            this.onPasteAll = onPasteAll;
            this.onPaste = onPaste;
            this.onCopy = onCopy;
        }

        private void UpdateButtonsVisibility()
        {
            // Nodes that cannot transfer configuration leave the buttons' interactable state
            // untouched.
            if (node is not IConfigTransferable configTransferable)
            {
                return;
            }

            pasteButton.Interactable = nodeConfigToPaste != null && configTransferable.IsConfigTransferable(nodeConfigToPaste);
            // Paste-to-all is enabled when the node accepts its own state and a neighbour list
            // exists.
            pasteAllButton.Interactable = configTransferable.IsConfigTransferable(node.GetSavedState()) && configTransferable.NeighboursForConfigPaste() != null;
        }
    }
}

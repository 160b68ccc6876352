/*
 * Declares pasting config between nodes: checking whether a saved state fits, pasting it, and
 * listing neighbours that can also receive the paste.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Railroad
{
    public interface IConfigTransferable
    {
        void PasteConfig(ISavedNodeState savedState);
        bool IsConfigTransferable(ISavedNodeState savedState);
        IEnumerable<IConfigTransferable> NeighboursForConfigPaste();
        Vector3 Position { get; }
    }
}

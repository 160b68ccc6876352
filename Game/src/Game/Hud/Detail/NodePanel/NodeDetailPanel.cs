/*
 * Base for node detail panels: SetObjectToDisplay passes the object to SetNode as a Node (null
 * when it is not one), and DoesNeedCopyPasteButtons defaults to three false flags.
 */
using Game.Hud.Panels;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public abstract class NodeDetailPanel : Panels.DetailPanel
    {
        public override void SetObjectToDisplay(object obj)
        {
            base.SetObjectToDisplay(obj);
            SetNode(obj as Node);
        }

        protected abstract void SetNode(Node node);

        public virtual bool[] DoesNeedCopyPasteButtons() => new bool[3];
    }
}

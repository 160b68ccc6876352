/*
 * Base saved state of a node: activity, allocation state, usage count and inventory flag, plus a
 * name reference back to the node. Load writes the values straight onto the target, so the Active
 * and AllocationState setters run and refresh the board node.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Game.Railroad
{
    [Serializable]
    public class SavedNodeState : ISavedNodeState
    {
        protected readonly bool active;
        protected readonly Node.State allocationState;

        protected readonly int usageCount;
        protected readonly bool builtFromInventory;
        protected readonly SavedNodeNameReference nodeReference;
        /// <summary>
        /// Resolved by name each time it is read; it is null when no reference was saved or the
        /// name resolves to no node.
        /// </summary>
        [CanBeNull] public Node StateHolder => nodeReference?.GetNode();


        protected SavedNodeState()
        {}
        
        public SavedNodeState(Node node)
        {
            active = node.Active;
            allocationState = node.AllocationState;
            usageCount = node.UsageCount;
            builtFromInventory = node.BuiltFromInventory;

            nodeReference = new SavedNodeNameReference(node);
        }
        
        public virtual void Load(Node toNode, INodeRepository nodeRepository)
        {
            toNode.Active = active;
            toNode.AllocationState = allocationState;
            toNode.UsageCount = usageCount;
            toNode.BuiltFromInventory = builtFromInventory;
        }
    }
}

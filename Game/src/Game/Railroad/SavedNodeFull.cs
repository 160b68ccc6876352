/*
 * Full save record for one node, holding its name, friendly name, network data and internal state.
 * Loading runs in steps. Create builds the node from the network data and restores its name. Link
 * and AfterLinked find it again by name and run the two link passes. LoadState then applies the
 * friendly name and state. The nullable obsolete fields are applied only when present, so records
 * that contain them still restore activity, allocation, speed index and usage count.
 */
using System;
using Game.Context;
using JetBrains.Annotations;
using Utils;

namespace Game.Railroad
{
    [Serializable]
    public class SavedNodeFull : SavedNodeReference
    {
        public string Name;
        public string FriendlyName;

        public readonly ISavedRailNetworkData RailNetworkData;
        public readonly ISavedNodeState InternalState;
        
        [Obsolete("For backward compatibility")]
        private readonly bool? active;
        [Obsolete("For backward compatibility")]
        private readonly Node.State? allocationState;
        [Obsolete("For backward compatibility")]
        private readonly int? maxSpeedIdx;
        [Obsolete("For backward compatibility")]
        private readonly int? usageCount;
        
#pragma warning restore 0612, 0618
        private SavedNodeFull()
        {
        }

        public SavedNodeFull(Node node)
        {
            Name = node.Name;
            FriendlyName = node.FriendlyName;
            InternalState = node.GetSavedState();
            RailNetworkData = node.GetSavedRailNetworkData();
        }

        public Node Create()
        {
            var node = RailNetworkData.Create();
            node.SetNameAfterLoad(Name);
            return node;
        }

        public void Link()
        {
            RailNetworkData.Link(GetNode());
        }

        public void AfterLinked()
        {
            RailNetworkData.AfterLinked(GetNode());
        }

        public void LoadState(Node newNode, INodeRepository nodeRepository)
        {
            // A missing friendly name falls back to the saved name without its "Node:" prefix, so
            // "Node:Track:1:2" becomes "Track:1:2".
            if(StringUtils.IsNullEmptyOrWhiteSpace(FriendlyName))
                newNode.FriendlyName = Name.Replace("Node:", "");
            else
                newNode.FriendlyName = FriendlyName;
            InternalState?.Load(newNode, nodeRepository);
            
            // Sinks are always made active, whatever was saved. The legacy fields are applied
            // after InternalState, so they override it.
            if (newNode is Sink)
                newNode.Active = true;
            else if(active != null)
                newNode.Active = active.Value;
            
            if(allocationState != null)
                newNode.AllocationState = allocationState.Value;
            
            if(newNode is Connection con && maxSpeedIdx != null)
                con.MaxSpeedIdx = maxSpeedIdx.Value;
            
            if(usageCount != null)
                newNode.UsageCount = usageCount.Value;
        }

        /// <summary>
        /// Resolves through the repository by the saved name after the legacy renames, so the node
        /// must already be registered there.
        /// </summary>
        public Node GetNode()
        {
            return Ctx.Deps.NodeRepository.GetNodeByName(SavedNodeNameReference.FixOldNames(Name));
        }
    }
}

/*
 * A serializable snapshot of a model object: its name, friendly name, type-specific saved data
 * and, for nodes, internal state. Loading runs in steps. Create builds the object from the saved
 * data and applies the name. Link and AfterLinked let rail network data wire up the node found by
 * name in the repository. LoadState restores the friendly name, the state and the flags. The
 * obsolete nullable fields are read only in LoadState, and each is applied only when it holds a
 * value.
 */
using System;
using Game.Building;
using UnityEngine;
using ISavedNodeState = Game.Railroad.ISavedNodeState;

namespace Game.Railroad
{
  [Serializable]
  public class SavedModelObject : SavedNodeReference
  {
    public string Name;
    public string FriendlyName;
    private readonly ISavedModelObjectData modelObjectData;
    public readonly ISavedNodeState InternalState;
    /// <summary>
    /// Prefers the current field and falls back to the obsolete RailNetworkData, so saves that hold
    /// either one still yield data.
    /// </summary>
    public ISavedModelObjectData ModelObjectData => modelObjectData ?? RailNetworkData;
    [Obsolete("For backward compatibility")]
    private readonly bool? active;
    [Obsolete("For backward compatibility")]
    public readonly ISavedModelObjectData RailNetworkData;
    [Obsolete("For backward compatibility")]
    private readonly Node.State? allocationState;
    [Obsolete("For backward compatibility")]
    private readonly int? maxSpeedIdx;
    [Obsolete("For backward compatibility")]
    private readonly int? usageCount;

    private SavedModelObject()
    {
    }

    public SavedModelObject(IModelObject modelObject)
    {
      Name = modelObject.Name;
      FriendlyName = modelObject.FriendlyName;
      modelObjectData = modelObject.GetSavedModelObjectData();
      if (modelObject is Node node)
        InternalState = node.GetSavedState();
    }

    public IModelObject Create()
    {
      var modelObject = ModelObjectData.Create();
      modelObject.SetNameAfterLoad(Name);
      return modelObject;
    }

    public void Link(Node linkedNode = null)
    {
      (ModelObjectData as ISavedRailNetworkData)?.Link(linkedNode ?? GetNode());
    }

    public void AfterLinked()
    {
      (ModelObjectData as ISavedRailNetworkData)?.AfterLinked(GetNode());
    }

    public void LoadState(Node newNode)
    {
      // A blank friendly name falls back to the internal name with any "Node:" text removed; for
      // example, "Node:A1" becomes "A1".
      newNode.SetFriendlyName(Utils.StringUtils.IsNullEmptyOrWhiteSpace(FriendlyName)  ? Name.Replace("Node:", "") : FriendlyName);
      if (InternalState != null)
      {
        InternalState.Load(newNode, Game.Context.Ctx.Deps.NodeRepository);
      }

      // Sinks are always made active, whatever the saved flag says.
      if (newNode is Sink)
        newNode.Active = true;
      else if (active.HasValue)
        newNode.Active = active.Value;

      if (allocationState.HasValue)
        newNode.AllocationState = allocationState.Value;

      if (newNode is Connection connection && maxSpeedIdx.HasValue)
        connection.MaxSpeedIdx = maxSpeedIdx.Value;


      if (usageCount.HasValue)
        newNode.UsageCount = usageCount.Value;
    }

    public Node GetNode()
    {
      // The saved name goes through FixOldNames before the repository lookup.
      return Game.Context.Ctx.Deps.NodeRepository.GetNodeByName(SavedNodeNameReference.FixOldNames(Name));
    }
  }
}

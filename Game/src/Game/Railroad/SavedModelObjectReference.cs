/*
 * A serializable reference to a model object by name. Nodes are stored as a node-name reference.
 * Other objects are stored as their plain name and resolved to the first placeable model object
 * with that name. A null object stores nothing and resolves to null.
 */
using System;
using System.Linq;
using Game.Building;

namespace Game.Railroad
{
  [Serializable]
  public class SavedModelObjectReference
  {
    private readonly SavedNodeNameReference nodeReference;
    private readonly string placeableReferece;

    private SavedModelObjectReference()
    {
    }

    public SavedModelObjectReference(IModelObject modelObject)
    {
      if (modelObject is Node node)
      {
        nodeReference = new SavedNodeNameReference(node);
      }
      else
      {
        placeableReferece = modelObject?.Name;
      }
    }

    public IModelObject GetModelObject()
    {
      if (nodeReference != null)
      {
        return nodeReference.GetNode();
      }
      else
      {
        return placeableReferece == null ? null : Context.Ctx.Deps.PlaceableController.GetModelObjectsOfType<IModelObject>().FirstOrDefault(modelObject => modelObject.Name == placeableReferece);
      }
    }
  }
}

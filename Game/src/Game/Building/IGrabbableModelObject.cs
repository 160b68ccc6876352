/*
 * A model object that remembers the optional grid point it was grabbed from.
 */
using UnityEngine;

namespace Game.Building
{
    public interface IGrabbableModelObject : IModelObject
    {
        Vector2? GrabbedFrom { get; }
        void OnBulldozedIrreversibly();
    }
}

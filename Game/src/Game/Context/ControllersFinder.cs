/*
 * Finds the scene's Controllers component on first use, first among this object's parents and then
 * anywhere in the scene, and caches it.
 */
using UnityEngine;

namespace Game.Context
{
  public class ControllersFinder : MonoBehaviour
  {
    private IControllers ctx;

    /// <summary>
    /// A failed lookup leaves ctx null, so every later access searches again.
    /// </summary>
    public IControllers Ctx => ctx ?? Find();

    private IControllers Find()
    {
      ctx = GetComponentInParent<Controllers>();
      if (ctx != null)
      {
        return ctx;
      }
      ctx = FindObjectOfType<Controllers>();
      if (ctx != null)
      {
        return ctx;
      }
      
      Debug.LogError("Main GameContext object not found. Make sure, it's first in the scene hierarchy");
      return null;
    }
  }
}

/*
 * Holds the current controllers globally; replacing them also passes the new set to the mod
 * controller, when one exists.
 */
using UnityEngine;

namespace Game.Context
{
  public static class Ctx
  {
    public static IControllers Deps { get; private set; }

    public static void ContextChanged(IControllers controllers)
    {
      Deps = controllers;

      if (controllers.ModController != null)
      {
        controllers.ModController.ContextChanged(controllers);
      }
    }
  }
}

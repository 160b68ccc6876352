/*
 * Passes this controller's Deps to Ctx.ContextChanged when the component awakes.
 */
using Game.Context;

namespace Game
{
    public class ContextInit : Controller.AbstractController
    {
        protected override void Awake()
        {
            base.Awake();
            Ctx.ContextChanged(Deps);
        }
    }
}

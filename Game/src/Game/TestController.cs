/*
 * On Awake, runs the base setup, then passes its Deps to Ctx.ContextChanged; TestButtonClicked
 * does nothing.
 */
using UnityEngine;

namespace Game
{
    public class TestController : Controller.AbstractController
    {
        protected override void Awake()
        {
            base.Awake();
            Context.Ctx.ContextChanged(Deps);
        }
        
        public void TestButtonClicked()
        {
        }
    }
}

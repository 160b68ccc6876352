/*
 * Abstract base for HUD elements set up from string arguments, with optional clearing.
 */
using UnityEngine;

namespace Game.Hud.Elements
{
    public abstract class AbstractElement : MonoBehaviour
    {
        public abstract void InitElement(string[] arguments);

        public virtual void Clear()
        {
        }
    }
}

/*
 * Base for game mods: subclasses must supply a title and a description. The enable, disable and
 * context-change hooks are optional overrides, and by default each only yields once and then
 * completes.
 */
using System.Threading.Tasks;
using Game.Context;
using Utils;

namespace Game.Mod {
    public abstract class AbstractMod : IGameMod {
        public abstract CachedLocalizedString Title { get; }
        public abstract CachedLocalizedString Description { get; }
        
        public virtual async Task OnEnable() {
            await Task.Yield();
        }

        public virtual async Task OnDisable() {
            await Task.Yield();
        }

        public virtual async Task OnContextChanged(IControllers dependencies) {
            await Task.Yield();
        }
    }
}

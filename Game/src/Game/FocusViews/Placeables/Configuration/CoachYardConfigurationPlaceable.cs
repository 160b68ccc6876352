/*
 * Focus-view placeable holding the CoachYard to configure; it names the coach yard configuration
 * prefab, is drawn on the canvas, and CoachYardConfigurationView reads the yard back from it.
 */
using Game.Placeables;
using Game.Placeables.Items;

namespace Game.FocusViews.Placeables.Configuration
{
    public class CoachYardConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public override bool UsingCanvas => true;

        public CoachYard CoachYard { get; private set; }
        
        public CoachYardConfigurationPlaceable(CoachYard coachYard) : base("Assets/Prefabs/Placeables/Focus Views/Coach Yard Configuration View.prefab")
        {
            CoachYard = coachYard;
        }
    }
}

/*
 * Focus-view placeable wrapping a Tunnel. It exposes the tunnel's BuildLength as Length and allows
 * editing only while the level editor is active. New lengths are written straight into
 * BuildLength.
 */
using Game.LevelEditor;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.FocusViews.Placeables.Configuration
{
    public class TunnelConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public readonly Tunnel Tunnel;
        public override bool UsingCanvas => true;

        public float Length => this.Tunnel.BuildLength;

        public bool LengthConfigurable => EditorController.IsEditorActive();

        public TunnelConfigurationPlaceable(Tunnel tunnel) : base("Assets/Prefabs/Placeables/Focus Views/Tunnel Configuration View.prefab")
        {
            Tunnel = tunnel;
        }

        public void SetLength(int length)
        {
            this.Tunnel.BuildLength = length;
        }
    }
}

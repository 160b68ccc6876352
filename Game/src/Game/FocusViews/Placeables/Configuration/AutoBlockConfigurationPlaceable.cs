/*
 * Focus-view placeable that wraps an AutoBlock and names the auto block configuration prefab drawn
 * on the canvas. It exposes the block's length, and reports that length as editable only while the
 * level editor is active.
 */
using Game.LevelEditor;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.FocusViews.Placeables.Configuration
{
    public class AutoBlockConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public readonly AutoBlock AutoBlock;

        public override bool UsingCanvas => true;

        public float Length => AutoBlock.Length;

        public bool LengthConfigurable => EditorController.IsEditorActive();

        public AutoBlockConfigurationPlaceable(AutoBlock autoBlock) : base("Assets/Prefabs/Placeables/Focus Views/AutoBlock Configuration View.prefab")
        {
            AutoBlock = autoBlock;
        }
    }
}

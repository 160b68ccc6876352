/*
 * Network command that pastes a saved node configuration onto a target object. The target travels
 * as a model-object reference and the configuration as a serialized node state. Run applies the
 * state and tells every track accessory configuration placeable to refresh. For a copy-paste, it
 * also shows a floating "pasted" text at the target's board position.
 */
using Game.Board;
using Game.Building;
using Game.Building.Placeable;
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.FocusView
{
    [CommandName("applyConfiguration")]
    public class ApplyConfigurationCommand : AbstractCommand
    {
        public IModelObject Target;
        public ISavedNodeState Configuration;
        public bool IsCopyPaste;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Target);
            writer.WriteSavedNodeState(Configuration);
            writer.WriteBool(IsCopyPaste);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            // The reference is read back as a Node, so targets are expected to be nodes.
            Target = reader.ReadModelObjectRef<Node>();
            Configuration = reader.ReadSavedNodeState();
            IsCopyPaste = reader.ReadBool();
        }

        public override void Run()
        {
            // This is a direct cast, so a target that does not implement IConfigTransferable
            // throws InvalidCastException.
            var configTransferable = (IConfigTransferable)Target;
            configTransferable.PasteConfig(Configuration);

            // All track accessory configuration placeables are notified, not just the target's, so
            // each one can refresh after the paste.
            var trackAccessoryPlaceables = Ctx.Deps.PlaceableController.GetPlaceablesOfType<TrackAccessoryConfigurationPlaceable>();
            foreach (var trackAccessoryPlaceable in trackAccessoryPlaceables)
            {
                trackAccessoryPlaceable.OnConfigurationPasted();
            }

            if (IsCopyPaste)
            {
                ScrollText.ShowText(Ctx.Deps.LocalizationController.LsPasted, Target.BoardObject.Position, ScrollText.Type.Default, true);
            }
        }

        public override string ToString()
        {
            return $"{nameof(ApplyConfigurationCommand)} node={Target?.Name}";
        }
    }
}

/*
 * Network command that wipes the configuration of a target node. Validate accepts it only when the
 * target implements IConfigClearable. Run clears the configuration and notifies every track
 * accessory configuration placeable through the same callback the paste command uses.
 */
using Game.Building;
using Game.Building.Placeable;
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.FocusView
{
    [CommandName("clearConfiguration")]
    public class ClearConfigurationCommand : AbstractCommand
    {
        public IModelObject Target;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Target);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Target = reader.ReadModelObjectRef<Node>();
        }

        public override bool Validate()
        {
            // A null target or one that cannot be cleared fails here, which keeps Run's cast to
            // IConfigClearable from throwing.
            return Target is IConfigClearable;
        }

        public override void Run()
        {
            var configTransferable = (IConfigTransferable)Target;
            ((IConfigClearable)Target).ClearConfiguration();

            var trackAccessoryPlaceables = Ctx.Deps.PlaceableController.GetPlaceablesOfType<TrackAccessoryConfigurationPlaceable>();
            foreach (var trackAccessoryPlaceable in trackAccessoryPlaceables)
            {
                trackAccessoryPlaceable.OnConfigurationPasted();
            }
        }

        public override string ToString()
        {
            return $"{nameof(ClearConfigurationCommand)} node={Target?.Name}";
        }
    }
}

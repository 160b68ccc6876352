/*
 * Network command that removes the last queued shunting command of a train. It uses the shunting
 * queue focus view's editor when that view shows this train, and otherwise a placeable factory
 * over the train's queue.
 */
using Game.Context;
using Game.FocusViews;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Shunting
{
    [CommandName("removeLastCommand")]
    public class RemoveLastCommandCommand : AbstractCommand
    {
        public Train Train;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
        }

        public override bool Validate()
        {
            return Train != null;
        }

        public override void Run()
        {
            var shuntingQueueEditor = Ctx.Deps.FocusViewController.GetView<TrainShuntingQueueFocusView>();
            // With no view open the comparison is null against a non-null train, so the factory
            // path handles the removal.
            if (shuntingQueueEditor?.Model == Train)
            {
                shuntingQueueEditor?.Editor.RemoveLastCommand();
                return;
            }

            new ShuntingCommandPlaceableFactory(Train.ShuntingQueue).RemoveLastQueuedCommand();
        }

        public override string ToString()
        {
            return $"{nameof(RemoveLastCommandCommand)} train={Train}";
        }
    }
}

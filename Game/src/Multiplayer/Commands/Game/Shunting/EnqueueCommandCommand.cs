/*
 * Network command that appends a serialized shunting command to a train's queue. It goes through
 * the shunting queue focus view when that view is open on the train, and otherwise through a
 * placeable factory over the queue.
 */
using Game.Context;
using Game.FocusViews;
using Game.Shunting;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Shunting
{
    [CommandName("enqueueCommand")]
    public class EnqueueCommandCommand : AbstractCommand
    {
        public Train Train;
        public IShuntingCommand ShuntingCommand;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteShuntingCommand(ShuntingCommand);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            ShuntingCommand = reader.ReadShuntingCommand();
        }

        public override bool Validate()
        {
            return Train != null;
        }

        public override void Run()
        {
            var shuntingQueueEditor = Ctx.Deps.FocusViewController.GetView<TrainShuntingQueueFocusView>();
            // With no view open, ?. yields null, which never equals a train that passed Validate,
            // so the factory path is taken.
            if (shuntingQueueEditor?.Model == Train)
            {
                shuntingQueueEditor.Editor.OnCandidateCommandClicked(ShuntingCommand);
                return;
            }

            // The factory wraps the train's own queue, so the command is enqueued there without
            // touching any UI editor.
            new ShuntingCommandPlaceableFactory(Train.ShuntingQueue).Enqueue(ShuntingCommand);
        }

        public override string ToString()
        {
            return $"{nameof(EnqueueCommandCommand)} train={Train}";
        }
    }
}

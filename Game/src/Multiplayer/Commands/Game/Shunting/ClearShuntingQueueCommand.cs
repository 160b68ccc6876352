/*
 * Network command that clears a train's shunting queue, either entirely or relative to a chosen
 * command. The chosen command is sent as a nullable queue index plus a serialized copy, which
 * confirms that the receiver's queue still holds an equal command there. When the shunting queue
 * focus view is open on this train, Run goes through its editor; otherwise it works on the queue
 * through a placeable factory.
 */
using System.Linq;
using Game.Context;
using Game.FocusViews;
using Game.Shunting;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Shunting
{
    [CommandName("clearShuntingQueue")]
    public class ClearShuntingQueueCommand : AbstractCommand
    {
        public Train Train;

        /// <summary>
        /// Null means clear the whole queue. Any value means a specific starting command was
        /// requested.
        /// </summary>
        private int? startingWithIdx;
        private IShuntingCommand startingWithForValidation;

        public IShuntingCommand StartingWith
        {
            get
            {
                // An index outside the queue yields null, even though a starting command was
                // specified.
                if (!IsStartingWithSpecified || startingWithIdx < 0 || startingWithIdx >= Train.ShuntingQueue.Queue.Count)
                {
                    return null;
                }

                return Train.ShuntingQueue.Queue.ToList()[startingWithIdx.Value];
            }
            set
            {
                // Train must already be set. The validation copy is taken straight from the entry
                // the index resolves to.
                startingWithIdx = Train.ShuntingQueue.Queue.ToList().IndexOf(value);
                startingWithForValidation = StartingWith;
            }
        }

        private bool IsStartingWithSpecified => startingWithIdx.HasValue;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteIntNullable(startingWithIdx);
            writer.WriteShuntingCommand(startingWithForValidation);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            startingWithIdx = reader.ReadIntNullable();
            startingWithForValidation = reader.ReadShuntingCommand();
        }

        public override bool Validate()
        {
            // With no starting command, only the train is checked. With one, the sent copy must
            // equal the entry currently at that index.
            return Train != null && (!IsStartingWithSpecified || startingWithForValidation.Equals(StartingWith));
        }

        public override void Run()
        {
            var shuntingQueueEditor = Ctx.Deps.FocusViewController.GetView<TrainShuntingQueueFocusView>();
            // Going through the open view keeps the editor's shown queue in step. The return stops
            // the factory path from acting on the queue a second time.
            if (shuntingQueueEditor != null && shuntingQueueEditor.Model == Train)
            {
                if (!IsStartingWithSpecified)
                {
                    shuntingQueueEditor.Editor.ClearCommandsQueue();
                }
                else
                {
                    shuntingQueueEditor.Editor.OnCommandSecondaryAction(StartingWith);
                }

                return;
            }

            // Without a matching open view, the factory applies the same two cases directly to the
            // train's queue.
            var shuntingCommandPlaceableFactory = new ShuntingCommandPlaceableFactory(Train.ShuntingQueue);

            if (!IsStartingWithSpecified)
            {
                shuntingCommandPlaceableFactory.ClearCommandQueue();
                return;
            }

            shuntingCommandPlaceableFactory.ClearUntil(StartingWith);
        }

        public override string ToString()
        {
            return $"{nameof(ClearShuntingQueueCommand)} train={Train}";
        }
    }
}

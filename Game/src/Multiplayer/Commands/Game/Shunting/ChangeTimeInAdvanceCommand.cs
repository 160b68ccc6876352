/*
 * Network command that shifts the time in advance of one reuse shunting command in a train's queue
 * by Diff. The target is identified by its position in the queue. A serialized copy travels
 * alongside it, so the receiver can confirm that the command at that position is still equal
 * before changing it.
 */
using System.Linq;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Shunting
{
    [CommandName("changeTimeInAdvance")]
    public class ChangeTimeInAdvanceCommand : AbstractCommand
    {
        public Train Train;
        public int Diff;

        /// <summary>
        /// -1 means the command was not found; the getter then returns null and Validate fails.
        /// </summary>
        private int reuseCommandIdx = -1;
        private global::Game.Shunting.Reuse.ReuseShuntingCommand reuseCommandForValidation;

        public global::Game.Shunting.Reuse.ReuseShuntingCommand ReuseCommand
        {
            get
            {
                if (reuseCommandIdx < 0 || reuseCommandIdx >= Train.ShuntingQueue.Queue.Count)
                {
                    return null;
                }

                // The queue is copied to a list for index access. An entry that is not a
                // ReuseShuntingCommand also yields null.
                return Train.ShuntingQueue.Queue.ToList()[reuseCommandIdx] as global::Game.Shunting.Reuse.ReuseShuntingCommand;
            }
            set
            {
                // Train must be set before assigning this property, because the index is computed
                // against its queue. A value not in the queue stores -1.
                reuseCommandIdx = Train.ShuntingQueue.Queue.ToList().IndexOf(value);
                reuseCommandForValidation = ReuseCommand;
            }
        }

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteInt(reuseCommandIdx);
            writer.WriteShuntingCommand(reuseCommandForValidation);
            writer.WriteInt(Diff);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            reuseCommandIdx = reader.ReadInt();
            reuseCommandForValidation = (global::Game.Shunting.Reuse.ReuseShuntingCommand) reader.ReadShuntingCommand();
            Diff = reader.ReadInt();
        }

        public override bool Validate()
        {
            // Train is checked first because the getter reads its queue. The Equals check catches
            // queues that differ between peers: if another command sits ahead on one side, index 2
            // points at a different entry and the check fails.
            return Train != null && ReuseCommand != null && reuseCommandForValidation.Equals(ReuseCommand);
        }

        public override void Run()
        {
            ReuseCommand.ChangeTimeInAdvance(Diff);
        }

        public override string ToString()
        {
            return $"{nameof(ChangeTimeInAdvanceCommand)} train={Train} reuseCommandIdx={reuseCommandIdx} diff={Diff}";
        }
    }
}

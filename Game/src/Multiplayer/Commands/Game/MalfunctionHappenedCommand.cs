/*
 * Applies one malfunction: a train breakdown, or a malfunction on a node for every other
 * DisruptionType. The wire format puts the type and severity first, then a presence flag before
 * each optional reference, so only one target needs to be sent. Validate rejects targets already
 * in the failed state, which keeps a repeated command from applying twice. Run then marks the
 * target and raises the matching event.
 */
using Game.Context;
using Game.Maintenance;
using Game.Railroad;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("malfunctionHappened")]
    public class MalfunctionHappenedCommand : AbstractCommand
    {
        public DisruptionType Type;
        public Node AffectedNode;
        public Train AffectedTrain;
        public float Severity;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteInt((int)Type);
            writer.WriteFloat(Severity);

            // Each reference is preceded by a bool so a null target can be sent;
            // NetworkDeserialize must read these flags in the same order.
            bool hasNode = AffectedNode != null;
            writer.WriteBool(hasNode);
            if (hasNode)
            {
                writer.WriteModelObjectRef(AffectedNode);
            }

            bool hasTrain = AffectedTrain != null;
            writer.WriteBool(hasTrain);
            if (hasTrain)
            {
                writer.WriteTrain(AffectedTrain);
            }
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Type = (DisruptionType)reader.ReadInt();
            Severity = reader.ReadFloat();

            // When a flag is false the field is not assigned and keeps whatever it held before.
            if (reader.ReadBool())
            {
                AffectedNode = reader.ReadModelObjectRef<Node>();
            }

            if (reader.ReadBool())
            {
                AffectedTrain = reader.ReadTrain();
            }
        }

        private string nodeName;

        public override bool Validate()
        {
            if (Ctx.Deps.DisruptionSystem == null) return false;

            // A train breakdown needs a train that is not already broken down; the node is ignored
            // for this type.
            if (Type == DisruptionType.TrainBreakdown)
            {
                return AffectedTrain != null && !AffectedTrain.IsBrokenDown;
            }

            // Every other type targets a node, which must exist, not be destroyed and not already
            // be malfunctioning.
            return AffectedNode != null && !AffectedNode.Destroyed && !AffectedNode.IsMalfunctioned;
        }

        public override void Run()
        {
            if (Type == DisruptionType.TrainBreakdown)
            {
                // The stop reason, the breakdown flags and the event are all set before the speed
                // check below.
                AffectedTrain.StopReasons.Add(StopReason.BrokenDown);
                AffectedTrain.HadBreakdown = true;
                AffectedTrain.NoBrakingPenalization = true;
                Ctx.Deps.EventManager.TriggerTrainBrokeDown(AffectedTrain);

                // The span is marked right away only when the train is already stopped, at or
                // below 0.01 speed.
                if (AffectedTrain.CurrentSpeed <= 0.01f)
                {
                    Node.MarkBrokenDownSpan(AffectedTrain);
                }
            }
            else
            {
                AffectedNode.SetMalfunctioned(true);
                Ctx.Deps.EventManager.TriggerNodeMalfunctioned(AffectedNode);
            }
        }

        public override string ToString()
        {
            string target = Type == DisruptionType.TrainBreakdown
                ? $"train={AffectedTrain?.ReportingNumber}"
                : $"node={AffectedNode?.Name}";
            return $"{nameof(MalfunctionHappenedCommand)} type={Type} {target} severity={Severity}";
        }
    }
}

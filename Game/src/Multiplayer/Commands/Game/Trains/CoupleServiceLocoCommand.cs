/*
 * Network command that couples a service locomotive to an adjacent train, and the sender may name
 * either one. ResolvePair works out which side is the service loco and finds the partner through
 * the shunting helpers. Validate requires the named train to be on the board and stopped at
 * exactly zero speed, with a partner found. Run resolves the pair again and calls RescueMerge with
 * the pickup first and the loco second.
 */
using Game.Context;
using Game.Shunting;
using Game.Train;
using Mirror;
using Utils.Extensions;
using UnityEngine;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("coupleServiceLoco")]
    public class CoupleServiceLocoCommand : AbstractCommand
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
            return Train != null
                   && Train.OnBoard
                   && Train.CurrentSpeed == 0f
                   && ResolvePair(out _, out _);
        }

        public override void Run()
        {
            // Validate throws away the pair it found, so the pair is looked up again here. If
            // either side is missing, Run does nothing.
            if (!ResolvePair(out var pickup, out var loco))
            {
                return;
            }

            Ctx.Deps.GameControllers.TrainController.RescueMerge(pickup, loco);
        }

        /// <summary>
        /// Allows Train to be either member of the adjacent pair; resolves both.
        /// </summary>
        private bool ResolvePair(out Train pickup, out Train loco)
        {
            if (Train.IsServiceLoco)
            {
                loco = Train;
                pickup = global::Game.Shunting.Shunting.FindPickupCandidate(Train);
            }
            else
            {
                pickup = Train;
                loco = global::Game.Shunting.Shunting.FindCoupleCandidate(Train);
            }

            // Both sides must be found. A service loco with no pickup candidate, or a plain train
            // with no couple candidate, yields false.
            return pickup != null && loco != null;
        }

        public override string ToString()
        {
            return $"{nameof(CoupleServiceLocoCommand)} train={Train?.ReportingNumber}";
        }
    }
}

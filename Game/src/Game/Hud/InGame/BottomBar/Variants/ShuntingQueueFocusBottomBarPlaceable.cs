using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;

namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// Focus bar model for a train's shunting queue: the train's name and call number and the
    /// stops of every train in the same run of its contract (one train per leg sharing its
    /// ordinal).
    /// </summary>
    public class ShuntingQueueFocusBottomBarPlaceable : FocusBottomBarPlaceable
    {
        public Train.Train Train { get; }

        public ShuntingQueueFocusBottomBarPlaceable(Train.Train train) : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Shunting Queue Focus Bottom Bar.prefab")
        {
            Train = train;
        }

        public string TrainName => Train.ReportingNumber;

        public Contract.Contract Contract => Train.ContractLeg?.Contract;

        public int? OrdinalInContract => Train.OrdinalInContract;

        public string TrainCallNumber => OrdinalInContract?.ToString() ?? string.Empty;

        public bool IsRejected => Contract?.Status == ContractStatus.REJECTED;

        /// <summary>
        /// The train itself when it has no contract; otherwise the train of each leg, in leg
        /// order, that carries the same ordinal.
        /// </summary>
        public IEnumerable<Train.Train> SameRunTrains
        {
            get
            {
                if (Contract == null || !OrdinalInContract.HasValue)
                {
                    return new[] { Train };
                }

                return Contract.Legs
                    .Select(leg => Ctx.Deps.TrainRepository.GetTrainsByContractLeg(leg)
                        .FirstOrDefault(train => train.OrdinalInContract == OrdinalInContract))
                    .Where(train => train != null)
                    .ToList();
            }
        }

        /// <summary>
        /// The leg whose train of this run is on the board now, else the focused train's own leg.
        /// </summary>
        public ContractLeg currentLeg => SameRunTrains.FirstOrDefault(train => train.OnBoard)?.ContractLeg ?? Train.ContractLeg;

        public void FocusOnTrain()
        {
            Ctx.Deps.CameraController.FocusCameraToTrain(Train);
        }
    }
}

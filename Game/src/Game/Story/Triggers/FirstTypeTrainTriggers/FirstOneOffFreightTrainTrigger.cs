/*
 * Fires its chapter trigger when details are shown for a freight train serving a contract whose
 * MaxCount is 1. It listens to TrainDetailsShown from construction until Destroy.
 */
using Game.Context;
using Game.Contract;
using Game.Train;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    public class FirstOneOffFreightTrainTrigger : AbstractChapterTrigger<Train.Train>
    {
        public FirstOneOffFreightTrainTrigger() : base(null)
        {
            Ctx.Deps.EventManager.TrainDetailsShown += OnTrainDetailsShown;
        }

        public override void Destroy()
        {
            base.Destroy();
            
            Ctx.Deps.EventManager.TrainDetailsShown -= OnTrainDetailsShown;
        }

        void OnTrainDetailsShown(Train.Train train)
        {
            // A null train or a missing contract leg makes the left side null, which never equals
            // 1, so such trains are skipped.
            if (train?.ContractLeg?.Contract.MaxCount == 1)
            {
                if (train.TrainType.Equals(TrainType.FREIGHT))
                {
                    OnEventTriggered(train);
                }
            }
        }
    }
}

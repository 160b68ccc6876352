/*
 * Fires its chapter trigger with the train each time details are shown for a train of type
 * FREIGHT. The TrainDetailsShown subscription made in the constructor is removed in Destroy, after
 * the base cleanup.
 */
using Game.Context;
using Game.Contract;
using Game.Train;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    public class FirstFreightTrainTrigger : AbstractChapterTrigger<Train.Train>
    {
        public FirstFreightTrainTrigger() : base(null)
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
            if (train.TrainType.Equals(TrainType.FREIGHT))
            {
                OnEventTriggered(train);
            }
        }
    }
}

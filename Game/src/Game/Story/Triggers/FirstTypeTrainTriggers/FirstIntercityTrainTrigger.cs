/*
 * Fires its chapter trigger with the train each time details are shown for a train of type
 * TrainType.IC. The constructor subscribes to TrainDetailsShown, and Destroy unsubscribes after
 * the base cleanup.
 */
using Game.Context;
using Game.Contract;
using Game.Train;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    public class FirstIntercityTrainTrigger : AbstractChapterTrigger<Train.Train>
    {
        public FirstIntercityTrainTrigger() : base(null)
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
            if (train.TrainType.Equals(TrainType.IC))
            {
                OnEventTriggered(train);
            }
        }
    }
}

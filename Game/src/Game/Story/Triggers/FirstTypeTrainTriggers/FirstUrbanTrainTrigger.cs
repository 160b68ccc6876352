/*
 * Subscribes to the train-details event on construction and unsubscribes in Destroy, handing each
 * matching train to OnEventTriggered; Destroy must run or the handler stays attached.
 */
using Game.Context;
using Game.Contract;
using Game.Train;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    /// <summary>
    /// Fires each time details of an urban train are shown; null trains are ignored.
    /// </summary>
    public class FirstUrbanTrainTrigger : AbstractChapterTrigger<Train.Train>
    {
        /// <summary>
        /// Passes no timer to the base.
        /// </summary>
        public FirstUrbanTrainTrigger() : base(null)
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
            if (train != null)
            {
                // Only the train type is checked, so every urban train matches.
                if (train.TrainType.Equals(TrainType.URBAN))
                {
                    OnEventTriggered(train);
                }
            }
        }
    }
}

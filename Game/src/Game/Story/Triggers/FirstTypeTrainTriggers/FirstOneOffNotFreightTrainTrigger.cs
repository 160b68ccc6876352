using System;
using Game.Context;
using Game.Contract;
using Game.Train;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    /// <summary>
    /// There are no one-off IC trains anymore.
    /// </summary>
    [Obsolete("There are no one-off IC trains anymore, never triggered")]
    public class FirstOneOffNotFreightTrainTrigger : AbstractChapterTrigger<Train.Train>
    {
	    /// <summary>
	    /// Still subscribes so existing setups keep working, but the handler does nothing, so this
	    /// trigger never fires.
	    /// </summary>
	    public FirstOneOffNotFreightTrainTrigger() : base(null)
	    {
		    Ctx.Deps.EventManager.TrainDetailsShown += OnTrainDetailsShown;
	    }

	    public override void Destroy()
	    {
		    base.Destroy();
            
		    Ctx.Deps.EventManager.TrainDetailsShown -= OnTrainDetailsShown;
	    }

	    void OnTrainDetailsShown(Train.Train train) {
		    //this is not supposed to happen anymore
	    }
    }
}

/*
 * Listens to the same TrainNotMovingReassured events, but only for trains whose OnBoard is false.
 * It fires with the train once NotMovingSince lies at least maxWaitingTime in the past in game
 * time. The limit is saved and handed to the constructor on load.
 */
using System;
using Game.Context;
using Game.Train;

namespace Game.Story.Triggers
{
    public class TrainWaitingToSpawnTooLongTrigger : AbstractChapterTrigger<Train.Train>
    {
	    private readonly TimeSpan maxWaitingTime;
	    
	    public TrainWaitingToSpawnTooLongTrigger(TimeSpan maxWaitingTime) : base(null) {
		    this.maxWaitingTime = maxWaitingTime;
		    Ctx.Deps.EventManager.TrainNotMovingReassured += CheckAndTrigger;
	    }
	    
	    void CheckAndTrigger(Train.Train train)
	    {
		    if (train.OnBoard)
			    return;
		    
		    // With a 5-minute limit, a train waiting since 08:00 fires at the first event at or
		    // after 08:05.
		    if (Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince < maxWaitingTime)
			    return;
		    
		    OnEventTriggered(train);
	    }
	    
	    public override void Destroy()
	    {
		    base.Destroy();
		    Ctx.Deps.EventManager.TrainNotMovingReassured -= CheckAndTrigger;
	    }

	    [System.Serializable]
	    public class TrainWaitingToSpawnTooLongTriggerState : SavedTriggerState {
		    private TimeSpan maxWaitingTime;
	
		    private TrainWaitingToSpawnTooLongTriggerState() {
		    }
	
		    public TrainWaitingToSpawnTooLongTriggerState(AbstractChapterTrigger<Train.Train> item) : base(item) {
			    // The parameter is typed as the base trigger and cast here, so passing any other
			    // trigger kind throws InvalidCastException.
			    var trigger = (TrainWaitingToSpawnTooLongTrigger) item;
			    maxWaitingTime = trigger.maxWaitingTime;
			    
		    }
		    
		    public override AbstractChapterTrigger<Train.Train> Load() {
			    var timerTrigger = new TrainWaitingToSpawnTooLongTrigger(maxWaitingTime);
			    
			    LoadBase(timerTrigger);
	
			    return timerTrigger;
		    }
	    }
    }
}

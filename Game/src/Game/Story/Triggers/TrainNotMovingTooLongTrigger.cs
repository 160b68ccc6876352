/*
 * Watches TrainNotMovingReassured events and fires with the train once a train that is on the
 * board has stood still for at least maxWaitingTime of game time. Trains stopped for a station
 * reason are left out. The limit is saved and passed back to the constructor on load.
 */
using System;
using Game.Context;
using Game.Train;

namespace Game.Story.Triggers
{
    public class TrainNotMovingTooLongTrigger : AbstractChapterTrigger<Train.Train>
    {
	    private readonly TimeSpan maxWaitingTime;
	    
	    public TrainNotMovingTooLongTrigger(TimeSpan maxWaitingTime) : base(null) {
		    this.maxWaitingTime = maxWaitingTime;
		    Ctx.Deps.EventManager.TrainNotMovingReassured += CheckAndTrigger;
	    }
	    
	    void CheckAndTrigger(Train.Train train)
	    {
		    if (!train.OnBoard)
			    return;
		    
		    if (train.StopReasons.Contains(StopReason.Station))
			    return;
		    
		    // Elapsed standstill is current game time minus NotMovingSince. With a 3-minute limit,
		    // a train stopped since 12:00 is skipped at 12:02 and fires at 12:03.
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
	    public class TrainNotMovingTooLongTriggerState : SavedTriggerState {
		    private TimeSpan maxWaitingTime;
	
		    private TrainNotMovingTooLongTriggerState() {
		    }
	
		    public TrainNotMovingTooLongTriggerState(TrainNotMovingTooLongTrigger item) : base(item) {
			    maxWaitingTime = item.maxWaitingTime;
			    
		    }
		    
		    public override AbstractChapterTrigger<Train.Train> Load() {
			    var timerTrigger = new TrainNotMovingTooLongTrigger(maxWaitingTime);
			    
			    LoadBase(timerTrigger);
	
			    return timerTrigger;
		    }
	    }
    }
}

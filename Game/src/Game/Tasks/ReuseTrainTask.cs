/*
 * A tutorial task for reusing a train: Create adds a subtask that clicks the circle of the train's
 * NextLegTrain, then a subtask for reusing the train itself. GetSavedState returns null, so this
 * task produces no saved state object.
 */
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;
using Game.Train;

namespace Game.Tasks
{
    public class ReuseTrainTask : Task
    {
        public static ReuseTrainTask Create(Train.Train train)
        {
            ReuseTrainTask task = new ReuseTrainTask();
            task.AddSubTask(new ClickTrainCircleSubTask(train.NextLegTrain));
            task.AddSubTask(new ReuseTrainSubTask(train));
            
            return task;
        }

        private ReuseTrainTask(string uuid=null) : base(uuid)
        {
            Utils.CachedLocalizedString description =  new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_reuse_train");
            SetDescription(description);
        }
        
        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}

/*
 * Tutorial step asking the player to set a route from a given semaphore through a given
 * connection, with the semaphore's board node highlighted. EvaluateState checks live allocation
 * state each time. The saved state keeps both nodes as name references and casts them back when
 * loading.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class CreateRouteSubTask : SubTask
    {
        private readonly Semaphore semaphore;
        private readonly Connection connection;

        protected override string LsKey => "subtask_create_route";

        public CreateRouteSubTask(Semaphore semaphore, Connection connection)
        {
            this.SetDescription(connection);
            this.SetActionToDo(connection);

            this.semaphore = semaphore;
            this.connection = connection;
        }

        public override IFocusable GameBoardAreaToTag => this.semaphore.BoardNode;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (this.semaphore.AllocationState != Node.State.Allocated || this.connection.AllocationState != Node.State.Allocated || !this.semaphore.PathToNextSemaphore().Contains(this.connection))
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new SavedCreateRouteSubTask(this);
        }

        [Serializable]
        public class SavedCreateRouteSubTask : SavedSubTaskState
        {
            private SavedNodeReference semaphore;
            private SavedNodeReference connection;

            private SavedCreateRouteSubTask()
            {
                
            }

            public SavedCreateRouteSubTask(CreateRouteSubTask item)
                : base(item)
            {
                this.semaphore = new SavedNodeNameReference(item.semaphore);
                this.connection = new SavedNodeNameReference(item.connection);
            }

            public override SubTask Load()
            {
                // The casts throw InvalidCastException if a stored name resolves to a node of
                // another type.
                var item = new CreateRouteSubTask((Semaphore)this.semaphore.GetNode(), (Connection)this.connection.GetNode());
                LoadBase(item);
                return item;
            }
        }
    }
}

/*
 * Contract for holding tasks: adding one, listing the displayed ones, clearing, and looking up by
 * runtime type or uuid.
 */
using System;
using System.Collections.Generic;

namespace Game.Tasks
{
    public interface ITasksController
    {
        public Task AddTask(Task task);

        public IEnumerable<Task> DisplayedTasks { get; }

        public void Clear();
        public bool HasTaskOfType(Type type);

        public Task GetTaskByUuid(string uuid);
    }
}

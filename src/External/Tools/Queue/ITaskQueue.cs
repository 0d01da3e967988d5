/*
 * Queues async work at Normal or High priority and returns a Task carrying each item's result. The
 * queue is releasable.
 */
using System;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.External.Tools.Queue
{
    internal enum TaskPriority
    {
        Normal = 0,
        High = 1
    }

    internal interface ITaskQueue : IReleasable
    {
        Task<T> Enqueue<T>(Func<Task<T>> task, TaskPriority priority);
    }
}

/*
 * Wraps ITaskQueue.Enqueue for callers that either ignore the outcome or await it. The
 * WithoutCallback forms do not await what Enqueue returns, so they return as soon as the item is
 * queued and exceptions from the work are not seen by the caller. The WithCallback forms await it,
 * so the caller gets the produced value or the exception once the queued work finishes. Work with
 * no value is fed through the generic Enqueue by returning Task.CompletedTask as a dummy result.
 */
namespace LansaVan.Core.External.Tools.Queue
{
    using System;
    using System.Threading.Tasks;

    internal static class TaskQueueExtension
    {
        public static void EnqueueWithoutCallback(this ITaskQueue taskQueue, Action action,
            TaskPriority priority = TaskPriority.Normal)
        {
            Ensure.ArgumentNotNull(taskQueue, "taskQueue");
            Ensure.ArgumentNotNull(action, "action");

            // The async lambda returns Task.CompletedTask as its result, so the queued item's
            // value is itself a Task and the action runs when the queue invokes the item.
            taskQueue.Enqueue(async () =>
            {
                action();
                return Task.CompletedTask;
            }, priority).ConfigureAwait(false);
        }

        public static void EnqueueWithoutCallback(this ITaskQueue taskQueue, Func<Task> taskGenerator,
            TaskPriority priority = TaskPriority.Normal)
        {
            Ensure.ArgumentNotNull(taskQueue, "taskQueue");
            Ensure.ArgumentNotNull(taskGenerator, "taskGenerator");

            taskQueue.Enqueue(async () =>
            {
                // Awaiting here makes the queued item complete only when the generated task does,
                // so the queue sees the whole operation.
                await taskGenerator().ConfigureAwait(false);
                return Task.CompletedTask;
            }, priority).ConfigureAwait(false);
        }

        public static void EnqueueWithoutCallback<T>(this ITaskQueue taskQueue, Func<Task<T>> taskGenerator,
            TaskPriority priority = TaskPriority.Normal)
        {
            Ensure.ArgumentNotNull(taskQueue, "taskQueue");
            Ensure.ArgumentNotNull(taskGenerator, "taskGenerator");

            taskQueue.Enqueue(taskGenerator, priority).ConfigureAwait(false);
        }

        public static async Task EnqueueWithCallback(this ITaskQueue taskQueue, Func<Task> taskGenerator,
            TaskPriority priority = TaskPriority.Normal)
        {
            Ensure.ArgumentNotNull(taskQueue, "taskQueue");
            Ensure.ArgumentNotNull(taskGenerator, "taskGenerator");

            // Awaiting lets exceptions from the work reach the caller; the inner Task result is
            // ignored.
            await taskQueue.Enqueue(async () =>
            {
                await taskGenerator();
                return Task.CompletedTask;
            }, priority).ConfigureAwait(false);
        }

        public static async Task<T> EnqueueWithCallback<T>(this ITaskQueue taskQueue, Func<T> taskGenerator,
            TaskPriority priority = TaskPriority.Normal)
        {
            Ensure.ArgumentNotNull(taskQueue, "taskQueue");
            Ensure.ArgumentNotNull(taskGenerator, "taskGenerator");

            // The synchronous generator runs inside an async lambda with no awaits, so it executes
            // when the queue invokes the item, and its value or exception comes back through this
            // await.
            return await taskQueue.Enqueue(async () => { return taskGenerator(); }, priority).ConfigureAwait(false);
        }

        public static async Task<T> EnqueueWithCallback<T>(this ITaskQueue taskQueue, Func<Task<T>> taskGenerator,
            TaskPriority priority = TaskPriority.Normal)
        {
            Ensure.ArgumentNotNull(taskQueue, "taskQueue");
            Ensure.ArgumentNotNull(taskGenerator, "taskGenerator");

            return await taskQueue.Enqueue(taskGenerator, priority).ConfigureAwait(false);
        }
    }
}

/*
 * Runs queued asynchronous jobs one at a time. High-priority jobs are taken before normal ones,
 * first in first out within each priority. Enqueue wraps a job in an action and queues it, and
 * TryInvokeNext starts the next action only when none is executing. When a job ends, it sets its
 * caller's result and calls TryInvokeNext again, so the queue advances by itself. A failed job is
 * logged and its caller gets default(T) rather than an exception. For example, if normal job A is
 * running and normal C then high B are enqueued, they run as A, B, C.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Logs;

namespace LansaVan.Core.External.Tools.Queue
{
    sealed class TaskQueue : ITaskQueue, IReleasable
    {
        private readonly Queue<Action> normalPriorityTaskQueue = new Queue<Action>();
        private readonly Queue<Action> highPriorityTaskQueue = new Queue<Action>();
        private readonly object lockObject = new object();

        /// <summary>
        /// True from the moment an action starts until its job finishes. Read and written only
        /// under lockObject.
        /// </summary>
        private bool executing;
        private bool released;

        public void Release()
        {
	        // The flag is set before taking the lock, so in-flight checks see it at once. Any
	        // running task still completes. Queued ones are started once more, only to skip their
	        // work and give their callers the default result.
	        released = true;
	        
	        lock (lockObject)
	        {
		        foreach (var skipped in highPriorityTaskQueue.Concat(normalPriorityTaskQueue))
			        skipped.Invoke();
		        normalPriorityTaskQueue.Clear();
		        highPriorityTaskQueue.Clear();
	        }
        }

        public Task<T> Enqueue<T>(Func<Task<T>> task, TaskPriority priority)
        {
            Ensure.ArgumentNotNull(task, nameof(task));

            var taskCompletionSource = new TaskCompletionSource<T>();

            // Quick exit for a released queue. The check is repeated under the lock, because
            // Release may run between here and the enqueue.
            if (released)
            {
	            return Task.FromResult<T>(default);
            }
            
            void Action()
            {
                // Task.Run only schedules the job, so TryInvokeNext, which is called under the
                // lock, returns quickly.
                var innerActionTask = Task.Run(async () =>
                {
                    if (released)
                    {
	                    FinishWithResultAndInvokeNext(taskCompletionSource, default);

	                    return;
                    }

                    T result;

                    try
                    {
                        result = await task.Invoke().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Log.Error(this, e);

                        result = default;
                    }

                    FinishWithResultAndInvokeNext(taskCompletionSource, result);
                });
            }

            lock (lockObject)
            {
	            if (released)
	            {
		            return Task.FromResult<T>(default);
	            }

	            // An unknown priority throws here, before anything is queued, and the caller gets
	            // that exception directly.
	            switch (priority)
                {
                    case TaskPriority.Normal:
                        normalPriorityTaskQueue.Enqueue(Action);
                        break;
                    case TaskPriority.High:
                        highPriorityTaskQueue.Enqueue(Action);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                TryInvokeNext();
            }

            return taskCompletionSource.Task;
        }

        private void FinishWithResultAndInvokeNext<T>(TaskCompletionSource<T> source, T result)
        {
            // A failure to set the result is only logged, so executing is still cleared below and
            // the queue keeps advancing.
            try
            {
                source.SetResult(result);
            }
            catch (Exception e)
            {
                Log.Error(this, e);
            }

            lock (lockObject)
            {
                executing = false;

                TryInvokeNext();
            }
        }

        /// <summary>
        /// Callers hold lockObject. When both queues are empty the flag is reset, so the next
        /// Enqueue starts its job at once.
        /// </summary>
        private void TryInvokeNext()
        {
            if (executing)
            {
                return;
            }

            executing = true;

            if (highPriorityTaskQueue.Count > 0)
            {
                highPriorityTaskQueue.Dequeue().Invoke();

                return;
            }

            if (normalPriorityTaskQueue.Count > 0)
            {
                normalPriorityTaskQueue.Dequeue().Invoke();

                return;
            }

            executing = false;
        }
    }
}

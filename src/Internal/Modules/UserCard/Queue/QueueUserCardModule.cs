/*
 * Exposes the user-card operations by running each one as a task on the main task queue. Every
 * method wraps the matching restriction-layer call in a delegate, enqueues it at normal priority
 * through EnqueueWithCallback, and awaits the result. Validation and the logic layer therefore
 * both run inside the queued task. Get returns the value produced by the queued delegate, and the
 * other methods complete when their queued call does.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.External.Modules.UserCard;
using LansaVan.Core.Internal.Modules.UserCard.Restriction;
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Modules.UserCard.Queue
{
    internal class QueueUserCardModule : IQueueUserCardModule
    {
        private readonly IRestrictionUserCardModule restriction;

        /// <summary>
        /// This is the main queue, resolved by its inject key in the inject module, and all
        /// user-card work is posted to it.
        /// </summary>
        private readonly ITaskQueue mainTaskQueue;

        public QueueUserCardModule(
            IRestrictionUserCardModule restriction,
            ITaskQueue mainTaskQueue)
        {
            Ensure.ArgumentNotNull(restriction, nameof(restriction));
            Ensure.ArgumentNotNull(mainTaskQueue, nameof(mainTaskQueue));

            this.restriction = restriction;

            this.mainTaskQueue = mainTaskQueue;
        }

        /// <summary>
        /// ConfigureAwait(false) on both awaits lets continuations resume without the caller's
        /// synchronization context.
        /// </summary>
        public async Task<object> Get(string key)
        {
            return await this.mainTaskQueue.EnqueueWithCallback(async () =>
                        {
                            return await this.restriction.Get(key).ConfigureAwait(false);

                        }, TaskPriority.Normal).ConfigureAwait(false);
        }

        public async Task Set(string key, bool value)
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.Set(key, value).ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }

        public async Task Set(string key, long value)
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.Set(key, value).ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }

        public async Task Set(string key, double value)
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.Set(key, value).ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }

        public async Task Set(string key, string value)
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.Set(key, value).ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }

        /// <summary>
        /// The delegate captures the keys array itself, so the array is read when the queued task
        /// runs rather than when Unset is called.
        /// </summary>
        public async Task Unset(params string[] keys)
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.Unset(keys).ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }

        /// <summary>
        /// The value is passed on unchanged, and the restriction layer decides whether the key may
        /// be incremented.
        /// </summary>
        public async Task Increment(string key, long value)
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.Increment(key, value).ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }

        public async Task Increment(string key, double value)
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.Increment(key, value).ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }


        public async Task ClearUser()
        {
            await this.mainTaskQueue.EnqueueWithCallback(async () =>
                   {
                       await this.restriction.ClearUser().ConfigureAwait(false);

                   }, TaskPriority.Normal).ConfigureAwait(false);
        }
    }
}

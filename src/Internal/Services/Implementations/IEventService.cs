/*
 * Declares a releasable event-queue contract with a read-only Count, add, replace and per-user add
 * operations, and a clear call.
 */
using System;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Domain.Entities.Events;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IEventService : IReleasable
    {
        /// <summary>
        /// This is a plain synchronous Action, unlike the Task-returning events of the other
        /// services.
        /// </summary>
        event Action OnFullStack;

        long Count { get; }

        void AddEvent(IEventEntity eventEntity);

        void AddEventOrReplace(IEventEntity eventEntity);

        /// <summary>
        /// This takes an explicit long userId, while the other add methods do not.
        /// </summary>
        void AddEventForUser(IEventEntity eventEntity, long userId);

        void Clear();
    }
}

/*
 * Declares a releasable reporting contract for sending a single event immediately, sending
 * buffered events, and removing all reports.
 */
using System;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Domain.Entities.Events;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IReportService : IReleasable
    {
        /// <summary>
        /// Handlers receive a bool and return a Task.
        /// </summary>
        event Func<bool, Task> OnReportSend;

        void SendFlashEvent(IEventEntity eventEntity);

        void SendBufferedEvents();

        void RemoveAllReports();
    }
}

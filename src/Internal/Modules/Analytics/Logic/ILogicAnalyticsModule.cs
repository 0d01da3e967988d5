/*
 * Internal extension of the public analytics module. It adds initialized, session and tracking
 * flags, an async session-activated event, exclude events, push-notification reports, people-event
 * generation, and cheater and tester flags.
 */
using System;
using System.Threading.Tasks;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.External.Modules.Analytics;

namespace LansaVan.Core.Internal.Modules.Analytics.Logic
{
    internal interface ILogicAnalyticsModule : IAnalyticsModule
    {
        /// <summary>
        /// Handlers return Task. Invoking a multicast Func&lt;Task&gt; directly yields only the
        /// last handler's task, so awaiting every handler needs GetInvocationList.
        /// </summary>
        event Func<Task> OnSessionActivated;

        bool IsInitialized { get; }

        bool IsSessionActive { get; }

        bool IsTrackingAvailable { get; }

        ExcludeEvents GetExcludeEvents();

        Task PushToken(bool isAllowed, string token);

        Task PushReceived(long pushId);

        Task PushOpened(long pushId, string buttonId);

        void TryGeneratePeopleEvent(bool needFullCard);

        void Cheater(bool cheater);

        void Tester(bool tester);
    }
}

/*
 * Holds one settable analytics-initialized flag, and releasing leaves the flag untouched.
 */
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Base
{
    internal class StateService : IStateService, IReleasable
    {
        public bool IsAnalyticsInitialized { get; set; }

        public void Release() { }
    }
}
